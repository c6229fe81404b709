// Stand-in for the host suite's graphic couplings: a coupling links graphics until it is
// disposed. Coupling itself touches no WPF type (tests use it on Linux).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using NorleZo.SlimDx.Controls;

namespace NorleZo.ThreeDModel;

/// <summary>Ends the link it stands for, once, when disposed.</summary>
public class Coupling(Action decouple) : IDisposable
{
    private Action decouple = decouple;

    public void Dispose() => Interlocked.Exchange(ref decouple, null)?.Invoke();

    /// <summary>Whenever one item's state changes, every other item is set to the new value.</summary>
    internal static Coupling InStep<T, TValue>(IEnumerable<T> items, Func<T, IObservable<TValue>> state, Action<T, TValue> set)
    {
        var list = items.ToList();
        var links = new CompositeDisposable(list.Select(item => state(item).Subscribe(value => list.ForEach(other => set(other, value)))));
        return new Coupling(links.Dispose);
    }
}

public static class ThreeDGraphicsCoupler
{
    /// <summary>The graphics share one camera; the first one's camera applies at once.</summary>
    public static Coupling CreateViewCoupling(IEnumerable<IRoomManagerProvider> providers) =>
        Coupling.InStep(providers.Select(p => p.RoomManager), m => m.CameraState, (m, camera) => m.Camera = camera);
}

public static class AnimationCoupler
{
    /// <summary>
    /// The managers share one maximum; the first one's applies at once. The two names give the
    /// coupled property of the source and of the targets; a zoom manager has only CurrentMax.
    /// </summary>
    public static Coupling CreateNormalizedZoomCoupling(IEnumerable<ZoomManager> zoomManagers, string sourceProperty, string targetProperty) =>
        Coupling.InStep(zoomManagers, m => m.CurrentMaxState, (m, max) => m.CurrentMax = max);

    /// <summary>The follower's clock runs at the leader's phase plus the offset (degrees).</summary>
    public static Coupling CreateClockCoupling(ShapeAnimationController leader, ShapeAnimationController follower, IObservable<double> phaseOffset)
    {
        var link = leader.PhaseState.CombineLatest(phaseOffset, (phase, offset) => phase + offset).Subscribe(phase => follower.Phase = phase);
        return new Coupling(link.Dispose);
    }
}
