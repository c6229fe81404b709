/*
 * Keeps a table of MAC values between the shapes of two shape tables, A and B, and turns it into
 * groups of shapes whose MAC reaches a threshold. Each analyzer pushed on either observable
 * replaces that side's shapes and the point positions their amplitudes refer to. All pairs within
 * A, within B and, when both sides have points, across A and B are then recomputed, and
 * subscribers of MacTableUpdatedObservable are signalled. GetMacValue reads the table in either
 * key order, and GetShapeGroups builds numbered groups from it.
 */
namespace NorleZo.ArtemiSuite.ShapeComparison.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media.Media3D;
using NorleZo.Presentation.Contents.ShapeGroupingContent.Misc;
using NorleZo.Shape;
using Miscellaneous;

public class MacTableHandler
{
    private readonly IDisposable analyzerSubscriptions;

    private HashSet<ShapeWithSource> shapesA = new();
    private HashSet<ShapeWithSource> shapesB = new();

    /// <summary>
    /// Point positions keyed by point id, limited to ids that appear in the amplitudes of at least
    /// one shape of the matching side.
    /// </summary>
    private readonly Dictionary<int, Vector3D> relevantPointsA = new();
    private readonly Dictionary<int, Vector3D> relevantPointsB = new();

    /// <summary>
    /// Keyed by bare shapes, so GetMacValue can be used without knowing a shape's source; each pair
    /// is stored in one order only.
    /// </summary>
    private readonly Dictionary<(IShape, IShape), double> allMacValues = new();
    /// <summary>
    /// Keyed with the source table, so the same shape in A and B gives two distinct entries;
    /// diagonal pairs (a shape with itself) are stored too.
    /// </summary>
    private readonly Dictionary<(ShapeWithSource, ShapeWithSource), double> allMacValuesWithSource = new();

    private readonly Subject<Unit> macTableUpdated = new();

    public MacTableHandler(IObservable<ShapeAnalyzer> analyzerAState, IObservable<ShapeAnalyzer> analyzerBState)
    {
        var compositeDisposable = new CompositeDisposable();

        // SkipWhile only drops nulls before the first analyzer; a later null still reaches
        // assignShapeTableA with null arguments and empties side A.
        compositeDisposable.Add(analyzerAState
            .SkipWhile(analyzer => analyzer == null)
            .Subscribe(analyzer => assignShapeTableA(analyzer?.ShapeTable, analyzer?.Points)));

        compositeDisposable.Add(analyzerBState
            .SkipWhile(analyzer => analyzer == null)
            .Subscribe(analyzer => assignShapeTableB(analyzer?.ShapeTable, analyzer?.Points)));

        this.analyzerSubscriptions = compositeDisposable;
    }

    public IObservable<Unit> MacTableUpdatedObservable => this.macTableUpdated.AsObservable();

    public void Dispose()
    {
        this.analyzerSubscriptions.Dispose();
    }

    private void assignShapeTableA(IShapeTable shapeTable = null, Dictionary<int, Vector3D> points = null)
    {
        this.relevantPointsA.Clear();
        // This clear is what leaves side A empty when shapeTable is null, since the reassignment
        // below is skipped then.
        this.shapesA.Clear();

        if (shapeTable != null)
        {
            var measuredIds = new List<int>();
            this.shapesA = shapeTable.Shapes.Select(shape => new ShapeWithSource(shape, SourceShapeTable.A)).ToHashSet();

            if (points != null)
            {
                // Gathers every amplitude id of every A shape; e.g. shapes with keys {1,2} and
                // {2,5} and points {1,2,3} keep points 1 and 2.
                this.shapesA.ForEach(shape => measuredIds.AddRange(shape.Shape.Amplitudes.Keys));

                measuredIds = measuredIds.Distinct().ToList();

                points.Where(point => measuredIds.Contains(point.Key))
                    .ForEach(point => this.relevantPointsA.Add(point.Key, point.Value));
            }
        }

        // Both tables are cleared and rebuilt here, so B's values are recomputed as well.
        this.updateMacTables();
    }

    private void assignShapeTableB(IShapeTable shapeTable = null, Dictionary<int, Vector3D> points = null)
    {
        this.relevantPointsB.Clear();
        this.shapesB.Clear();

        if (shapeTable != null)
        {
            var measuredIds = new List<int>();
            this.shapesB = shapeTable.Shapes.Select(shape => new ShapeWithSource(shape, SourceShapeTable.B)).ToHashSet();

            if (points != null)
            {
                this.shapesB.ForEach(shape => measuredIds.AddRange(shape.Shape.Amplitudes.Keys));

                measuredIds = measuredIds.Distinct().ToList();

                points.Where(point => measuredIds.Contains(point.Key))
                    .ForEach(point => this.relevantPointsB.Add(point.Key, point.Value));
            }
        }

        this.updateMacTables();
    }

    /// <summary>
    /// Returns NaN when neither key order is stored, e.g. for an A–B pair when a side has no
    /// points; ShapeGroup receives this method as a delegate.
    /// </summary>
    public double GetMacValue(IShape shape1, IShape shape2)
    {
        if (this.allMacValues.ContainsKey((shape1, shape2)))
        {
            return this.allMacValues[(shape1, shape2)];
        }

        if (this.allMacValues.ContainsKey((shape2, shape1)))
        {
            return this.allMacValues[(shape2, shape1)];
        }

        return double.NaN;
    }

    public IEnumerable<ShapeGroup> GetShapeGroups(double macThreshold)
    {
        HashSet<ShapeGroup> groups;
        // Self-pairs are excluded because the diagonal is stored; a NaN value fails the >= test
        // and is dropped as well.
        var pairsByMacValue = this.allMacValuesWithSource
            .Where(entry => entry.Value >= macThreshold && entry.Key.Item1 != entry.Key.Item2)
            .Select(entry => entry.Key).ToHashSet();

        if (pairsByMacValue.Any())
        {
            var groupNumberCounter = 0;

            // HashSet order is not defined, so which pair seeds group 1 can vary.
            var firstPair = pairsByMacValue.First();

            groups = new() { new ShapeGroup(++groupNumberCounter, macThreshold, this.GetMacValue, firstPair.Item1, firstPair.Item2) };

            // When getting shape groups, every Shape from shapeTable A or B must be in a group
            var shapesWithNoGroup = new HashSet<ShapeWithSource>();
            this.shapesA.ForEach(shape => shapesWithNoGroup.Add(shape));
            this.shapesB.ForEach(shape => shapesWithNoGroup.Add(shape));

            shapesWithNoGroup.Remove(firstPair.Item1);
            shapesWithNoGroup.Remove(firstPair.Item2);

            pairsByMacValue.Remove(firstPair);

            foreach (var pair in pairsByMacValue)
            {
                var shape1 = pair.Item1;
                var shape2 = pair.Item2;

                var placedInGroup = false;
                // The loop does not stop after a match, so a pair can be added to several groups;
                // a new group opens only if no group took it.
                foreach (var group in groups)
                {
                    if (group.PairIsInGroup(shape1, shape2))
                    {
                        placedInGroup = true;
                    }
                    else if (group.PairBelongsInGroup(shape1, shape2))
                    {
                        group.AddToGroup(shape1);
                        group.AddToGroup(shape2);
                        placedInGroup = true;
                    }
                }

                if (!placedInGroup)
                {
                    groups.Add(new ShapeGroup(++groupNumberCounter, macThreshold, this.GetMacValue, shape1, shape2));
                }

                shapesWithNoGroup.Remove(shape1);
                shapesWithNoGroup.Remove(shape2);
            }

            // Handle all shapes that have no pair with a mac value above macThreshold
            shapesWithNoGroup.ForEach(lonelyShape => groups.Add(new ShapeGroup(++groupNumberCounter, macThreshold, this.GetMacValue, lonelyShape, null)));
        }
        else
        {
            groups = new();

            var groupNumberCounter = 0;

            // With no qualifying pair every shape stands alone, A first; e.g. two A shapes and
            // three B shapes give groups 1 to 5.
            this.shapesA.ForEach(shape => groups.Add(new ShapeGroup(++groupNumberCounter, macThreshold, this.GetMacValue, shape, null)));
            this.shapesB.ForEach(shape => groups.Add(new ShapeGroup(++groupNumberCounter, macThreshold, this.GetMacValue, shape, null)));
        }

        return groups;
    }

    private void updateMacTables()
    {
        this.allMacValues.Clear();
        this.allMacValuesWithSource.Clear();

        if (this.shapesA.Any())
        {
            if (this.relevantPointsA.Any())
            {
                // The id matching found for A's point cloud is reused for every A pair passed to
                // CalculateMac.
                var matchingIds = MacCalculator.CalcMatchingPointIdsWithinPointCloud(this.relevantPointsA);
                foreach (var shape1 in this.shapesA)
                {
                    foreach (var shape2 in this.shapesA)
                    {
                        this.setMacInDictionary(shape1, shape2, matchingIds);
                    }
                }
            }
            else
            {
                // Without point positions, amplitudes are matched only by identical ids.
                this.setAutoMacs(this.shapesA);
            }
        }

        if (this.shapesB.Any())
        {
            if (this.relevantPointsB.Any())
            {
                var matchingIds = MacCalculator.CalcMatchingPointIdsWithinPointCloud(this.relevantPointsB);
                foreach (var shape1 in this.shapesB)
                {
                    foreach (var shape2 in this.shapesB)
                    {
                        this.setMacInDictionary(shape1, shape2, matchingIds);
                    }
                }
            }
            else
            {
                this.setAutoMacs(this.shapesB);
            }
        }

        // The cross pass needs shapes and points on both sides; otherwise no A–B value exists.
        if (this.shapesA.Any() && this.shapesB.Any() && this.relevantPointsA != null && this.relevantPointsA.Any() && this.relevantPointsB != null && this.relevantPointsB.Any())
        {
            var matchingIds = MacCalculator.CalcMatchingPointIdsOfPointClouds(this.relevantPointsA, this.relevantPointsB, 10d);

            foreach (var shape1 in this.shapesA)
            {
                foreach (var shape2 in this.shapesB)
                {
                    this.setMacInDictionary(shape1, shape2, matchingIds);
                }
            }
        }

        // Fires after every assignment, including one that emptied a side.
        this.macTableUpdated.OnNext(Unit.Default);
    }

    private void setAutoMacs(HashSet<ShapeWithSource> shapes)
    {
        var ids = new List<int>();
        shapes.ForEach(shape => ids.AddRange(shape.Shape.Amplitudes.Keys));

        // Maps each distinct id x to itself as one-element lists; e.g. ids 3, 3, 7 give {[3]→[3],
        // [7]→[7]}. List keys compare by reference, so each entry stays separate.
        var matchingIds = ids.Distinct().ToDictionary(x => new List<int> { x }, x => new List<int> { x });

        foreach (var shapeA in shapes)
        {
            foreach (var shapeB in shapes)
            {
                this.setMacInDictionary(shapeA, shapeB, matchingIds);
            }
        }
    }

    private void setMacInDictionary(ShapeWithSource shape1, ShapeWithSource shape2, IReadOnlyDictionary<List<int>, List<int>> matchingIds)
    {
        var shapeKey = (shape1, shape2);

        // Checking both orders makes each unordered pair computed once per rebuild, whichever loop
        // reaches it first.
        if (this.allMacValuesWithSource.ContainsKey(shapeKey))
        {
            return;
        }

        var shapeKeyRev = (shapeKey.shape2, shapeKey.shape1);

        if (this.allMacValuesWithSource.ContainsKey(shapeKeyRev))
        {
            return;
        }

        var macValue = MacCalculator.CalculateMac(shape1.Shape, shape2.Shape, matchingIds);

        this.allMacValuesWithSource.Add(shapeKey, macValue);
        // The bare-shape table keeps the value from the first pass that stored that shape pair
        // (within A, within B, then across); later values are not written.
        if (this.allMacValues.ContainsKey((shape1.Shape, shape2.Shape)))
        {
            // The following line is used when debugging.
            // ReSharper disable once UnusedVariable
            var differenceInMacValues = Math.Abs(this.allMacValues[(shape1.Shape, shape2.Shape)] - macValue);
        }
        else
        {
            this.allMacValues.Add((shape1.Shape, shape2.Shape), macValue);
        }
    }
}
