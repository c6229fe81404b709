// Stand-in for the host suite's persistence and undo-provider contracts: interfaces only,
// implemented by the module's documents.
using System;
using System.Reactive;

namespace NorleZo.ApplicationFramework.Undo;

public interface IUndoProvider
{
    IUndoService UndoService { get; }
}

public interface IPersistenceProvider
{
    IPersistenceHandler PersistenceHandler { get; }
}

public interface IPersistenceHandler
{
    IObservable<Unit> Saving { get; }
    IObservable<Unit> Saved { get; }
    IObservable<string> FilePathChanged { get; }
    IObservable<bool> DirtyStateChanged { get; }
    string ContentName { get; }
    bool HasFile { get; }
    bool IsDirty { get; }
    string FilePath { get; }
    bool Save();
    bool SaveAs();
    bool SaveAs(string filePathWithoutExtension);
    void ClearFile(bool shouldBeDirty);
}
