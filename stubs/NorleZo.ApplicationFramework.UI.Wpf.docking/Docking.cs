// Stand-ins for the host suite's document manager and focus service, exported with MEF: they hold
// what they are given; not the real docking framework.
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace NorleZo.ApplicationFramework.UI.Wpf.docking;

public interface IDocumentManager
{
    /// <summary>Takes the document into the host and opens it.</summary>
    void OpenDocument(IDocument document);
}

public interface IFocusService
{
    /// <summary>What the focused host view has selected (e.g. file-system items), or null.</summary>
    object FocusedContent { get; }
}

[Export(typeof(IDocumentManager))]
public sealed class HostDocumentManager : IDocumentManager
{
    private readonly List<IDocument> documents = new List<IDocument>();

    public IReadOnlyList<IDocument> Documents => documents;

    public void OpenDocument(IDocument document)
    {
        documents.Add(document);
        document.Initialize();
        document.OnOpened();
    }
}

[Export(typeof(IFocusService))]
public sealed class HostFocusService : IFocusService
{
    public object FocusedContent { get; set; }
}
