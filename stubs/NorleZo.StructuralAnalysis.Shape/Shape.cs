// Library replacement: a shape with its amplitudes per point, and a named table of shapes
// (real behaviour).
using System.Collections.Generic;
using NorleZo.Quantities;
using NorleZo.Shape;

namespace NorleZo.StructuralAnalysis.Shape;

public class Shape : IShape
{
    private readonly Dictionary<int, Amplitudes> amplitudes = new();

    public Shape(double damping, double frequency, Quantity quantity)
    {
        Damping = damping;
        Frequency = frequency;
        Quantity = quantity;
    }

    public IReadOnlyDictionary<int, Amplitudes> Amplitudes => amplitudes;

    public double Damping { get; }

    public double Frequency { get; }

    public Quantity Quantity { get; }

    /// <summary>Sets the amplitudes of a point, replacing any earlier entry.</summary>
    public void AddAmplitudes(int pointId, Amplitudes amplitudes) => this.amplitudes[pointId] = amplitudes;
}

public class ShapeTable : IShapeTable
{
    private readonly List<IShape> shapes = new();

    public string Name { get; private set; } = string.Empty;

    public IReadOnlyList<IShape> Shapes => shapes;

    public void AddShape(IShape shape) => shapes.Add(shape);

    public void SetName(string name) => Name = name;
}
