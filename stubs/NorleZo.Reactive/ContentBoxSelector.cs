// Stand-in for the host suite's content box selection: holds the selected boxes (at most one
// in single selection) and publishes each new selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.Presentation.UI;

namespace NorleZo.Reactive;

public class ContentBoxSelector
{
    private readonly Subject<IEnumerable<ContentBox>> selectionChanged = new();

    public bool IsSingleSelection { get; set; }

    public IReadOnlyList<ContentBox> Selection { get; private set; } = [];

    public IObservable<IEnumerable<ContentBox>> SelectionChanged => selectionChanged.AsObservable();

    public void Select(IEnumerable<ContentBox> boxes)
    {
        Selection = (IsSingleSelection ? boxes.Take(1) : boxes).ToList();
        selectionChanged.OnNext(Selection);
    }
}
