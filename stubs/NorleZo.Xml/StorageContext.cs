// Library replacement: storage contexts that store file paths relative to a file's folder and
// resolve them back to absolute paths (real behaviour).
using System.IO;

namespace NorleZo.Xml;

public interface IStorageContext
{
    string GetRelativeFilePath(string path);

    string GetAbsoluteFilePath(string path);
}

/// <summary>
/// Paths relative to the folder of one file. With a workbook context, a relative path whose file
/// does not exist beside that file is resolved by the workbook context.
/// </summary>
public class FileStorageContext : IStorageContext
{
    private readonly string folder;
    private readonly IStorageContext workbookContext;

    public FileStorageContext(string filePath) : this(filePath, null)
    {
    }

    public FileStorageContext(string filePath, IStorageContext workbookContext)
    {
        folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
        this.workbookContext = workbookContext;
    }

    /// <summary>An absolute path, or one already relative to the folder, becomes relative to the folder.</summary>
    public string GetRelativeFilePath(string path)
    {
        return string.IsNullOrEmpty(path) ? path : Path.GetRelativePath(folder, Path.GetFullPath(path, folder));
    }

    public string GetAbsoluteFilePath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        string fullPath = Path.GetFullPath(path, folder);
        return File.Exists(fullPath) || workbookContext == null ? fullPath : workbookContext.GetAbsoluteFilePath(path);
    }
}
