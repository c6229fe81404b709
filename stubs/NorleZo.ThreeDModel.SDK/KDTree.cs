// Library replacement: a k-d tree for nearest-neighbour and radius queries (real behaviour).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorleZo.ThreeDModel.SDK;

/// <summary>
/// Built by median splits. Searches prune a subtree when the distance from the query to the
/// splitting plane (the query moved onto the plane) exceeds the current bound, which holds for
/// the usual Minkowski distances.
/// </summary>
public class KDTree<TPoint, TNode>
{
    private readonly int dimensions;
    private readonly Func<TPoint[], TPoint[], double> distance;
    private readonly Node root;

    public KDTree(int dimensions, TPoint[][] points, TNode[] nodes, Func<TPoint[], TPoint[], double> distance)
    {
        this.dimensions = dimensions;
        this.distance = distance;
        root = build(points.Select((p, i) => (p, nodes[i])).ToArray(), 0);
    }

    /// <summary>The count nearest points, nearest first.</summary>
    public IEnumerable<(TPoint[] Position, TNode Node)> NearestNeighbors(TPoint[] point, int count) =>
        search(point, double.PositiveInfinity, count);

    /// <summary>The points within radius (inclusive), nearest first; a count of -1 means all.</summary>
    public IEnumerable<(TPoint[] Position, TNode Node)> RadialSearch(TPoint[] center, double radius, int count) =>
        search(center, radius, count);

    private Node build((TPoint[] Position, TNode Value)[] items, int depth)
    {
        if (items.Length == 0)
        {
            return null;
        }

        var axis = depth % dimensions;
        var sorted = items.OrderBy(item => item.Position[axis]).ToArray();
        var median = sorted.Length / 2;
        return new Node(sorted[median].Position, sorted[median].Value, axis,
                        build(sorted[..median], depth + 1), build(sorted[(median + 1)..], depth + 1));
    }

    private IEnumerable<(TPoint[] Position, TNode Node)> search(TPoint[] query, double radius, int count)
    {
        var found = new List<(double Distance, Node Node)>();
        visit(root, query, radius, count, found);
        return found.Select(f => (f.Node.Position, f.Node.Value));
    }

    private void visit(Node node, TPoint[] query, double radius, int count, List<(double Distance, Node Node)> found)
    {
        if (node == null || count == 0)
        {
            return;
        }

        var full = count > 0 && found.Count == count;
        var d = distance(query, node.Position);
        if (d <= radius && !(full && d >= found[^1].Distance))
        {
            var index = found.FindIndex(f => f.Distance > d);
            found.Insert(index < 0 ? found.Count : index, (d, node));
            if (count > 0 && found.Count > count)
            {
                found.RemoveAt(count);
            }
        }

        var nearFirst = Comparer<TPoint>.Default.Compare(query[node.Axis], node.Position[node.Axis]) < 0;
        visit(nearFirst ? node.Left : node.Right, query, radius, count, found);

        var onPlane = (TPoint[])query.Clone();
        onPlane[node.Axis] = node.Position[node.Axis];
        var bound = count > 0 && found.Count == count ? found[^1].Distance : radius;
        if (distance(query, onPlane) <= bound)
        {
            visit(nearFirst ? node.Right : node.Left, query, radius, count, found);
        }
    }

    private sealed record Node(TPoint[] Position, TNode Value, int Axis, Node Left, Node Right);
}
