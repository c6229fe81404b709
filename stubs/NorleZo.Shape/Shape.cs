// Library replacement: the shape contracts, per-point complex amplitudes and the sequence
// helpers the module uses (real behaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using NorleZo.Fundamentals.Data;
using NorleZo.Quantities;

namespace NorleZo.Shape;

public interface IShape
{
    IReadOnlyDictionary<int, Amplitudes> Amplitudes { get; }

    double Damping { get; }

    double Frequency { get; }

    Quantity Quantity { get; }
}

public interface IShapeTable
{
    string Name { get; }

    IReadOnlyList<IShape> Shapes { get; }
}

/// <summary>The complex amplitudes of one point in x, y and z; a missing direction is null.</summary>
public struct Amplitudes
{
    public Amplitudes(ComplexDouble? x, ComplexDouble? y, ComplexDouble? z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public ComplexDouble? X { get; set; }

    public ComplexDouble? Y { get; set; }

    public ComplexDouble? Z { get; set; }

    /// <summary>
    /// Transforms the real and the imaginary parts as vectors (no translation); a missing
    /// component counts as zero, so all three components of the result are set.
    /// </summary>
    public Amplitudes Transform(Matrix3D matrix)
    {
        var real = matrix.Transform(new Vector3D(X?.Real ?? 0, Y?.Real ?? 0, Z?.Real ?? 0));
        var imag = matrix.Transform(new Vector3D(X?.Imag ?? 0, Y?.Imag ?? 0, Z?.Imag ?? 0));
        return new Amplitudes(new ComplexDouble(real.X, imag.X), new ComplexDouble(real.Y, imag.Y), new ComplexDouble(real.Z, imag.Z));
    }
}

public static class ShapeExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();
}
