// Library replacement: reads operating deflection shape files and rewrites the files they refer
// to (real behaviour).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorleZo.Shape;
using NorleZo.StructuralAnalysis.Common;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.Xml;

namespace NorleZo.StructuralAnalysis.ODS;

/// <summary>
/// File format: a root element OperatingDeflectionShape holding one ShapeTable element (the shape
/// table file's format, with the library path) and one MeasurementFile element per measurement
/// file it was computed from, its text the path. Paths are relative to the file.
/// </summary>
public static class ODSSerializer
{
    /// <summary>False, leaving the ref values unchanged, when the file is missing or invalid.</summary>
    public static bool TryLoadShapeTable(string path, ref IShapeTable shapeTable, ref string measPointLibPath, IStorageContext context)
    {
        try
        {
            var table = ShapeTableSerializer.FromElement(load(path).Element("ShapeTable"), out string storedPath);
            measPointLibPath = (context ?? new FileStorageContext(path)).GetAbsoluteFilePath(storedPath);
            shapeTable = table;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The library (Id ShapeTableSerializer.MeasPointLibraryPathIncludeId) and the measurement files
    /// (Ids MeasurementFile1, MeasurementFile2, ...), with absolute paths; none for an invalid file.
    /// </summary>
    public static IEnumerable<Include> GetIncludes(string sourcePath)
    {
        try
        {
            var root = load(sourcePath);
            var context = new FileStorageContext(sourcePath);
            var library = (string)root.Element("ShapeTable")?.Attribute("MeasPointLibrary");
            var includes = root.Elements("MeasurementFile")
                               .Select((file, i) => new Include("MeasurementFile" + (i + 1), context.GetAbsoluteFilePath(file.Value), null))
                               .ToList();
            if (!string.IsNullOrEmpty(library))
            {
                includes.Insert(0, new Include(ShapeTableSerializer.MeasPointLibraryPathIncludeId, context.GetAbsoluteFilePath(library), null));
            }

            return includes;
        }
        catch (Exception)
        {
            return Array.Empty<Include>();
        }
    }

    /// <summary>
    /// In the copy at newPath, each reference (stored relative to oldPath) whose absolute path an
    /// include names as OldPath becomes that include's NewRelativePath; every other reference is
    /// made relative to newPath, so it still names the same file. False when the copy can't be rewritten.
    /// </summary>
    public static bool UpdateExternalIncludes(IStorageContext context, string oldPath, string newPath, List<Include> includes)
    {
        try
        {
            context ??= new FileStorageContext(newPath);
            var oldContext = new FileStorageContext(oldPath);
            string update(string stored)
            {
                string absolute = oldContext.GetAbsoluteFilePath(stored);
                return includes.FirstOrDefault(i => i.OldPath != null && string.Equals(Path.GetFullPath(i.OldPath), absolute, StringComparison.OrdinalIgnoreCase))
                           ?.NewRelativePath ?? context.GetRelativeFilePath(absolute);
            }

            var root = load(newPath);
            if (root.Element("ShapeTable")?.Attribute("MeasPointLibrary") is { } library)
            {
                library.Value = update(library.Value);
            }

            foreach (var file in root.Elements("MeasurementFile"))
            {
                file.Value = update(file.Value);
            }

            root.Save(newPath);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static XElement load(string path)
    {
        var root = XElement.Load(path);
        return root.Name == "OperatingDeflectionShape" ? root : throw new XmlException($"{path} is not an operating deflection shape file.");
    }
}
