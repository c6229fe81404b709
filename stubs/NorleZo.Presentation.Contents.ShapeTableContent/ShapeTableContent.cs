// Stand-in for the host suite's shape table content and its view models: the table holds its
// shapes in order, with the selection, MAC reference and colour band it is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.Fundamentals.Graphics;
using NorleZo.Presentation.Contract;
using NorleZo.Shape;

namespace NorleZo.Presentation.Contents.ShapeTableContent;

public class ShapeTableContent : Content
{
    private readonly List<IShape> shapes = new();
    private readonly Subject<Unit> shapesChanged = new();

    public IReadOnlyList<IShape> Shapes => shapes;

    public IObservable<Unit> ShapesChanged => shapesChanged.AsObservable();

    public void ClearShapes()
    {
        shapes.Clear();
        shapesChanged.OnNext(Unit.Default);
    }

    public void AddShapeRange(IEnumerable<IShape> range)
    {
        shapes.AddRange(range);
        shapesChanged.OnNext(Unit.Default);
    }
}

/// <summary>
/// One row per shape of the content, in the content's order (the stand-in does not sort). The
/// two flags are view options of the real table, which is not drawn here.
/// </summary>
public class ShapeTableContentViewModel : IContentViewModel<ShapeTableContent>, IDisposable
{
    private readonly Subject<ShapeViewModel> selectedItemChanged = new();
    private readonly Subject<IShape> macReferencePicked = new();
    private readonly BehaviorSubject<IEnumerable<ShapeViewModel>> sortedList;
    private readonly IDisposable subscription;
    private List<ShapeViewModel> rows = new();
    private ShapeViewModel selectedItem;
    private IShape macReference;

    public ShapeTableContentViewModel(ShapeTableContent content, bool showMacValues, bool canPickMacReference)
    {
        Content = content;
        sortedList = new BehaviorSubject<IEnumerable<ShapeViewModel>>(rows);
        rebuild();
        subscription = content.ShapesChanged.Subscribe(_ => rebuild());
    }

    public ShapeTableContent Content { get; }

    public IReadOnlyList<ShapeViewModel> ListView => rows;

    public IObservable<IEnumerable<ShapeViewModel>> SortedListState => sortedList.AsObservable();

    public IObservable<ShapeViewModel> SelectedItemViewModelChanged => selectedItemChanged.AsObservable();

    /// <summary>The shape of each row the user picks as MAC reference (<see cref="PickMacReference"/>).</summary>
    public IObservable<IShape> MacReferenceObservable => macReferencePicked.AsObservable();

    public ColorBand ColorBand { get; private set; }

    public void SetColorBand(ColorBand colorBand) => ColorBand = colorBand;

    /// <summary>Picks the row of that shape as MAC reference, as a click on the real table's row does.</summary>
    public void PickMacReference(IShape shape) => macReferencePicked.OnNext(shape);

    /// <summary>Shows the reference the module chose; publishes nothing.</summary>
    public void SetMacReference(IShape shape)
    {
        macReference = shape;
        rows.ForEach(applyMacReference);
    }

    public void SetSelectedShape(IShape shape)
    {
        var item = rows.FirstOrDefault(r => Equals(r.Shape, shape));
        if (item != selectedItem)
        {
            selectedItem = item;
            selectedItemChanged.OnNext(item);
        }
    }

    public int GetIndexOf(IShape shape) => shape is null ? -1 : rows.FindIndex(r => Equals(r.Shape, shape));

    public IShape GetShapeAt(int index) => index >= 0 && index < rows.Count ? rows[index].Shape : null;

    public void Dispose() => subscription.Dispose();

    private void rebuild()
    {
        rows = Content.Shapes.Select(s => new ShapeViewModel(s)).ToList();
        rows.ForEach(applyMacReference);
        selectedItem = rows.FirstOrDefault(r => Equals(r.Shape, selectedItem?.Shape));
        sortedList.OnNext(rows);
    }

    private void applyMacReference(ShapeViewModel row)
    {
        row.IsMacReference = macReference is not null && Equals(row.Shape, macReference);
        row.UpdateStrings();
    }
}

public class ShapeViewModel(IShape shape)
{
    public IShape Shape { get; } = shape;
    public bool IsMacReference { get; set; }
    public double? MacValue { get; set; }

    /// <summary>The row's display text, refreshed by <see cref="UpdateStrings"/>.</summary>
    public string Text { get; private set; }

    public void UpdateStrings()
    {
        var mac = MacValue is double value ? string.Format(CultureInfo.CurrentCulture, ", MAC {0:0.00}", value) : string.Empty;
        Text = string.Format(CultureInfo.CurrentCulture, "{0:0.###} Hz, damping {1:G4}{2}{3}",
                             Shape.Frequency, Shape.Damping, mac, IsMacReference ? " (reference)" : string.Empty);
    }
}
