// Library replacement: the file types the module reads and writes, with their dialog filters
// (real behaviour).
using System;
using System.IO;
using System.Linq;

namespace NorleZo.StaticResources;

/// <summary>A file type: Extension ".ext", StarredExtension "*.ext", Filter "Text (*.ext)|*.ext".</summary>
public sealed class FileType
{
    internal FileType(string text, params string[] extensions)
    {
        Extension = extensions[0];
        StarredExtension = string.Join(";", extensions.Select(e => "*" + e));
        FilterText = $"{text} ({StarredExtension})";
        Filter = FilterText + "|" + StarredExtension;
    }

    public string Extension { get; }

    public string Filter { get; }

    public string FilterText { get; }

    public string StarredExtension { get; }
}

public static class FileTypes
{
    public static FileType ShapeComparison { get; } = new("Shape comparison", ".vsc");

    public static FileType ShapeTable { get; } = new("Shape table", ".stl");

    public static FileType ShapeTables { get; } = new("Shape tables", ".stl", ".ods");

    public static FileType OperatingDeflectionShape { get; } = new("Operating deflection shape", ".ods");

    public static FileType MeasurementPointLibrary { get; } = new("Measurement point library", ".mplc");

    public static FileType Pch { get; } = new("Punch file", ".pch");

    public static FileType MeScopeProject { get; } = new("MEP project", ".mep");

    public static FileType Avi { get; } = new("AVI video", ".avi");

    /// <summary>True when the file exists and has one of the type's extensions, case ignored.</summary>
    public static bool IsValidFile(this string filePath, FileType fileType) =>
        File.Exists(filePath)
        && fileType.StarredExtension.Split(';').Contains("*" + Path.GetExtension(filePath), StringComparer.OrdinalIgnoreCase);
}
