// Stand-in for the host suite's shape grouping content and its view model: holds the groups,
// the mode and the selected shapes of both sides, and publishes selection changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using NorleZo.Presentation.Contents.ShapeGroupingContent.Misc;
using NorleZo.Presentation.Contract;
using NorleZo.Shape;

namespace NorleZo.Presentation.Contents.ShapeGroupingContent;

public class ShapeGroupingContent : Content
{
    public Thickness BorderThickness { get; set; }
    public Color BorderColor { get; set; }
}

public class ShapeGroupingContentViewModel(ShapeGroupingContent content) : IContentViewModel<ShapeGroupingContent>
{
    private readonly BehaviorSubject<IShape> selectedShapeA = new(null);
    private readonly BehaviorSubject<IShape> selectedShapeB = new(null);

    public ShapeGroupingContent Content { get; } = content;

    public bool IsInDualMode { get; set; }

    public IReadOnlyList<ShapeGroup> Groups { get; private set; } = Array.Empty<ShapeGroup>();

    public IObservable<IShape> SelectedShapeAState => selectedShapeA.AsObservable();

    public IObservable<IShape> SelectedShapeBState => selectedShapeB.AsObservable();

    public void SetDataSource(IEnumerable<ShapeGroup> groups) => Groups = groups?.ToList() ?? new List<ShapeGroup>();

    public void SetSelectedShapeA(IShape shape) => select(selectedShapeA, shape);

    public void SetSelectedShapeB(IShape shape) => select(selectedShapeB, shape);

    private static void select(BehaviorSubject<IShape> selection, IShape shape)
    {
        if (!Equals(selection.Value, shape))
        {
            selection.OnNext(shape);
        }
    }
}
