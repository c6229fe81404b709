// Stand-in for the link to the external modal-analysis program: it opens one project at a time
// from a plain XML project file of its own (format in README) and hands out its shape tables.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MEscopeInterface.MEscopeTypes;

namespace NorleZo.MeasurementPointLibrary.ThreeDModelImport.MeScope;

public static class MeScopeLinkWrapper
{
    private static bool started;
    private static string projectPath;
    private static XElement[] shapeTables = [];

    /// <summary>Starts the program; a project can be opened only after this.</summary>
    public static void StartMeScope() => started = true;

    public static bool HasOpenProject() => projectPath is not null;

    /// <summary>Opens the project when the program runs and no project is open; false when it cannot.</summary>
    public static bool OpenProject(string path)
    {
        if (!started || projectPath is not null || !File.Exists(path))
        {
            return false;
        }

        try
        {
            shapeTables = XElement.Load(path).Elements("ShapeTable").ToArray();
        }
        catch (Exception)
        {
            return false;
        }

        projectPath = path;
        return true;
    }

    /// <summary>Closes the open project, as the user would in the program.</summary>
    public static void CloseProject()
    {
        projectPath = null;
        shapeTables = [];
    }

    /// <summary>The path of the open project as it was opened; null when none is open.</summary>
    public static string GetOpenProjectFileName() => projectPath;

    /// <summary>The number of shape tables in the open project.</summary>
    public static int GetNumberOfShapes() => shapeTables.Length;

    public static string[] GetShapeNames() => shapeTables.Select(label).ToArray();

    /// <summary>The index of the first table with that label; -1 when there is none.</summary>
    public static int GetShapeIndex(string name) => Array.FindIndex(shapeTables, t => label(t) == name);

    /// <summary>Throws when the index is out of range or the table is malformed.</summary>
    public static ShapeData ReadShapeTable(int index)
    {
        var table = shapeTables[index];
        var shapes = table.Elements("Shape").ToArray();
        return new ShapeData
        {
            Label = label(table),
            DOFList = table.Elements("DOF").Select(d => new DOF
            {
                IsPower = (bool?)d.Attribute("IsPower") ?? false,
                MeasurementUnits = (string)d.Attribute("Units"),
                DegreesOfFreedom = new DegreesOfFreedom
                {
                    RovingDOF = new RovingDOF
                    {
                        PointNumber = (int)d.Attribute("Point"),
                        Direction = Enum.Parse<DOFDirection>((string)d.Attribute("Direction"), true),
                    },
                },
            }).ToArray(),
            ShapeList = shapes.Select(s => new ShapeItem { ShapeDamping = (double)s.Attribute("Damping"), ShapeOrdinate = (double)s.Attribute("Frequency") })
                              .ToArray(),
            Data = shapes.Select(s => s.Elements("Value").Select(v => new ComplexValue((double)v.Attribute("Re"), (double?)v.Attribute("Im") ?? 0)).ToArray())
                         .ToArray(),
        };
    }

    private static string label(XElement table) => (string)table.Attribute("Label");
}
