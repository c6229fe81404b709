// Library replacement: a file referenced by another file, with its old absolute path and, when
// it was copied, its new path relative to the referencing copy.
namespace NorleZo.StructuralAnalysis.Common;

public class Include(string id, string path, string newRelativePath)
{
    public string Id { get; } = id;

    public string OldPath { get; } = path;

    public string NewRelativePath { get; } = newRelativePath;
}
