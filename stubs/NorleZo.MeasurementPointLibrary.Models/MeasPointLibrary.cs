// Library replacement: reads measurement point library files (points with a number, an optional
// position and an optional local coordinate system) (real behaviour).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Linq;
using NorleZo.MeasurementPointLibrary.Miscellaneous;
using NorleZo.MeasuringSetup.Sensors;
using NorleZo.ThreeDModel;
using NorleZo.Xml;

namespace NorleZo.MeasurementPointLibrary.Models;

public interface IMeasPointLibrary
{
    IEnumerable<MeasurablePoint> MeasurablePoints { get; }

    ThreeDSkeleton ThreeDSkeletonModel { get; }

    NorleZo.ThreeDModel.ThreeDModel ThreeDModel { get; }
}

/// <summary>
/// File format: a root element MeasurementPointLibrary with one Point element per point. Number
/// is required; Position ("x y z") and LocalCoordinateSystem (9 numbers M11 M12 M13 M21 .. M33,
/// row i being local axis i in global coordinates, or the 16 numbers of a Matrix3D in constructor
/// order) are optional. Invariant culture, blanks between numbers. Errors throw.
/// </summary>
public static class MeasPointLibrarySerialization
{
    public static ImmutableMeasPointLibrary DeserializeToImmutable(string path, CancellationToken cancellationToken)
    {
        var points = new List<MeasurablePoint>();
        foreach (var point in loadPoints(path))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var position = numbers(point, "Position", 3);
            points.Add(new MeasurablePoint((int)point.Attribute("Number"),
                position == null ? null : new Vector3D(position[0], position[1], position[2])));
        }

        return new ImmutableMeasPointLibrary(points);
    }

    /// <summary>The local coordinate systems of the points that have one, by point number.</summary>
    public static IReadOnlyDictionary<int, Matrix3D> DeserializeLocalCoordinateSystems(string path)
    {
        var systems = new Dictionary<int, Matrix3D>();
        foreach (var point in loadPoints(path))
        {
            var m = numbers(point, "LocalCoordinateSystem", 9, 16);
            if (m?.Length == 9)
            {
                m = new[] { m[0], m[1], m[2], 0, m[3], m[4], m[5], 0, m[6], m[7], m[8], 0, 0, 0, 0, 1 };
            }

            if (m != null)
            {
                systems[(int)point.Attribute("Number")] = new Matrix3D(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                    m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
            }
        }

        return systems;
    }

    private static IEnumerable<XElement> loadPoints(string path)
    {
        var root = XElement.Load(path);
        return root.Name == "MeasurementPointLibrary"
            ? root.Elements("Point")
            : throw new XmlException($"{path} is not a measurement point library.");
    }

    private static double[] numbers(XElement point, string name, params int[] counts)
    {
        var values = point.GetDoublesFromAttribute(name);
        return values == null || counts.Contains(values.Length)
            ? values
            : throw new XmlException($"{name} of point {(string)point.Attribute("Number")} needs {string.Join(" or ", counts)} numbers.");
    }
}
