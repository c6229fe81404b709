// Stand-in for the host suite's shape animation (the renderer's): holds the current shape, the
// zoom maxima, play state, speed and phase, and tells when it can animate; nothing is animated.
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.Fundamentals.Data;
using NorleZo.Globalization;
using NorleZo.Shape;

namespace NorleZo.ThreeDModel;

public interface IMotionZoomManagerProvider
{
    ZoomManager MotionZoomManager { get; }
}

public interface IColorBandZoomManagerProvider
{
    ZoomManager ColorBandZoomManager { get; }
}

/// <summary>The maximum of a scale (motion amplitude or colour band); 0 until zoomed to a shape.</summary>
public class ZoomManager
{
    private readonly BehaviorSubject<double> currentMax = new(0);

    public double CurrentMax
    {
        get => currentMax.Value;
        set
        {
            if (currentMax.Value != value)
            {
                currentMax.OnNext(value);
            }
        }
    }

    public IObservable<double> CurrentMaxState => currentMax.AsObservable();
}

public class AnimationPlayerStates
{
    public bool IsPlaying { get; set; }
}

public class AnimationSpeedState
{
    public double Speed { get; set; } = 1.0;
}

public class ShapeAnimationController : IMotionZoomManagerProvider, IColorBandZoomManagerProvider, IDisposable
{
    private readonly BehaviorSubject<bool> canAnimate = new(false);
    private readonly BehaviorSubject<double> phase = new(0);
    private readonly SerialDisposable shapeSubscription = new();
    private readonly IDisposable dataSourcesSubscription;
    private readonly DataSources dataSources;
    private IShape shape;

    public ShapeAnimationController(DataSources dataSources)
    {
        this.dataSources = dataSources;
        dataSourcesSubscription = dataSources.Changed.Subscribe(_ => update());
    }

    public ZoomManager MotionZoomManager { get; } = new();

    public ZoomManager ColorBandZoomManager { get; } = new();

    public AnimationPlayerStates AnimationPlayerStates { get; } = new();

    public AnimationSpeedState AnimationSpeedState { get; } = new();

    public bool ShowOverallZoom { get; set; }

    /// <summary>True while there is a shape and something to show it on.</summary>
    public bool CanAnimate => canAnimate.Value;

    public IObservable<bool> CanAnimateState => canAnimate.AsObservable();

    public bool CanExportVideo => CanAnimate;

    public IObservable<bool> CanExportVideoState => CanAnimateState;

    /// <summary>The real graphic raises this from its own export button; there is none here.</summary>
    public IObservable<Unit> ExportVideoObservable { get; } = Observable.Never<Unit>();

    /// <summary>The current shape's frequency, e.g. "12.5 Hz"; null without a shape.</summary>
    public string Title => shape is null ? null : shape.Frequency.ToString("0.###", CultureInfo.InvariantCulture) + " Hz";

    /// <summary>The animation clock's phase in degrees, in [0, 360).</summary>
    public double Phase
    {
        get => phase.Value;
        set
        {
            var normalized = (value % 360 + 360) % 360;
            if (phase.Value != normalized)
            {
                phase.OnNext(normalized);
            }
        }
    }

    public IObservable<double> PhaseState => phase.AsObservable();

    public void SetShapeSource(IObservable<IShape> shapeSource) => shapeSubscription.Disposable = shapeSource.Subscribe(s =>
    {
        shape = s;
        update();
    });

    public void ZoomMotionToCurrent()
    {
        if (shape is not null)
        {
            MotionZoomManager.CurrentMax = maxAmplitude(shape);
        }
    }

    public void ZoomColorToCurrent()
    {
        if (shape is not null)
        {
            ColorBandZoomManager.CurrentMax = maxAmplitude(shape);
        }
    }

    public void Dispose()
    {
        shapeSubscription.Dispose();
        dataSourcesSubscription.Dispose();
        canAnimate.OnCompleted();
    }

    private void update()
    {
        var value = shape is not null && dataSources.HasData;
        if (canAnimate.Value != value)
        {
            canAnimate.OnNext(value);
        }
    }

    /// <summary>The largest amplitude vector length over all points.</summary>
    private static double maxAmplitude(IShape shape)
    {
        static double square(ComplexDouble? c) => c is { } v ? v.Real * v.Real + v.Imag * v.Imag : 0;
        return shape.Amplitudes.Values.Select(a => Math.Sqrt(square(a.X) + square(a.Y) + square(a.Z))).DefaultIfEmpty(0).Max();
    }
}

/// <summary>Drives one graphic while a video is exported; optionally in phase with a master.</summary>
public class ShapeAnimationExportController(ShapeAnimationController controller)
{
    public ShapeAnimationController Controller { get; } = controller;
    public ShapeAnimationExportController Master { get; private set; }
    public double PhaseOffset { get; private set; }

    public void CouplePhase(ShapeAnimationExportController master, double phaseOffset)
    {
        Master = master;
        PhaseOffset = phaseOffset;
    }
}

public class ShapeAnimationVideoSettings(int cycleCount)
{
    public int CycleCount { get; set; } = cycleCount;
}

/// <summary>The selection that the host's video settings property page edits.</summary>
public class ShapeAnimationVideoSettingsSelection(ShapeAnimationVideoSettings settings, OnlineHelpTopic helpTopic, IObservable<bool> enabled,
                                                  IUndoService undoService)
{
    public ShapeAnimationVideoSettings Settings { get; } = settings;
    public OnlineHelpTopic HelpTopic { get; } = helpTopic;
    public IObservable<bool> Enabled { get; } = enabled;
    public IUndoService UndoService { get; } = undoService;
}
