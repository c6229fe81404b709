/*
 * Holds two shape analyzers, A and B, and shows each one in its own 3D graphic with an animation
 * controller. The two sides are linked through a CouplingManager, shared color bands, and shape
 * groups computed from a mac table. SetAnalyzerA/B load analyzers off the UI thread, cancelling
 * any earlier load and any table conversion, and publish the result through behavior subjects that
 * the state, the mac table handler and the animation controllers observe. File observers can
 * reload a side when its source file changes, and video export builds one stream per graphic.
 * ToXml/FromXml store and restore the settings, source paths, graphics, couplings, bar graph
 * configs and page format, and Dispose cancels pending work before tearing everything down.
 */
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter;
using NorleZo.Fundamentals.Graphics;
using NorleZo.FileSystemNotification;
using NorleZo.FileSystemNotification.Contract;
using NorleZo.Presentation;
using NorleZo.Presentation.Contents.ShapeGroupingContent.Misc;
using NorleZo.Presentation.Export;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.SlimDx.Controls;
using NorleZo.ThreeDModel;
using NorleZo.Xml;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    /// <summary>
    /// Manages the data and the relations between two shape comparison graphics, including settings for rooms, animations, bar graphs.
    /// </summary>
    public sealed class ShapeComparisonManager : IDisposable
    {
        /// <summary>
        /// Logger for technical errors, such as failed analyzer loads, file observer errors and
        /// conversion exceptions; the full exception is written here.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("ShapeComparisonManager");
        /// <summary>
        /// Logger named from a resource string; updateAnalyzerAsync writes a formatted message with
        /// the failing path here, in addition to the technical entry in the other logger.
        /// </summary>
        private static readonly ILog userLogger = LogManager.GetLogger(ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);

        /// <summary>
        /// Version number written by ToXml; FromXml rejects every other number, so raising it makes
        /// files carrying the old number unreadable.
        /// </summary>
        public static readonly int CurrentVersion = 1;
        public static readonly string SerializationId = "ShapeComparison";
        /// <summary>
        /// XML element names shared by ToXml and FromXml; renaming one on only one side stops saved
        /// files from restoring that setting, which then falls back to its default in FromXml.
        /// </summary>
        private static readonly string CompareModeId = "CompareMode";
        private static readonly string MacModeId = "MacMode";
        private static readonly string GroupThresholdID = "GroupThreshold";
        private static readonly string ShowGroupViewID = "ShowGroupView";
        private static readonly string VisualizeGroupThresholdID = "VisualizeGroupThreshold";
        private static readonly string SourcePathId = "SourcePath";
        private static readonly string AnalyzerAId = "AnalyzerA";
        private static readonly string AnalyzerBId = "AnalyzerB";
        private static readonly string BargraphConfigAId = "ThreeDBargraphConfigA";
        private static readonly string BargraphConfigBId = "ThreeDBargraphConfigB";
        private static readonly string BargraphConfigBothId = "ThreeDBargraphConfigBoth";
        private static readonly string VideoExportCycleCountId = "VideoExportCycleCount";
        #region Private fields

        /// <summary>
        /// Current analyzer of each side, where null means nothing is loaded; BehaviorSubject keeps
        /// the latest value so AnalyzerA/AnalyzerB can read it and new subscribers receive it at
        /// once.
        /// </summary>
        private readonly BehaviorSubject<ShapeAnalyzer> analyzerA;
        private readonly BehaviorSubject<ShapeAnalyzer> analyzerB;
        /// <summary>
        /// Shape shown on each side; each subject is also the shape source of that side's animation
        /// controller, so emitting here drives the animation.
        /// </summary>
        private readonly BehaviorSubject<IShape> selectedShapeA;
        private readonly BehaviorSubject<IShape> selectedShapeB;
        /// <summary>
        /// Latest page format; the PageFormat setter only emits when the new value differs.
        /// </summary>
        private readonly BehaviorSubject<PageFormat> pageFormatSubject;

        /// <summary>
        /// Built in the constructor with the four coupling factory methods of this class, which it
        /// calls back when couplings are rebuilt.
        /// </summary>
        private readonly CouplingManager couplingManager;
        /// <summary>
        /// Every constructor subscription in one CompositeDisposable, released together in
        /// prepareForDeletion.
        /// </summary>
        private readonly IDisposable subscriptions;
        /// <summary>
        /// Watch on the source file of each side; replaced on each connectFileObserver call and
        /// left null when no file is watched.
        /// </summary>
        private IDisposable? fileObserverSubscriptionA;
        private IDisposable? fileObserverSubscriptionB;
        /// <summary>
        /// Cancellation sources of the newest pending load per side and of the newest conversion;
        /// an older source is cancelled when a newer one replaces it, and each operation disposes
        /// its own source when done.
        /// </summary>
        private CancellationTokenSource? createAnalyzerACancelTokenSource;
        private CancellationTokenSource? createAnalyzerBCancelTokenSource;
        private CancellationTokenSource? conversionCancelTokenSource;
        /// <summary>
        /// Replay buffer of one, so a view that subscribes late still learns whether the overlay is
        /// on.
        /// </summary>
        private readonly ReplaySubject<bool> showBusyOverlay = new ReplaySubject<bool>(1);

        /// <summary>
        /// Starts with an empty sequence, so ShapeGroups is never null before the first
        /// calculation.
        /// </summary>
        private readonly BehaviorSubject<IEnumerable<ShapeGroup>> shapeGroups = new BehaviorSubject<IEnumerable<ShapeGroup>>(Enumerable.Empty<ShapeGroup>());

        /// <summary>
        /// Graphics and controllers stay the same for the manager's lifetime; a new analyzer only
        /// swaps the data sources of its graphic.
        /// </summary>
        private readonly ThreeDGraphic threeDGraphicA;
        private readonly ThreeDGraphic threeDGraphicB;
        private readonly ShapeAnimationController animationControllerA;
        private readonly ShapeAnimationController animationControllerB;

        #endregion Private fields
        #region Public properties
        /// <summary>
        /// Observable true when the busy overlay should be shown.
        /// </summary>
        public IObservable<bool> ShowBusyOverlayObservable => showBusyOverlay.AsObservable();

        /// <summary>
        /// Observable of Analyzer A. Notifies when the value changes.
        /// </summary>
        public IObservable<ShapeAnalyzer?> AnalyzerAState => analyzerA.AsObservable();

        /// <summary>
        /// Observable of Analyzer B. Notifies when the value changes.
        /// </summary>
        public IObservable<ShapeAnalyzer?> AnalyzerBState => analyzerB.AsObservable();

        /// <summary>
        /// Observable of the calculated shape groups. Notifies when the groups are calculated.
        /// </summary>
        public IObservable<IEnumerable<ShapeGroup>> ShapeGroupState => shapeGroups.AsObservable();

        /// <summary>
        /// Manages the data handling regarding the mac table.
        /// </summary>
        public MacTableHandler MacTableHandler { get; }

        /// <summary>
        /// Holds compare mode, mac mode, group threshold and view flags; it is given the analyzer
        /// observables and a setter for PageFormat, so it can read and change both without a
        /// reference to this manager.
        /// </summary>
        public ShapeComparisonState ShapeComparisonState { get; }

        /// <summary>
        /// The calculated shape groups.
        /// </summary>
        public IEnumerable<ShapeGroup> ShapeGroups => shapeGroups.Value;

        /// <summary>
        /// The shape Analyzer of the left / A view. Can be null.
        /// </summary>
        public ShapeAnalyzer? AnalyzerA => analyzerA.Value;

        /// <summary>
        /// The shape Analyzer of the right / B view. Can be null.
        /// </summary>
        public ShapeAnalyzer? AnalyzerB => analyzerB.Value;

        /// <summary>
        /// The animation controller for the 3D graphic on the left / A.
        /// </summary>
        public ShapeAnimationController AnimationControllerA => animationControllerA;

        /// <summary>
        /// The animation controller for the 3D graphic on the right / B.
        /// </summary>
        public ShapeAnimationController AnimationControllerB => animationControllerB;

        /// <summary>
        /// The 3D graphic on the left / A.
        /// </summary>
        public ThreeDGraphic ThreeDGraphicA => threeDGraphicA;

        /// <summary>
        /// The 3D graphic on the right / B.
        /// </summary>
        public ThreeDGraphic ThreeDGraphicB => threeDGraphicB;

        /// <summary>
        /// Observable of of the selected shape of analyzer A. Notifies when the value changes.
        /// </summary>
        public IObservable<IShape?> SelectedShapeAState => selectedShapeA.AsObservable();

        /// <summary>
        /// Observable of of the selected shape of analyzer B. Notifies when the value changes.
        /// </summary>
        public IObservable<IShape?> SelectedShapeBState => selectedShapeB.AsObservable();

        /// <summary>
        /// The ThreeDBargraphConfig of the left / A graphic.
        /// </summary>
        public ThreeDBargraphConfig BargraphConfigA { get; }

        /// <summary>
        /// The bargraph config of the right / B graphic.
        /// </summary>
        public ThreeDBargraphConfig BargraphConfigB { get; }

        /// <summary>
        /// The shared bargraph config of both graphics.
        /// </summary>
        public ThreeDBargraphConfig BargraphConfigBoth { get; }

        /// <summary>
        /// The shape of comparison window A. Can be null.
        /// </summary>
        public IShape? SelectedShapeA { get => selectedShapeA.Value; set { if (selectedShapeA.Value is null && value is null || selectedShapeA.Value == value) { return; } selectedShapeA.OnNext(value); } }

        /// <summary>
        /// The shape of comparison window B. Can be null.
        /// </summary>
        public IShape? SelectedShapeB { get => selectedShapeB.Value; set { if (selectedShapeB.Value is null && value is null || selectedShapeB.Value == value) { return; } selectedShapeB.OnNext(value); } }

        /// <summary>
        /// Observable of the PageFormat. Removes subsequent duplicates.
        /// </summary>
        public IObservable<PageFormat> PageFormatObservable => pageFormatSubject.DistinctUntilChanged().AsObservable();

        /// <summary>
        /// The page format.
        /// </summary>
        public PageFormat PageFormat
        {
            // Reads the subject directly, so the value is current even before anything has
            // subscribed.
            get => pageFormatSubject.Value;
            set
            {
                // Uses PageFormat's != comparison; an equal value is not emitted again.
                if (pageFormatSubject.Value != value)
                { pageFormatSubject.OnNext(value); }
            }
        }

        /// <summary>
        /// Exporter shared by ExportVideoBoth and ExportVideoSingle; its Fps also sets the length
        /// value of each stream.
        /// </summary>
        public AnimationVideoExporter AnimationVideoExporter { get; }
        /// <summary>
        /// Holds the cycle count used for video length; ToXml saves it and FromXml restores it with
        /// 1 as fallback.
        /// </summary>
        public ShapeAnimationVideoSettings ShapeAnimationVideoSettings { get; }
        #endregion Public properties
        #region Constructors

        /// <summary>
        /// Starts a fresh comparison: dual mode, AutoMac, group threshold 0.9, group view and
        /// threshold visualization off, no analyzers, new graphics and bar graph configs, and a 4:3
        /// page format.
        /// </summary>
        public ShapeComparisonManager() : this(
                                   CompareMode.Dual,
                                   MacMode.AutoMac,
                                   0.9,
                                   false,
                                   false,
                                   analyzerA: null,
                                   analyzerB: null,
                                   bargraphConfigA: new ThreeDBargraphConfig(),
                                   bargraphConfigB: new ThreeDBargraphConfig(),
                                   bargraphConfigBoth: new ThreeDBargraphConfig(),
                                   videoSettingsCycleCount: 1,
                                   threeDGraphicA: new ThreeDGraphic(),
                                   threeDGraphicB: new ThreeDGraphic(),
                                   pageFormat: PageStandards.RATIO_4_TO_3.CreatePageFormat())
        { }

        /// <summary>
        /// Shared by the public constructor and FromXml; the order of steps matters, because later
        /// objects are built from the subjects and controllers created earlier.
        /// </summary>
        private ShapeComparisonManager(CompareMode compareMode, MacMode macMode, double groupThreshold, bool showGroupView, bool visualizeGroupThreshold, ShapeAnalyzer? analyzerA, ShapeAnalyzer? analyzerB, ThreeDBargraphConfig bargraphConfigA,
            ThreeDBargraphConfig bargraphConfigB,
            ThreeDBargraphConfig bargraphConfigBoth,
            int videoSettingsCycleCount,
            ThreeDGraphic threeDGraphicA,
            ThreeDGraphic threeDGraphicB,
            PageFormat pageFormat)
        {
            this.analyzerA = new BehaviorSubject<ShapeAnalyzer?>(analyzerA);
            this.analyzerB = new BehaviorSubject<ShapeAnalyzer?>(analyzerB);

            this.threeDGraphicA = threeDGraphicA;
            this.threeDGraphicB = threeDGraphicB;

            // Both sides start with no selected shape; onNewAnalyzer and FromXml emit the first
            // shape of a table later.
            this.selectedShapeA = new BehaviorSubject<IShape?>(null);
            this.selectedShapeB = new BehaviorSubject<IShape?>(null);

            this.pageFormatSubject = new BehaviorSubject<PageFormat>(pageFormat);

            // The selected shape subjects must exist before this call, since each controller takes
            // its side's subject as shape source; the graphic also receives the analyzer's model
            // and skeleton here.
            this.animationControllerA = initializeThreeDGraphic(threeDGraphicA, analyzerA, selectedShapeA);
            this.animationControllerB = initializeThreeDGraphic(threeDGraphicB, analyzerB, selectedShapeB);

            // All four couplings start switched on. The factory delegates are called back later,
            // so they read whatever analyzers and controller states are current at that time.
            this.couplingManager = new CouplingManager(
                    isViewCoupled: true,
                    isMotionAxisCoupled: true,
                    isColorBandAxisCoupled: true,
                    isClockCoupled: true,
                    coupleView: coupleView,
                    coupleMotionAxis: coupleMotionAxis,
                    coupleColorBandAxis: coupleColorBandAxis,
                    coupleClock: coupleClock);
            // Created after the coupling manager and the analyzer and page format subjects,
            // because it takes all of them as inputs.
            this.ShapeComparisonState = new ShapeComparisonState(compareMode, macMode, groupThreshold, showGroupView, visualizeGroupThreshold, couplingManager, AnalyzerAState, AnalyzerBState, PageFormatObservable, (p) => PageFormat = p);

            this.BargraphConfigA = bargraphConfigA;
            this.BargraphConfigB = bargraphConfigB;
            this.BargraphConfigBoth = bargraphConfigBoth;

            this.AnimationVideoExporter = new AnimationVideoExporter();
            this.ShapeAnimationVideoSettings = new ShapeAnimationVideoSettings(videoSettingsCycleCount);
            // Watches both analyzers; its MacTableUpdatedObservable triggers a new shape group
            // calculation further below.
            this.MacTableHandler = new MacTableHandler(AnalyzerAState, AnalyzerBState);

            // subscriptions
            var disposables = new System.Reactive.Disposables.CompositeDisposable();

            // Switching to Single clears analyzer B together with its 3D graphic and its
            // selected shape.
            disposables.Add(ShapeComparisonState.CompareModeState.Subscribe((mode) =>
            {
                // reset B, if the mode is switched from dual to single
                if (mode == CompareMode.Single)
                {
                    onNewAnalyzer(null, this.analyzerB, this.threeDGraphicB, this.animationControllerB, this.selectedShapeB);
                }
            }));

            // Whenever either side gains or loses the ability to animate, the couplings are
            // rebuilt; the motion, color band and clock factories return null unless both sides
            // have an analyzer and can animate.
            disposables.Add(Observable.Merge(animationControllerA.CanAnimateState, animationControllerB.CanAnimateState)
                            .Subscribe((_) =>
                            {
                                couplingManager.UpdateCouplings();
                            }));

            // Throttle waits until no new threshold has arrived for 100 ms. While a slider moves
            // from 0.80 to 0.95, only the final 0.95 is calculated.
            disposables.Add(ShapeComparisonState.GroupThresholdState
                            .Throttle(TimeSpan.FromMilliseconds(100))
                            .Subscribe(calculateShapeGroups));

            // A changed mac table recalculates the groups with the threshold that is current at
            // that moment.
            disposables.Add(MacTableHandler.MacTableUpdatedObservable.Subscribe(_ => calculateShapeGroups(ShapeComparisonState.GroupThreshold)));

            // Color bands are kept in step through the Both config. A change on Both is copied to
            // A and B, and a change on A or B is copied to Both, which passes it on to the other
            // side.
            disposables.Add(bargraphConfigBoth.ColorBandState.ColorBandObservable.Subscribe((colorBand) =>
            {
                bargraphConfigA.ColorBandState.ColorBand = colorBand;
                bargraphConfigB.ColorBandState.ColorBand = colorBand;
            }));

            disposables.Add(bargraphConfigA.ColorBandState.ColorBandObservable.Subscribe((colorBand) =>
            {
                bargraphConfigBoth.ColorBandState.ColorBand = colorBand;
            }));

            disposables.Add(bargraphConfigB.ColorBandState.ColorBandObservable.Subscribe((colorBand) =>
            {
                bargraphConfigBoth.ColorBandState.ColorBand = colorBand;
            }));

            // Stored so that prepareForDeletion can release every subscription above in one call.
            subscriptions = disposables;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Set analyzer A by source path. If path is null or not found an empty analyzer will be assigned. (Async)
        /// </summary>
        /// <param name="sourcePath">The source path if any available</param>
        public void SetAnalyzerA(string? sourcePath)
        {
            // Each load turns the busy overlay on and cancels a running shape table conversion.
            // The field is cleared here, while the conversion task keeps its own source and
            // returns false.
            showBusyOverlay.OnNext(true);
            conversionCancelTokenSource?.Cancel();
            conversionCancelTokenSource = null;

            // An earlier load on this side that is still running ends in
            // OperationCanceledException and never calls onNewAnalyzer, so it cannot replace the
            // newer result.
            createAnalyzerACancelTokenSource?.Cancel();
            // The local copy lets the continuation dispose exactly this source even after the
            // field holds a newer one.
            var cancelTokenSource = createAnalyzerACancelTokenSource = new CancellationTokenSource();

            // The continuation runs on the calling synchronization context, so it must be called
            // from a thread that has one, such as the UI thread. It disposes its own source and
            // clears the field only while no later SetAnalyzerA call has installed a newer one.
            updateAnalyzerAsync(sourcePath, cancelTokenSource.Token, (analyzer) => onNewAnalyzer(analyzer, analyzerA, threeDGraphicA, animationControllerA, selectedShapeA))
                            .ContinueWith((_) =>
                                                  {
                                                      cancelTokenSource.Dispose();
                                                      if (createAnalyzerACancelTokenSource == cancelTokenSource)
                                                      { createAnalyzerACancelTokenSource = null; }
                                                  },
                                              TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Set analyzer B by source path. If path is null or not found an empty analyzer will be assigned. (Async)
        /// </summary>
        /// <param name="sourcePath">The source path if any available</param>
        public void SetAnalyzerB(string? sourcePath)
        {
            // Same steps as SetAnalyzerA, applied to side B's subjects, graphic and controller.
            showBusyOverlay.OnNext(true);
            conversionCancelTokenSource?.Cancel();
            conversionCancelTokenSource = null;

            createAnalyzerBCancelTokenSource?.Cancel();
            var cancelTokenSource = createAnalyzerBCancelTokenSource = new CancellationTokenSource();

            // Same ordering as SetAnalyzerA: the continuation runs on the caller's synchronization
            // context and clears the field only if no newer load has replaced it.
            updateAnalyzerAsync(sourcePath, cancelTokenSource.Token, (analyzer) => onNewAnalyzer(analyzer, analyzerB, threeDGraphicB, animationControllerB, selectedShapeB))
                            .ContinueWith((_) =>
                                                  {
                                                      cancelTokenSource.Dispose();
                                                      if (createAnalyzerBCancelTokenSource == cancelTokenSource)
                                                      { createAnalyzerBCancelTokenSource = null; }
                                                  },
                                              TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Converts a shape table file on the thread pool and saves it. Returns true only when the
        /// converter reports success and the run was not cancelled; cancellation and any other
        /// exception give false, and only the latter is logged.
        /// </summary>
        public async Task<bool> ConvertAndSaveShapeTable(string filePath, string measPointLibPath, string saveToPath, NorleZo.Quantities.Unit? selectedUnit)
        {
            // Cancel if a conversion is already in progress.
            conversionCancelTokenSource?.Cancel();
            // Local copy kept for the task and the finally block, because the field can be
            // replaced or cleared while this call awaits.
            var cancelTokenSource = conversionCancelTokenSource = new CancellationTokenSource();

            try
            {
                // The task uses this call's own source, so SetAnalyzerA/B and Dispose, which set
                // the field to null, still cancel a conversion that is queued or running.
                return await Task.Run(() =>
                {
                    var saveSucceeded = ShapeTableConverter.ShapeTableConverter.ConvertAndSave(filePath, measPointLibPath, saveToPath, selectedUnit, cancelTokenSource.Token);
                    // Checks again after the converter returns, so a cancellation during the final
                    // step yields false instead of the converter's result.
                    cancelTokenSource.Token.ThrowIfCancellationRequested();

                    return saveSucceeded;
                }, cancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Covers cancellation before the task started as well as inside it; nothing is
                // logged.
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            finally
            {
                // Runs after the await; a newer conversion's source in the field is left to it.
                cancelTokenSource.Dispose();
                if (conversionCancelTokenSource == cancelTokenSource)
                { conversionCancelTokenSource = null; }
            }
        }

        /// <summary>
        /// Connects to file observer. Observes the current file state and notifies if the file changes.
        /// </summary>
        public void ConnectFileObserverA(string filePath)
        { connectFileObserverA(filePath); }

        /// <summary>
        /// Connects to file observer. Observes the current file state and notifies if the file changes.
        /// </summary>
        public void ConnectFileObserverB(string filePath)
        { connectFileObserverB(filePath); }

        /// <summary>
        /// Starts to export a video in both graphics simultaneously depending on the current settings.
        /// </summary>
        /// <param name="filePath">The file path of the video.</param>
        public void ExportVideoBoth(string filePath)
        {
            // Playback is stopped on both sides before the export controllers take over the
            // animations.
            animationControllerA.AnimationPlayerStates.IsPlaying = false;
            animationControllerB.AnimationPlayerStates.IsPlaying = false;

            var exportControllerA = new ShapeAnimationExportController(animationControllerA);
            var exportControllerB = new ShapeAnimationExportController(animationControllerB);

            // Ties B's phase to A's using the coupling manager's clock phase offset, so the
            // exported streams keep the same relative timing as the coupled view.
            exportControllerB.CouplePhase(exportControllerA, couplingManager.ClockPhaseOffset);

            // A is placed at the left edge and B starts at A's width, so the two streams sit side
            // by side; with A 800 wide, B starts at x = 800.
            var stream1 = getAnimationVideoStream(threeDGraphicA, animationControllerA, AnimationVideoExporter.Fps, new System.Drawing.Point(0, 0), ShapeAnimationVideoSettings.CycleCount, exportControllerA);
            var stream2 = getAnimationVideoStream(threeDGraphicB, animationControllerB, AnimationVideoExporter.Fps, new System.Drawing.Point((int)stream1.Size.Width, 0), ShapeAnimationVideoSettings.CycleCount, exportControllerB);
            AnimationVideoExporter.StartExport(filePath, new[] { stream1, stream2 }, true);
        }

        /// <summary>
        /// Starts to export a video for a single graphic depending on the current settings.
        /// </summary>
        /// <param name="filePath">The file path of the video</param>
        /// <param name="threeDGraphic">The 3D graphic to export a video of.</param>
        /// <param name="animationController">The animation controller of the 3D graphic to export a video of</param>
        public void ExportVideoSingle(string filePath, ThreeDGraphic threeDGraphic, ShapeAnimationController animationController)
        {
            // Same as ExportVideoBoth for one graphic placed at the origin, without phase
            // coupling.
            animationController.AnimationPlayerStates.IsPlaying = false;

            var exportController = new ShapeAnimationExportController(animationController);
            var stream = getAnimationVideoStream(threeDGraphic, animationController, AnimationVideoExporter.Fps, new System.Drawing.Point(0, 0), ShapeAnimationVideoSettings.CycleCount, exportController);
            AnimationVideoExporter.StartExport(filePath, new[] { stream }, true);
        }

        /// <summary>
        /// Writes the version, the modes, the group settings, one element per loaded analyzer, the
        /// couplings, the three bar graph configs, the cycle count and the page format. Each
        /// analyzer element holds its source path and its graphic.
        /// </summary>
        public XElement ToXml(IStorageContext context, string? sourcePathAnalyzerA = null, string? sourcePathAnalyzerB = null)
        {
            var root = new XElement(ShapeComparisonManager.SerializationId);
            root.AddVersionToElement(ShapeComparisonManager.CurrentVersion);

            root.AddEnumToElement(CompareModeId, this.ShapeComparisonState.CompareMode);
            root.AddEnumToElement(MacModeId, this.ShapeComparisonState.MacMode);

            root.AddDoubleToElement(GroupThresholdID, this.ShapeComparisonState.GroupThreshold);
            root.AddBoolToElement(ShowGroupViewID, this.ShapeComparisonState.ShowGroupView);
            root.AddBoolToElement(VisualizeGroupThresholdID, this.ShapeComparisonState.VisualizeGroupThreshold);

            // A side without an analyzer writes no element, so FromXml leaves that side empty.
            if (this.AnalyzerA is not null)
            {
                var analyzerInput = new XElement(AnalyzerAId);
                // A path passed by the caller wins; otherwise the analyzer's own path is made
                // relative through the storage context.
                analyzerInput.AddStringToElement(SourcePathId, sourcePathAnalyzerA ?? context.GetRelativeFilePath(AnalyzerA.SourcePath), false);
                analyzerInput.Add(this.threeDGraphicA.ToXml(context));

                root.Add(analyzerInput);
            }

            if (this.AnalyzerB is not null)
            {
                var analyzerInput = new XElement(AnalyzerBId);
                analyzerInput.AddStringToElement(SourcePathId, sourcePathAnalyzerB ?? context.GetRelativeFilePath(AnalyzerB.SourcePath), false);
                analyzerInput.Add(this.threeDGraphicB.ToXml(context));

                root.Add(analyzerInput);
            }
            // FromXml reads this back by CouplingManager.SerializationId after the manager has
            // been built.
            root.Add(couplingManager.ToXml());

            root.Add(new XElement(BargraphConfigAId, this.BargraphConfigA.ToXml(context)));
            root.Add(new XElement(BargraphConfigBId, this.BargraphConfigB.ToXml(context)));
            root.Add(new XElement(BargraphConfigBothId, this.BargraphConfigBoth.ToXml(context)));

            root.AddIntToElement(VideoExportCycleCountId, ShapeAnimationVideoSettings.CycleCount);

            root.Add(Serializer.Serialize(PageFormat, context));

            return root;
        }

        /// <summary>
        /// Rebuilds a manager from an element written by ToXml. Analyzers are loaded synchronously
        /// on the calling thread without cancellation. Exceptions from a failed load and from the
        /// root name and version checks leave this method.
        /// </summary>
        public static ShapeComparisonManager FromXml(XElement xRootElement, IStorageContext context)
        {
            if (xRootElement.Name != SerializationId)
            { throw new XmlException($"Invalid root element. Expected:{SerializationId}, Got:{xRootElement.Name}"); }

            int version = xRootElement.GetVersionFromElement();
            // Only a version equal to CurrentVersion is accepted.
            if (CurrentVersion != version)
            { throw new XmlException($"Version {version} not supported. Expected version {CurrentVersion} or previous."); }

            // Settings missing from the XML fall back to Single and Mac here, which differ
            // from the Dual and AutoMac defaults of the public constructor.
            CompareMode compareMode = xRootElement.TryGetEnumFromElement<CompareMode>(CompareModeId) ?? CompareMode.Single;
            MacMode macMode = xRootElement.TryGetEnumFromElement<MacMode>(MacModeId) ?? MacMode.Mac;
            bool showGroupView = xRootElement.TryGetBoolFromElement(ShowGroupViewID) ?? false;
            double groupThreshold = xRootElement.TryGetDoubleFromElement(GroupThresholdID) ?? 0.9;
            bool visualizeGroupThreshold = xRootElement.TryGetBoolFromElement(VisualizeGroupThresholdID) ?? false;

            var xAnalyzerAInput = xRootElement.Element(AnalyzerAId);
            ShapeAnalyzer? analyzerA = null;
            ShapeAnalyzer? analyzerB = null;
            ThreeDGraphic? threeDGraphicA = null;
            ThreeDGraphic? threeDGraphicB = null;

            if (xAnalyzerAInput is not null)
            {
                // The stored path is turned back into an absolute path through the storage context
                // before loading.
                var sourcePath = context.GetAbsoluteFilePath(xAnalyzerAInput.GetStringFromElement(SourcePathId));
                threeDGraphicA = new ThreeDGraphic();
                // The graphic's settings are read before the analyzer exists; the constructor
                // later sets the graphic's data sources from the analyzer.
                threeDGraphicA.FromXml(xAnalyzerAInput.Element("ThreeDGraphic"), context);
                // createAnalyzer throws when a non-blank path yields no analyzer, which ends the
                // whole restore.
                analyzerA = createAnalyzer(sourcePath, default);
            }

            var xAnalyzerBInput = xRootElement.Element(AnalyzerBId);
            if (xAnalyzerBInput is not null)
            {
                var sourcePath = context.GetAbsoluteFilePath(xAnalyzerBInput.GetStringFromElement(SourcePathId));
                threeDGraphicB = new ThreeDGraphic();
                threeDGraphicB.FromXml(xAnalyzerBInput.Element("ThreeDGraphic"), context);
                analyzerB = createAnalyzer(sourcePath, default);
            }

            // A missing element, or a null result from ThreeDBargraphConfig.FromXml, gives a new
            // default config.
            var barGraphConfigA = ThreeDBargraphConfig.FromXml(xRootElement.Element(BargraphConfigAId)?.Element("ThreeDBargraphConfig"), context) ?? new();
            var barGraphConfigB = ThreeDBargraphConfig.FromXml(xRootElement.Element(BargraphConfigBId)?.Element("ThreeDBargraphConfig"), context) ?? new();
            var barGraphConfigBoth = ThreeDBargraphConfig.FromXml(xRootElement.Element(BargraphConfigBothId)?.Element("ThreeDBargraphConfig"), context) ?? new();

            // The cycle count falls back to 1, the same value the public constructor uses.
            var videoExportCycleCount = xRootElement.TryGetIntFromElement(VideoExportCycleCountId) ?? 1;

            // Files without a PageFormat element get the same 4:3 default as a fresh manager.
            var pageFormat = xRootElement.Elements("PageFormat").Any()
                ? Serializer.Deserialize<PageFormat>(xRootElement.Element("PageFormat"), context)
                : PageStandards.RATIO_4_TO_3.CreatePageFormat();

            // Missing graphics are replaced by new ones, so both sides always have a graphic even
            // without an analyzer.
            var toRet = new ShapeComparisonManager(compareMode,
                                                   macMode,
                                                   groupThreshold,
                                                   showGroupView,
                                                   visualizeGroupThreshold,
                                                   analyzerA,
                                                   analyzerB,
                                                   barGraphConfigA,
                                                   barGraphConfigB,
                                                   barGraphConfigBoth,
                                                   videoExportCycleCount,
                                                   threeDGraphicA: threeDGraphicA ?? new ThreeDGraphic(),
                                                   threeDGraphicB: threeDGraphicB ?? new ThreeDGraphic(),
                                                   pageFormat: pageFormat);

            // Couplings are restored after construction, because the constructor always starts
            // with all four couplings on.
            toRet.couplingManager.FromXml(xRootElement.Element(CouplingManager.SerializationId));
            // Each side starts on the first shape of its table, or on null when there is no
            // analyzer or the table is empty.
            toRet.selectedShapeA.OnNext(analyzerA?.ShapeTable.Shapes.FirstOrDefault());
            toRet.selectedShapeB.OnNext(analyzerB?.ShapeTable.Shapes.FirstOrDefault());
            return toRet;
        }

        #endregion Public methods


        private void calculateShapeGroups(double groupThreshold)
        {
            // The mac table handler computes the groups for the given threshold, and the result
            // replaces the whole list for ShapeGroupState subscribers.
            this.shapeGroups.OnNext(this.MacTableHandler.GetShapeGroups(groupThreshold));
        }


        private Coupling? coupleView()
        {
            // The view coupling has no conditions and is built even when a side has no analyzer.
            return ThreeDGraphicsCoupler.CreateViewCoupling(new List<SlimDx.Controls.IRoomManagerProvider>() { ThreeDGraphicA, ThreeDGraphicB });
        }

        private Coupling? coupleMotionAxis()
        {
            // Without both analyzers, and both controllers able to animate, null is returned
            // instead of a coupling.
            if (AnalyzerA is not null && AnalyzerB is not null && animationControllerA.CanAnimate && animationControllerB.CanAnimate)
            {
                var animationControllers = new List<ShapeAnimationController>() { animationControllerA, animationControllerB };
                // OfType keeps only the controllers that expose a motion zoom manager; the
                // coupling normalizes them on their CurrentMax values.
                var motionZoomManagers = animationControllers.OfType<IMotionZoomManagerProvider>();
                return AnimationCoupler.CreateNormalizedZoomCoupling(motionZoomManagers.Select((p) => p.MotionZoomManager), "CurrentMax", "CurrentMax");
            }
            else
            {
                return null;
            }
        }

        private Coupling? coupleColorBandAxis()
        {
            if (AnalyzerA is not null && AnalyzerB is not null && animationControllerA.CanAnimate && animationControllerB.CanAnimate)
            {
                var animationControllers = new List<ShapeAnimationController>() { animationControllerA, animationControllerB };
                var colorBandZoomManagers = animationControllers.OfType<IColorBandZoomManagerProvider>();
                // Same as coupleMotionAxis, using the color band zoom managers.
                return AnimationCoupler.CreateNormalizedZoomCoupling(colorBandZoomManagers.Select((p) => p.ColorBandZoomManager), "CurrentMax", "CurrentMax");
            }
            else
            {
                return null;
            }
        }

        private Coupling? coupleClock()
        {
            if (AnalyzerA is not null && AnalyzerB is not null && animationControllerA.CanAnimate && animationControllerB.CanAnimate)
            {
                // Passes the coupling manager's phase offset state rather than a fixed offset
                // value.
                return AnimationCoupler.CreateClockCoupling(animationControllerA, animationControllerB, couplingManager.ClockPhaseOffsetState);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces any earlier watch on side A; a null, empty or nonexistent path leaves A
        /// unwatched.
        /// </summary>
        private void connectFileObserverA(string? sourcePath)
        {
            fileObserverSubscriptionA?.Dispose();
            fileObserverSubscriptionA = null;

            if ((!string.IsNullOrEmpty(sourcePath)) && File.Exists(sourcePath))
            {
                try
                {
                    IFileObserver fileObserver = FileSystemManager.RegisterFileObserver(new FileInfo(sourcePath));
                    // Throttle waits until 200 ms pass without a further change, so a burst of
                    // events from one save reloads once. ObserveOnDispatcher delivers on the
                    // dispatcher, which gives SetAnalyzerA the synchronization context its
                    // continuation needs.
                    fileObserverSubscriptionA = fileObserver.FileChanged
                                                            .Throttle(TimeSpan.FromMilliseconds(200))
                                                            .ObserveOnDispatcher()
                                                            .Subscribe(fileInfo => this.SetAnalyzerA(fileInfo.FullName), onErrorFileObserverA, () => { });
                }
                catch (Exception ex)
                {
                    // A failed registration is only logged, and the side stays unwatched.
                    logger.Error("FileObserver A: Can not monitor file " + sourcePath, ex);
                }
            }
        }

        private void connectFileObserverB(string? sourcePath)
        {
            // Same steps as connectFileObserverA, for side B.
            fileObserverSubscriptionB?.Dispose();
            fileObserverSubscriptionB = null;

            if ((!string.IsNullOrEmpty(sourcePath)) && File.Exists(sourcePath))
            {
                try
                {
                    IFileObserver fileObserver = FileSystemManager.RegisterFileObserver(new FileInfo(sourcePath));
                    fileObserverSubscriptionB = fileObserver.FileChanged
                                                            .Throttle(TimeSpan.FromMilliseconds(200))
                                                            .ObserveOnDispatcher()
                                                            .Subscribe(fileInfo => this.SetAnalyzerB(fileInfo.FullName), onErrorFileObserverB, () => { });
                }
                catch (Exception ex)
                {
                    logger.Error("FileObserver B: Can not monitor file " + sourcePath, ex);
                }
            }
        }

        private void onErrorFileObserverA(Exception e)
        {
            // Errors from the change stream are logged together with A's current source path.
            logger.Error("FileObserver A of path " + AnalyzerA?.SourcePath + " threw an error.", e);
        }

        private void onErrorFileObserverB(Exception? e = null)
        {
            logger.Error("FileObserver B of path " + AnalyzerB?.SourcePath + " threw an error.", e);
        }


        #region Updating analyzers

        /// <summary>
        /// Builds an analyzer synchronously. For a null or blank path it returns whatever
        /// ShapeAnalyzer.Create gives, possibly null. For any other path a null result becomes an
        /// exception, so callers treat it as a failed load.
        /// </summary>
        private static ShapeAnalyzer? createAnalyzer(string? sourcePath, CancellationToken cancellationToken)
        {
            var analyzer = ShapeAnalyzer.Create(sourcePath, cancellationToken);
            // Cancellation is checked before the null test, so a cancelled load ends as
            // OperationCanceledException rather than as a failed load.
            cancellationToken.ThrowIfCancellationRequested();
            if (analyzer is null && !(string.IsNullOrWhiteSpace(sourcePath)))
            { throw new Exception(); }
            return analyzer;
        }

        /// <summary>
        /// Runs createAnalyzer on the thread pool. After the await it hands the result to
        /// onNewAnalyzer on the context the caller awaited from.
        /// </summary>
        private static async Task updateAnalyzerAsync(string? filePath, CancellationToken cancelToken, Action<ShapeAnalyzer?> onNewAnalyzer)
        {
            ShapeAnalyzer? analyzer = null;
            try
            {
                await Task.Run(() =>
                {
                    analyzer = createAnalyzer(filePath, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                }, cancelToken);
            }
            catch (OperationCanceledException)
            {
                // A cancelled load ends here without calling onNewAnalyzer, so the side keeps its
                // current analyzer.
                return;
            }
            catch (Exception ex)
            {
                // After a failed load, analyzer is still null, so the call below clears the side;
                // the user log also receives a message naming the path.
                logger.Error(ex);
                userLogger.Error(string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_CreateAnalyzerFailed, filePath));
            }

            onNewAnalyzer.Invoke(analyzer);
        }

        private void onNewAnalyzer(ShapeAnalyzer? analyzer, IObserver<ShapeAnalyzer?> newAnalyzer, ThreeDGraphic threeDGraphic, ShapeAnimationController animationController, IObserver<IShape?> selectedShape)
        {
            // reset the view, if the connection between this graph and the connected graph is off.
            bool resetView, resetMotionZoom, resetColorZoom;

            // In single mode nothing is reset; in dual mode with view coupling off, for example,
            // the room view is reset for the new data.
            resetView = ShapeComparisonState.CompareMode == CompareMode.Dual && !couplingManager.IsViewCoupled;
            resetMotionZoom = ShapeComparisonState.CompareMode == CompareMode.Dual && !couplingManager.IsMotionAxisCoupled;
            resetColorZoom = ShapeComparisonState.CompareMode == CompareMode.Dual && !couplingManager.IsColorBandAxisCoupled;

            // Data sources are set before the analyzer is emitted, so subscribers to
            // AnalyzerAState/AnalyzerBState see a graphic that already shows it.
            updateThreeDGraphic(threeDGraphic, analyzer, animationController, resetView, resetMotionZoom, resetColorZoom);

            // emit new value
            newAnalyzer.OnNext(analyzer);
            // Jumps to the first shape of the new table, or null; the animation controller follows
            // through its shape source.
            selectedShape.OnNext(analyzer?.ShapeTable.Shapes.FirstOrDefault());
        }

        /// <summary>
        /// Exports a video of a single 3D graphic.
        /// </summary>
        /// <param name="threeDGraphic">The graphic to export a video of.</param>
        /// <param name="animationController">The animation controller of the graphic.</param>
        /// <param name="fps">The frame per seconds.</param>
        /// <param name="position">The position of the graphic on the entire video image.</param>
        /// <param name="cycleCount">The cycle count.</param>
        private static AnimationVideoExportStream getAnimationVideoStream(ThreeDGraphic threeDGraphic, ShapeAnimationController animationController, int fps, System.Drawing.Point position, int cycleCount, ShapeAnimationExportController exportController)
        {
            var roomManager = threeDGraphic.RoomManager;
            var dataSources = threeDGraphic.DataSources;

            var videoSettings = VideoExportSettings.AnimatedModel3DExport;
            System.Windows.Size size;

            // Uses the fixed size from the export settings unless they request auto size, in which
            // case the graphic's current view size is used.
            if (videoSettings.SizeMode != ImageExportSizeMode.AutoSize)
            {
                size = videoSettings.FixedSize;
            }
            else
            {
                // assumption here is all the content will have the same size in the current view
                // e.g. 2D animated models do not need to maintain aspect ratio
                size = new System.Windows.Size(roomManager.View.Width, roomManager.View.Height);
            }

            // Example: 30 fps, 2 cycles and speed 1.0 give 30*2*3.0*1.0 = 180; any fraction is
            // dropped by the int cast.
            int totalTime = (int)(fps * cycleCount * 3.0 * animationController.AnimationSpeedState.Speed);
            return new(size, position, totalTime, dataSources, roomManager, exportController);
        }

        #endregion Updating analyzers

        #region Updating 3D graphics

        private static ShapeAnimationController initializeThreeDGraphic(ThreeDGraphic threeDGraphic, ShapeAnalyzer? analyzer, IObservable<IShape?> shapeSource)
        {
            // Enables shape animation on the graphic and returns its controller, which then
            // follows the given shape source.
            var animationController = threeDGraphic.Interactions.EnableShapeAnimationInteraction();
            animationController.ShowOverallZoom = false;
            animationController.SetShapeSource(shapeSource);

            // Each graphic starts with rotation as its interaction.
            threeDGraphic.Interactions.Interaction = Interaction.Rotation;

            // Slot 0 holds the model and slot 1 the skeleton, the same slots updateThreeDGraphic
            // writes; a null analyzer clears both.
            threeDGraphic.DataSources.Set(0, analyzer?.ThreeDModel);
            threeDGraphic.DataSources.Set(1, analyzer?.ThreeDSkeleton);

            return animationController;
        }

        /// <summary>
        /// Updates the values of the 3D graphic. Animator must be udpdated before.
        /// </summary>
        private static void updateThreeDGraphic(ThreeDGraphic threeDGraphic, ShapeAnalyzer? analyzer, ShapeAnimationController animationController, bool resetView, bool resetMotionZoom, bool resetColorZoom)
        {
            // Overwrites the same two slots that initializeThreeDGraphic filled.
            threeDGraphic.DataSources.Set(0, analyzer?.ThreeDModel);
            threeDGraphic.DataSources.Set(1, analyzer?.ThreeDSkeleton);

            if (resetView)
            { threeDGraphic.RoomManager.Reset(true, true, true); }

            // Zooms to the new data's current range only on request, which onNewAnalyzer makes
            // when that axis is uncoupled in dual mode.
            if (resetMotionZoom)
            { animationController.ZoomMotionToCurrent(); }

            if (resetColorZoom)
            { animationController.ZoomColorToCurrent(); }
        }

        #endregion Updating 3D graphics

        /// <summary>
        /// IDisposable
        /// </summary>
        public void Dispose()
        {
            // Pending work is cancelled first, so loads still running end without calling
            // onNewAnalyzer. With the fields cleared, each load continuation finds a different
            // value and leaves the field alone, but still disposes its own source.
            this.conversionCancelTokenSource?.Cancel();
            this.conversionCancelTokenSource = null;

            this.createAnalyzerACancelTokenSource?.Cancel();
            this.createAnalyzerACancelTokenSource = null;

            this.createAnalyzerBCancelTokenSource?.Cancel();
            this.createAnalyzerBCancelTokenSource = null;

            prepareForDeletion();
        }

        #region Helpers
        private void prepareForDeletion()
        {
            // Completing the selected shape subjects ends the controllers' shape sources before
            // the controllers themselves are disposed below.
            selectedShapeA?.OnCompleted();
            selectedShapeB?.OnCompleted();

            // The constructor's subscriptions are released before the state and mac table handler
            // they listen to are disposed.
            this.subscriptions?.Dispose();
            this.ShapeComparisonState.Dispose();
            this.MacTableHandler.Dispose();

            this.fileObserverSubscriptionA?.Dispose();
            this.fileObserverSubscriptionB?.Dispose();

            // Subscribers of AnalyzerAState and AnalyzerBState receive OnCompleted here.
            analyzerA.OnCompleted();
            analyzerB.OnCompleted();

            // Controllers are disposed before the graphics whose interactions created them.
            this.animationControllerA.Dispose();
            this.animationControllerB.Dispose();
            this.threeDGraphicA.Dispose();
            this.threeDGraphicB.Dispose();
        }
        #endregion Helpers
    }
}
