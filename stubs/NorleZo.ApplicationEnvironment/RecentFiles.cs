// Stand-in for the host suite's recent-file contracts: interfaces only; the host exports them.
using NorleZo.UI;

namespace NorleZo.ApplicationEnvironment;

/// <summary>The host's list of recently opened files.</summary>
public interface IRecentFileHistory : IRecentFileEntries
{
}

/// <summary>The host's list of recently produced result files, grouped by document.</summary>
public interface IRecentResults
{
    void AddFiles(string documentName, params string[] filePaths);
}
