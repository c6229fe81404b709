/*
 * Keeps four optional couplings (view, motion axis, color band axis, clock) in step with a desired
 * on/off flag for each, and holds a clock phase offset. A coupling is built by a factory the
 * caller supplies, and it counts as active only while the Coupling object that factory returned is
 * held. The constructor, the properties, FromXml and UpdateCouplings all set desired flags or drop
 * couplings, then go through updateCouplings. That method creates or disposes couplings to match
 * the flags and signals each change on CouplingChangedObservable. ToXml writes the active states
 * and the offset in the form FromXml reads.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml;
using System.Xml.Linq;
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.MeasurementPointLibrary.Models;
using NorleZo.StaticResources;
using NorleZo.Xml;
using log4net;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.StructuralAnalysis.ODS;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.Shape;
using NorleZo.MeasuringSetup.Sensors;
using NorleZo.ThreeDModel;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    public class CouplingManager
    {
        public static readonly string SerializationId = "CouplingState";
        /// <summary>
        /// Starts at 0.0 and, as a BehaviorSubject, replays the latest offset to each new
        /// subscriber of ClockPhaseOffsetState.
        /// </summary>
        private readonly BehaviorSubject<double> clockPhaseOffset = new BehaviorSubject<double>(0.0);
        private readonly Subject<Unit> couplingChanged = new Subject<Unit>();
        /// <summary>
        /// These factories are invoked only when the matching coupling must be created; a null
        /// factory or a null result leaves that coupling inactive.
        /// </summary>
        private readonly Func<Coupling> coupleView;
        private readonly Func<Coupling> coupleMotionAxis;
        private readonly Func<Coupling> coupleColorBandAxis;
        private readonly Func<Coupling> coupleClock;
        /// <summary>
        /// FromXml accepts only this exact version, and ToXml stamps it.
        /// </summary>
        private static readonly int currentVersion = 1;

        /// <summary>
        /// Desired states; the active state is whether the matching coupling field below is
        /// non-null, and the two differ when a factory yields null.
        /// </summary>
        private bool shouldViewCoupled;
        private bool shouldMotionAxisCoupled;
        private bool shouldColorBandAxisCoupled;
        private bool shouldClockCoupled;
        
        private Coupling viewCoupling;
        private Coupling motionAxisCoupling;
        private Coupling colorBandAxisCoupling;
        private Coupling clockCoupling;

        private static readonly string viewId = "ViewCoupled";
        private static readonly string motionAxisId = "MotionAxisCoupled";
        private static readonly string colorBandAxisId = "ColorBandAxisCoupled";
        private static readonly string clockId = "ClockCoupled";
        private static readonly string clockPhaseOffsetId = "ClockPhaseOffset";

        public IObservable<Unit> CouplingChangedObservable => this.couplingChanged.AsObservable();
        
        public IObservable<double> ClockPhaseOffsetState => this.clockPhaseOffset.AsObservable();
        
        /// <summary>
        /// The four flags only set desired states, and updateCouplings then invokes the factories
        /// for the true ones. Change notifications raised here reach no one, since nothing can
        /// subscribe before the constructor returns.
        /// </summary>
        public CouplingManager(bool isViewCoupled, bool isMotionAxisCoupled, bool isColorBandAxisCoupled, bool isClockCoupled,
            Func<Coupling> coupleView, Func<Coupling> coupleMotionAxis, Func<Coupling> coupleColorBandAxis, Func<Coupling> coupleClock)
        {
            this.coupleView = coupleView;
            this.coupleMotionAxis = coupleMotionAxis;
            this.coupleColorBandAxis = coupleColorBandAxis;
            this.coupleClock = coupleClock;
            
            this.shouldViewCoupled = isViewCoupled;
            this.shouldMotionAxisCoupled = isMotionAxisCoupled;
            this.shouldColorBandAxisCoupled = isColorBandAxisCoupled;
            this.shouldClockCoupled = isClockCoupled;
            
            this.updateCouplings();
        }

        /// <summary>
        /// Disposes the change subject first, then disposes and clears each held coupling, so every
        /// Is...Coupled getter reports false afterwards.
        /// </summary>
        public void Dispose()
        {
            this.couplingChanged.Dispose();
            
            this.viewCoupling?.Dispose();
            this.viewCoupling = null;
            
            this.motionAxisCoupling?.Dispose();
            this.motionAxisCoupling = null;
            
            this.colorBandAxisCoupling?.Dispose();
            this.colorBandAxisCoupling = null;
            
            this.clockCoupling?.Dispose();
            this.clockCoupling = null;
        }

        /// <summary>
        /// Forces fresh couplings: dropping all four makes each desired-true flag mismatch, so
        /// updateCouplings calls that factory again and raises one notification per rebuilt
        /// coupling. Desired-false couplings stay off and raise nothing.
        /// </summary>
        public void UpdateCouplings()
        {
            this.viewCoupling?.Dispose();
            this.viewCoupling = null;
            
            this.motionAxisCoupling?.Dispose();
            this.motionAxisCoupling = null;
            
            this.colorBandAxisCoupling?.Dispose();
            this.colorBandAxisCoupling = null;
            
            this.clockCoupling?.Dispose();
            this.clockCoupling = null;
            
            this.updateCouplings();
        }

        /// <summary>
        /// The getter reports the active state. The setter compares against that active state, not
        /// the desired flag, then records the wish and reconciles. So while the factory yields
        /// null, each assignment of true invokes the factory again and raises a notification. The
        /// other three coupling properties behave alike.
        /// </summary>
        public bool IsViewCoupled
        {
            get => this.viewCoupling != null;
            set
            {
                if (value == this.IsViewCoupled) return;
                this.shouldViewCoupled = value;
                this.updateCouplings();
            }
        }

        public bool IsMotionAxisCoupled
        {
            get => this.motionAxisCoupling != null;
            set
            {
                if (value == this.IsMotionAxisCoupled) return;
                this.shouldMotionAxisCoupled = value;
                this.updateCouplings();
            }
        }

        public bool IsColorBandAxisCoupled
        {
            get => this.colorBandAxisCoupling != null;
            set
            {
                if (value == this.IsColorBandAxisCoupled) return;
                this.shouldColorBandAxisCoupled = value;
                this.updateCouplings();
            }
        }

        public bool IsClockCoupled
        {
            get => this.clockCoupling != null;
            set
            {
                if(value == this.IsClockCoupled) return;
                this.shouldClockCoupled = value;
                this.updateCouplings();
            }
        }

        /// <summary>
        /// Gets or sets the phase offset for the clock coupling.
        /// </summary>
        public double ClockPhaseOffset
        {
            // Setting emits the clamped value even when it equals the current one; for example,
            // 270 is stored as 180 and -200 as -180. It does not raise CouplingChangedObservable.
            get => this.clockPhaseOffset.Value;
            set
            {
                // To ensure that the subject never contains an invalid phase offset -> restrict passed supply phase offset value to the interval [-180, 180]
                this.clockPhaseOffset.OnNext(Math.Max(-180, Math.Min(180, value)));

            }
        }

        #region I/O

        /// <summary>
        /// A null root leaves the state untouched. Otherwise the root name and version are checked
        /// before any field changes, so a rejected element throws XmlException with nothing
        /// updated.
        /// </summary>
        public void FromXml(XElement xRoot)
        {
            if (xRoot == null) return;
            
            if(xRoot.Name != SerializationId) throw new XmlException($"Invalid root element. Expected:{SerializationId}, Got:{xRoot.Name}");
            
            var version = xRoot.GetVersionFromElement();
            if(currentVersion != version) throw new XmlException($"Version {version} not supported. Expected version {currentVersion} or previous.");

            // The desired flags are written directly rather than through the properties, so that
            // the single updateCouplings call at the end applies all four.
            this.shouldViewCoupled = xRoot.GetBoolFromElement(viewId);
            this.shouldMotionAxisCoupled = xRoot.GetBoolFromElement(motionAxisId);
            this.shouldColorBandAxisCoupled = xRoot.GetBoolFromElement(colorBandAxisId);
            this.shouldClockCoupled = xRoot.GetBoolFromElement(clockId);
            
            // Goes through the clamping setter; when no offset value comes back, the current
            // offset is kept.
            this.ClockPhaseOffset = xRoot.TryGetDoubleFromElement(clockPhaseOffsetId) ?? ClockPhaseOffset;
            
            this.updateCouplings();
        }

        /// <summary>
        /// Writes the active states, not the desired flags, so a coupling whose factory yielded
        /// null is saved as false. The offset is saved as held, already clamped.
        /// </summary>
        public XElement ToXml()
        {
            var result = new XElement(SerializationId);
            result.AddVersionToElement(currentVersion);
            result.AddBoolToElement(viewId, this.IsViewCoupled);
            result.AddBoolToElement(motionAxisId, this.IsMotionAxisCoupled);
            result.AddBoolToElement(colorBandAxisId, this.IsColorBandAxisCoupled);
            result.AddBoolToElement(clockId, this.IsClockCoupled);
            result.AddDoubleToElement(clockPhaseOffsetId, ClockPhaseOffset);
            return result;
        }

        #endregion
        
        #region Private methods
        
        /// <summary>
        /// For each coupling whose desired flag differs from its active state: when uncoupling, the
        /// held coupling is disposed and cleared; when coupling, the field is null, so Dispose is
        /// skipped and the factory result is stored. Either way one notification follows, even if
        /// the factory gave null. Couplings that already match are left alone, and no notification
        /// is raised for them.
        /// </summary>
        private void updateCouplings()
        {
            if (this.shouldViewCoupled != this.IsViewCoupled)
            {
                this.viewCoupling?.Dispose();
                this.viewCoupling = this.shouldViewCoupled ? this.coupleView?.Invoke() : null;
                this.couplingChanged.OnNext(Unit.Default);
            }
            
            if(this.shouldMotionAxisCoupled != this.IsMotionAxisCoupled)
            {
                this.motionAxisCoupling?.Dispose();
                this.motionAxisCoupling = this.shouldMotionAxisCoupled ? this.coupleMotionAxis?.Invoke() : null;
                this.couplingChanged.OnNext(Unit.Default);
            }
            
            if(this.shouldColorBandAxisCoupled != this.IsColorBandAxisCoupled)
            {
                this.colorBandAxisCoupling?.Dispose();
                this.colorBandAxisCoupling = this.shouldColorBandAxisCoupled ? this.coupleColorBandAxis?.Invoke() : null;
                this.couplingChanged.OnNext(Unit.Default);
            }
            
            if (this.shouldClockCoupled != this.IsClockCoupled)
            {
                this.clockCoupling?.Dispose();
                this.clockCoupling = this.shouldClockCoupled ? this.coupleClock?.Invoke() : null;
                this.couplingChanged.OnNext(Unit.Default);
            }
        }
        #endregion
    }
}
