// Library replacement: groups of shapes from tables A and B whose MAC values reach a threshold
// (real behaviour).
using System;
using System.Collections.Generic;
using System.Linq;
using NorleZo.Shape;

namespace NorleZo.Presentation.Contents.ShapeGroupingContent.Misc;

public enum SourceShapeTable
{
    A,
    B
}

/// <summary>A shape and the table it comes from; equal only to itself.</summary>
public class ShapeWithSource
{
    public ShapeWithSource(IShape shape, SourceShapeTable source)
    {
        Shape = shape;
        Source = source;
    }

    public IShape Shape { get; }

    public SourceShapeTable Source { get; }
}

public class ShapeGroup
{
    private readonly Func<IShape, IShape, double> getMacValue;
    private readonly List<ShapeWithSource> members = new();

    /// <param name="second">The second member, or null for a group of one.</param>
    public ShapeGroup(int groupNumber, double macThreshold, Func<IShape, IShape, double> getMacValue, ShapeWithSource first, ShapeWithSource second)
    {
        GroupNumber = groupNumber;
        MacThreshold = macThreshold;
        this.getMacValue = getMacValue;
        AddToGroup(first);
        if (second != null)
        {
            AddToGroup(second);
        }
    }

    public int GroupNumber { get; }

    public double MacThreshold { get; }

    /// <summary>The members in the order they joined.</summary>
    public IReadOnlyList<ShapeWithSource> Members => members;

    public bool PairIsInGroup(ShapeWithSource first, ShapeWithSource second) => members.Contains(first) && members.Contains(second);

    /// <summary>True when one shape is a member and the other reaches the threshold with every member.</summary>
    public bool PairBelongsInGroup(ShapeWithSource first, ShapeWithSource second) =>
        members.Contains(first) ? reachesAll(second) : members.Contains(second) && reachesAll(first);

    public void AddToGroup(ShapeWithSource shape)
    {
        if (!members.Contains(shape))
        {
            members.Add(shape);
        }
    }

    private bool reachesAll(ShapeWithSource candidate) =>
        members.All(member => member == candidate || getMacValue(member.Shape, candidate.Shape) >= MacThreshold);
}
