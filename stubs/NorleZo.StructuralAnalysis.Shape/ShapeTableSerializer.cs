// Library replacement: reads and writes shape table files (real behaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorleZo.Fundamentals.Data;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.StructuralAnalysis.Common;
using NorleZo.Xml;

namespace NorleZo.StructuralAnalysis.Shape;

/// <summary>
/// File format: a root element ShapeTable with optional Name and MeasPointLibrary (the library
/// path, relative to the file) attributes and one Shape element per shape (Damping, Frequency,
/// Domain, Unit). Each Shape holds one Point element per point (Id) whose optional X, Y and Z
/// attributes are complex amplitudes "real imaginary". Invariant culture.
/// </summary>
public static class ShapeTableSerializer
{
    private const string LibraryAttribute = "MeasPointLibrary";

    public static readonly string MeasPointLibraryPathIncludeId = "MeasPointLibraryPath";

    /// <summary>False, with null results, when the file is missing or not a valid shape table.</summary>
    public static bool TryLoad(string path, out IShapeTable shapeTable, out string measPointLibPath, IStorageContext context)
    {
        try
        {
            shapeTable = FromElement(XElement.Load(path), out string storedPath);
            measPointLibPath = (context ?? new FileStorageContext(path)).GetAbsoluteFilePath(storedPath);
            return true;
        }
        catch (Exception)
        {
            shapeTable = null;
            measPointLibPath = null;
            return false;
        }
    }

    /// <summary>The library path may be absolute or relative to the file; it is stored relative.</summary>
    public static bool TrySave(IStorageContext context, IShapeTable shapeTable, string path, string measPointLibPath)
    {
        try
        {
            if (shapeTable == null)
            {
                return false;
            }

            context ??= new FileStorageContext(path);
            ToElement(shapeTable, context.GetRelativeFilePath(measPointLibPath)).Save(path);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>The measurement point library (absolute path), if the file names one.</summary>
    public static IEnumerable<Include> GetIncludes(string sourcePath)
    {
        return TryLoad(sourcePath, out _, out string libraryPath, null) && !string.IsNullOrEmpty(libraryPath)
            ? new[] { new Include(MeasPointLibraryPathIncludeId, libraryPath, null) }
            : Array.Empty<Include>();
    }

    /// <summary>The ShapeTable element; the library path is written as given.</summary>
    internal static XElement ToElement(IShapeTable table, string measPointLibPath)
    {
        return new XElement("ShapeTable",
            table.Name == null ? null : new XAttribute("Name", table.Name),
            string.IsNullOrEmpty(measPointLibPath) ? null : new XAttribute(LibraryAttribute, measPointLibPath),
            table.Shapes.Select(shape => new XElement("Shape",
                new XAttribute("Damping", shape.Damping),
                new XAttribute("Frequency", shape.Frequency),
                new XAttribute("Domain", shape.Quantity.Domain),
                new XAttribute("Unit", shape.Quantity.Unit.Symbol),
                shape.Amplitudes.OrderBy(p => p.Key).Select(p => new XElement("Point",
                    new XAttribute("Id", p.Key),
                    complex("X", p.Value.X),
                    complex("Y", p.Value.Y),
                    complex("Z", p.Value.Z))))));
    }

    /// <summary>Reads a ShapeTable element; the library path is returned as stored.</summary>
    internal static IShapeTable FromElement(XElement element, out string measPointLibPath)
    {
        if (element?.Name != "ShapeTable")
        {
            throw new XmlException("ShapeTable element expected.");
        }

        var table = new ShapeTable();
        if ((string)element.Attribute("Name") is { } name)
        {
            table.SetName(name);
        }

        foreach (var xShape in element.Elements("Shape"))
        {
            var unit = UnitFactory.Create((string)xShape.Attribute("Unit"));
            var domain = Enum.Parse<QuantityDomain>((string)xShape.Attribute("Domain"));
            var quantity = QuantityFactory.GetQuantitiesWithCertainUnit(unit, domain, Context.Empty).First();
            var shape = new Shape((double)xShape.Attribute("Damping"), (double)xShape.Attribute("Frequency"), quantity);
            foreach (var point in xShape.Elements("Point"))
            {
                shape.AddAmplitudes((int)point.Attribute("Id"), new Amplitudes(complex(point, "X"), complex(point, "Y"), complex(point, "Z")));
            }

            table.AddShape(shape);
        }

        measPointLibPath = (string)element.Attribute(LibraryAttribute);
        return table;
    }

    private static XAttribute complex(string name, ComplexDouble? value) =>
        value is { } c ? new XAttribute(name, XElementExtensions.ToXmlString(c.Real, c.Imag)) : null;

    private static ComplexDouble? complex(XElement point, string name) =>
        point.GetDoublesFromAttribute(name) is { Length: 2 } v ? new ComplexDouble(v[0], v[1])
        : point.Attribute(name) == null ? null : throw new XmlException($"{name} needs two numbers.");
}
