// Stand-in for the host suite's recent-file and dialog contracts: interfaces only. WPF-free.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace NorleZo.UI;

public interface IRecentFile
{
    string FullPath { get; }
}

public interface IRecentFileEntries
{
    IEnumerable<IRecentFile> Entries { get; }
    /// <summary>Emits the added and removed entries (as IRecentFile items).</summary>
    IObservable<NotifyCollectionChangedEventArgs> EntriesChanged { get; }
}

/// <summary>What a dialog lets its view model control.</summary>
public interface IDialogInteraction
{
    void SetAcceptEnabled(bool enabled);
}

/// <summary>A dialog view model that wants to hear when its dialog opens and closes.</summary>
public interface IDialogDataContext
{
    void DialogOpened(IDialogInteraction dialogInteraction);
    void DialogClosed();
}
