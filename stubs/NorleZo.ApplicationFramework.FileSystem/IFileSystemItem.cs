// Stand-in for the host suite's file-system item contract (an entry of its file explorer).
namespace NorleZo.ApplicationFramework.FileSystem;

public interface IFileSystemItem
{
    string FullPath { get; }
    bool IsFile { get; }
}
