// Library replacement: the contract of an observer of one file (real behaviour).
using System;
using System.IO;

namespace NorleZo.FileSystemNotification.Contract;

public interface IFileObserver
{
    /// <summary>Emits the file when it is changed, created or renamed onto.</summary>
    IObservable<FileInfo> FileChanged { get; }
}
