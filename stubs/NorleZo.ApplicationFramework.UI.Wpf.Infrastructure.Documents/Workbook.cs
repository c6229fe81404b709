// Stand-in for the host suite's workbook persistence contracts: plain data that holds what it is
// given; not the real workbook.
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NorleZo.Xml;

namespace NorleZo.ApplicationFramework.UI.Wpf.Infrastructure.Documents;

/// <summary>A document as the workbook sees it.</summary>
public interface IDocument
{
    string DocumentName { get; }
}

public enum WorkbookDocumentPersistenceMode
{
    Include,
    Reference
}

/// <summary>The place in the workbook a document is stored into.</summary>
public interface IWorkbookDocumentContext
{
    IStorageContext WorkbookContext { get; }
    /// <summary>The path in the workbook for a file of that name.</summary>
    string GetFilePath(string fileName);
}

/// <summary>How a file offered for inclusion is shown: its group id and its display parts.</summary>
public sealed class IncludeName
{
    public IncludeName(string id, string fileName)
        : this(id, null, null, fileName)
    {
    }

    public IncludeName(string id, string header, string typeDisplayName, string fileName)
    {
        Id = id;
        Header = header;
        TypeDisplayName = typeDisplayName;
        FileName = fileName;
    }

    public string Id { get; }
    public string Header { get; }
    public string TypeDisplayName { get; }
    public string FileName { get; }
}

/// <summary>A file a document offers to copy into the workbook.</summary>
public sealed class AvailableInclude
{
    public AvailableInclude(string id, IncludeName name, string path, BitmapImage image)
    {
        Id = id;
        Name = name;
        Path = path;
        Image = image;
    }

    public string Id { get; }
    public IncludeName Name { get; }
    public string Path { get; }
    public BitmapImage Image { get; }
}

/// <summary>An include the workbook has copied, with the path of the copy.</summary>
public sealed class RealizedInclude
{
    public RealizedInclude(AvailableInclude include, string newPath)
    {
        Include = include;
        NewPath = newPath;
    }

    public AvailableInclude Include { get; }
    public string NewPath { get; }
}

/// <summary>What the workbook stores for a document: its file and a memento.</summary>
public sealed class PersistenceInfo
{
    public PersistenceInfo(string filePath, XElement memento)
    {
        Paths = new[] { filePath };
        Memento = memento;
    }

    public IEnumerable<string> Paths { get; }
    public XElement Memento { get; }
}

public interface IWorkbookDocumentPersister
{
    /// <summary>The id of the document factory whose documents this persister stores.</summary>
    string Id { get; }
    IEnumerable<AvailableInclude> GetAvailableIncludes(IDocument document);
    IEnumerable<WorkbookDocumentPersistenceMode> GetAvailablePersistenceModes(IDocument document);
    PersistenceInfo PersistAsInclude(IDocument document, IWorkbookDocumentContext documentContext, IEnumerable<RealizedInclude> realizedIncludes);
    PersistenceInfo PersistAsReference(IDocument document);
    IDocument RestoreFromInclude(PersistenceInfo info, IWorkbookDocumentContext documentContext);
    IDocument RestoreFromReference(PersistenceInfo info);
}
