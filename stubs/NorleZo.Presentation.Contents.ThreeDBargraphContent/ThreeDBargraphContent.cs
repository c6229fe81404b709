// Stand-in for the host suite's 3-D bar graph content and its view models: holds the matrix,
// title, selected bar and threshold layer it is given; the graph itself is not drawn.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.Presentation.Contract;
using NorleZo.ThreeDModel;

namespace NorleZo.Presentation.Contents.ThreeDBargraphContent;

public class ThreeDBargraphContent : Content
{
    public ThreeDBargraphConfig Config { get; set; }
}

public class ThreeDBargraphContentViewModel(ThreeDBargraphContent content) : IContentViewModel<ThreeDBargraphContent>
{
    public ThreeDBargraphContent Content { get; } = content;

    public ThreeDBargraphViewModel ThreeDBargraphViewModel { get; } = new();
}

public class ThreeDBargraphViewModel
{
    private readonly BehaviorSubject<(int, int)?> selectedBar = new(null);

    public ThreeDBargraphData BargraphData { get; set; }

    public string Title { get; set; }

    /// <summary>Setting a different bar publishes it on <see cref="SelectedBarObservable"/>.</summary>
    public (int, int)? SelectedBar
    {
        get => selectedBar.Value;
        set
        {
            if (selectedBar.Value != value)
            {
                selectedBar.OnNext(value);
            }
        }
    }

    /// <summary>Starts with the current bar (none).</summary>
    public IObservable<(int, int)?> SelectedBarObservable => selectedBar.AsObservable();

    public double CloudLayerPosition { get; set; }

    public bool CloudLayerIsVisible { get; set; }
}

public class ThreeDBargraphData(double[,] data, string xAxisTitle, string yAxisTitle, (double, double) valueRange)
{
    public double[,] Data { get; } = data;
    public string XAxisTitle { get; } = xAxisTitle;
    public string YAxisTitle { get; } = yAxisTitle;
    public (double, double) ValueRange { get; } = valueRange;
}
