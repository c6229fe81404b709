// Stand-in for the host suite's module and document-factory contracts: the base classes call the
// hooks they are given and hold their data; not the real shell.
using System;
using System.Windows.Media;
using log4net;
using NorleZo.ApplicationFramework.UI.Wpf.Infrastructure.Documents;
using IDocument = NorleZo.ApplicationFramework.UI.Wpf.IDocument;

namespace NorleZo.ArtemiSuite.Shared.Module;

/// <summary>A plug-in the host composes through MEF and then initializes.</summary>
public interface IModule
{
    string FriendlyName { get; }
    void Initialize();
}

public abstract class ModuleBase : IModule
{
    protected static readonly ILog Log = LogManager.GetLogger(typeof(ModuleBase));

    public abstract string FriendlyName { get; }

    public abstract void Initialize();
}

public sealed class DocumentMetadata
{
    public DocumentMetadata(string factoryId, string documentType, string description, ImageSource image16, ImageSource image48)
    {
        FactoryId = factoryId;
        DocumentType = documentType;
        Description = description;
        Image16 = image16;
        Image48 = image48;
    }

    public string FactoryId { get; }
    public string DocumentType { get; }
    public string Description { get; }
    public ImageSource Image16 { get; }
    public ImageSource Image48 { get; }
}

public interface IDocumentFactory
{
    DocumentMetadata Metadata { get; }
    IDocument CreateNew(string documentName);
    bool CanCreateFrom(object content);
    IDocument CreateFrom(string documentName, object content);
    bool CanOpenFile(string filePath);
    IDocument OpenFile(string filePath);
}

/// <summary>
/// A factory of documents of which several can be open at once. The public members call the
/// protected hooks; the base handles no content and no files.
/// </summary>
public abstract class MultiDocumentFactory<TDocument> : IDocumentFactory
    where TDocument : IDocument
{
    public DocumentMetadata Metadata => getMetadata();

    public IDocument CreateNew(string documentName) => onCreateNew(documentName);

    public virtual bool CanCreateFrom(object content) => false;

    public IDocument CreateFrom(string documentName, object content) => onCreateNew(documentName, content);

    public virtual bool CanOpenFile(string filePath) => false;

    public IDocument OpenFile(string filePath) => onOpenFile(filePath);

    protected abstract DocumentMetadata getMetadata();

    protected abstract TDocument onCreateNew(string documentName);

    protected virtual TDocument onCreateNew(string newDocumentName, object content) =>
        throw new ArgumentException($"{GetType().Name} cannot create a document from {content?.GetType().Name ?? "null"}.", nameof(content));

    protected abstract TDocument onOpenFile(string filePath);
}

/// <summary>Ties a factory to the file filter the host's open dialog offers for it.</summary>
public class DocumentFileLoader
{
    public DocumentFileLoader(IDocumentFactory documentFactory, string filterText, string starredExtension)
    {
        DocumentFactory = documentFactory;
        FilterText = filterText;
        StarredExtension = starredExtension;
    }

    public IDocumentFactory DocumentFactory { get; }
    public string FilterText { get; }
    public string StarredExtension { get; }
}

public interface IWorkbookPersistenceRegistry
{
    void RegisterDocumentPersister(IWorkbookDocumentPersister persister);
}
