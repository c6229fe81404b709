// Stand-ins for the host suite's document commands: they create a document through the factory and
// hand it to the document manager; not the real shell commands.
using System;
using System.Windows.Input;
using NorleZo.ApplicationFramework.UI.Wpf.docking;

namespace NorleZo.ArtemiSuite.Shared.Module.Commands;

/// <summary>Opens a new empty document, named documentName or else after the factory's document type.</summary>
public sealed class NewDocumentCommand : ICommand
{
    private readonly IDocumentManager documentManager;
    private readonly IDocumentFactory factory;
    private readonly string documentName;

    public NewDocumentCommand(IDocumentManager documentManager, IDocumentFactory factory, string documentName)
    {
        this.documentManager = documentManager;
        this.factory = factory;
        this.documentName = documentName;
    }

    // Always executable, so there is never a change to announce.
    public event EventHandler CanExecuteChanged
    {
        add { }
        remove { }
    }

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => documentManager.OpenDocument(factory.CreateNew(documentName ?? factory.Metadata.DocumentType));
}

/// <summary>Opens a new document made from what the focused view has selected, when the factory accepts it.</summary>
public sealed class AddFileSystemItemToNewCommand : ICommand
{
    private readonly IFocusService focusService;
    private readonly IDocumentManager documentManager;
    private readonly IDocumentFactory factory;

    public AddFileSystemItemToNewCommand(IFocusService focusService, IDocumentManager documentManager, IDocumentFactory factory)
    {
        this.focusService = focusService;
        this.documentManager = documentManager;
        this.factory = factory;
    }

    // Focus and selection change with user input, which is when WPF re-queries commands.
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter) => factory.CanCreateFrom(focusService.FocusedContent);

    public void Execute(object parameter) =>
        documentManager.OpenDocument(factory.CreateFrom(factory.Metadata.DocumentType, focusService.FocusedContent));
}
