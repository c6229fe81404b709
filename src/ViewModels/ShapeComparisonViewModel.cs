/*
 * Backs a side-by-side comparison of two shape tables, A and B, by turning the state of a
 * ShapeComparisonManager into bindable properties, commands and presentation contents. Setting a
 * source path records an undo step and asks the manager to load an analyzer; a file that is not a
 * native shape table first goes through a modal conversion dialog and an asynchronous conversion.
 * Subscriptions made in the constructor react to each analyzer change by creating any missing
 * contents on the single presentation page and refilling that side's shape table. Each root layout
 * from RootLayoutCreator is applied to the page and the content view models are reconnected, and
 * their subscriptions live in a separate disposable that is replaced on every reconnect. The
 * constructor's order matters: the presentation, the commands and the layout creator must all
 * exist before createSubscriptions runs, because its handlers raise command state, touch the page
 * and subscribe to the creator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NorleZo.ApplicationFramework.DataExchange;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter;
using NorleZo.Fundamentals.Graphics;
using NorleZo.Fundamentals.Representation;
using NorleZo.Globalization;
using NorleZo.Presentation;
using NorleZo.Presentation.Contents.ShapeGroupingContent;
using NorleZo.Presentation.Contents.ShapeGroupingContent.Misc;
using NorleZo.Presentation.Contents.ShapeTableContent;
using NorleZo.Presentation.Contents.ThreeDBargraphContent;
using NorleZo.Presentation.Contents.ThreeDModelContent;
using NorleZo.Presentation.DataBinding;
using NorleZo.Presentation.UI;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.SlimDx.Controls;
using NorleZo.StaticResources;
using NorleZo.StructuralAnalysis.Common;
using NorleZo.ThreeDModel;
using NorleZo.UI;
using NorleZo.UI.Framework.Dialog;
using NorleZo.UI.Framework.Infrastructure;
using OdsContentsPreparation = NorleZo.StructuralAnalysis.ODS.ContentsPreparation;

namespace NorleZo.ArtemiSuite.ShapeComparison.ViewModels
{
    /// <summary>
    /// Owns the manager passed in, which is disposed together with this view model. It mediates
    /// every selection, MAC reference and bar graph interaction between the A table, the B table,
    /// the grouping view and the three bar graphs.
    /// </summary>
    public sealed class ShapeComparisonViewModel : ViewModelBase
    {
        /// <summary>
        /// Subscriptions that live as long as the view model, made in the constructor and in
        /// createSubscriptions. They are kept apart from contentViewModelSubscriptions, which are
        /// rebuilt on every layout change.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new();
        private readonly FrameworkElement parentElement;
        private readonly ShapeComparisonManager shapeComparisonManager;
        private readonly IUndoService undoService;
        private readonly OnlineHelpTopic helpTopicId;
        private readonly Func<string?> getProjectName;
        /// <summary>
        /// A buffer of one means a late subscriber to ShowBusyOverlayObservable at once gets the
        /// most recent busy flag. That flag comes from the animation readiness streams, the video
        /// export state or a running conversion.
        /// </summary>
        private readonly ReplaySubject<bool> showBusyOverlay = new(1);

        /// <summary>
        /// Shared selection object. It holds a ShapeComparisonSelection while at least one table
        /// has data and is set to null when both tables are empty.
        /// </summary>
        private readonly ObservableSelection observableSelection;
        /// <summary>
        /// Recent-file paths whose endings match one of the four accepted file types. New entries
        /// are inserted at index 0, so the most recently added path comes first.
        /// </summary>
        private readonly ObservableCollection<string> sourcePathSuggestions;

        private readonly RootLayoutCreator rootLayoutCreator;
        /// <summary>
        /// The boolean picks the side: true builds the receiver for table A, false the receiver for
        /// table B.
        /// </summary>
        private readonly ShapeTablePathReceiver shapeTablePathReceiverA;
        private readonly ShapeTablePathReceiver shapeTablePathReceiverB;

        /// <summary>
        /// Both are assigned in initializePresentationAndViewModel, which the constructor calls
        /// before anything reads them.
        /// </summary>
        private DefaultPresentation presentation = null!;
        private PresentationPage page = null!;

        /// <summary>
        /// Set in connectContentViewModels from the boxes of the current layout. Each stays null
        /// while the layout has no box for that table, and updateMacRelations skips a null one.
        /// </summary>
        private ShapeTableContentViewModel? shapeTableContentVmA;
        private ShapeTableContentViewModel? shapeTableContentVmB;

        /// <summary>
        /// The shape chosen as MAC reference. It is kept across layout changes, so
        /// connectContentViewModels can reapply it to freshly created table view models.
        /// </summary>
        private IShape? currentMasterShape;
        /// <summary>
        /// The per-side bar graphs remember their selected bar as the two shapes behind it rather
        /// than as indices. After the table is sorted again, the bar can then be found at the
        /// shapes' new positions.
        /// </summary>
        private IShape? currentSelectedBarXShapeA;
        private IShape? currentSelectedBarYShapeA;
        private IShape? currentSelectedBarXShapeB;
        private IShape? currentSelectedBarYShapeB;

        /// <summary>
        /// Layout id of the content box selected last. Only ContentMaximized reads it, to decide
        /// which side is shown alone.
        /// </summary>
        private string selectedContentLayoutId = string.Empty;
        /// <summary>
        /// Holds only the subscriptions to the view models of the current layout. It is disposed
        /// and recreated on each reconnect and disposed again in OnDispose.
        /// </summary>
        private CompositeDisposable? contentViewModelSubscriptions;

        public ShapeComparisonViewModel(ShapeComparisonManager shapeComparisonManager,
                                        FrameworkElement parentElement,
                                        IRecentFileEntries? recentFileEntries,
                                        IUndoService undoService,
                                        OnlineHelpTopic helpTopicId,
                                        Func<string?> getProjectName,
                                        ObservableSelection observableSelection)
        {
            this.parentElement = parentElement;
            this.shapeComparisonManager = shapeComparisonManager;
            this.undoService = undoService;
            this.helpTopicId = helpTopicId;
            this.getProjectName = getProjectName;
            this.observableSelection = observableSelection;
            shapeTablePathReceiverA = new ShapeTablePathReceiver(this, true);
            shapeTablePathReceiverB = new ShapeTablePathReceiver(this, false);

            sourcePathSuggestions = new ObservableCollection<string>();
            // EndsWith without a comparison argument is case-sensitive, so a recent path is only
            // suggested when its ending matches the extension constant exactly.
            if (recentFileEntries is not null)
            {
                recentFileEntries.Entries.Where(e => e.FullPath.EndsWith(FileTypes.OperatingDeflectionShape.Extension)
                                                     || e.FullPath.EndsWith(FileTypes.ShapeTable.Extension)
                                                     || e.FullPath.EndsWith(FileTypes.MeScopeProject.Extension)
                                                     || e.FullPath.EndsWith(FileTypes.Pch.Extension))
                                  .Select(e => e.FullPath)
                                  .ForEach(path => sourcePathSuggestions.Add(path));
            }
            // Keeps the suggestions in step with later changes to the recent-file list; the
            // subscription is disposed with the other long-lived ones.
            if (recentFileEntries is not null)
            {
                subscriptions.Add(recentFileEntries.EntriesChanged.Subscribe(onRecentFileEntriesChanged));
            }

            // The presentation and the commands must exist before the layout creator and the
            // subscriptions. The subscription handlers call RaiseCanExecuteChanged and read
            // PresenterViewModel and the page.
            initializePresentationAndViewModel();
            initializeCommands();

            rootLayoutCreator = new RootLayoutCreator(shapeComparisonManager);

            createSubscriptions();
        }

        protected override void OnDispose()
        {
            // Content view model subscriptions are released first, so no handler runs against a
            // view model while the layout creator, the manager and the presenter are torn down
            // after it.
            contentViewModelSubscriptions?.Dispose();

            rootLayoutCreator?.Dispose();

            // The manager came in through the constructor but is disposed here, so the view model
            // takes over its lifetime.
            shapeComparisonManager.Dispose();

            subscriptions.Dispose();

            PresenterViewModel.Dispose();
            presentation.Dispose();
            base.OnDispose();
        }

        #region Framework

        public RelayCommand ZoomCommand { get; private set; } = null!;
        public RelayCommand GroupCommand { get; private set; } = null!;
        public RelayCommand VideoExportBoth { get; private set; } = null!;
        public RelayCommand VideoExportAnalyzerA { get; private set; } = null!;
        public RelayCommand VideoExportAnalyzerB { get; private set; } = null!;
        public RelayCommand RefreshACommand { get; private set; } = null!;
        public RelayCommand RefreshBCommand { get; private set; } = null!;

        /// <summary>
        /// Emissions from both sources pass through unchanged, so the overlay state is whatever
        /// value arrived last from either of them.
        /// </summary>
        public IObservable<bool> ShowBusyOverlayObservable => showBusyOverlay.Merge(shapeComparisonManager.ShowBusyOverlayObservable);

        /// <summary>
        /// These side flags are recalculated only when ContentMaximized actually changes value.
        /// </summary>
        public bool MaximizedContentIsOnlyASide { get; private set; }
        public bool MaximizedContentIsOnlyBSide { get; private set; }

        /// <summary>
        /// The setter returns early when the zoom state is already the requested one. Otherwise it
        /// sets the side flags from the selected box: MacValues_B, for example, gives B-only true
        /// and A-only false. A selected grouping box, the shared bar graph or no box at all clears
        /// both flags. The zoom is applied first, and the three properties are announced after it.
        /// </summary>
        public bool ContentMaximized
        {
            get => PresenterViewModel.IsZoomed;
            set
            {
                if (PresenterViewModel.IsZoomed == value)
                {
                    return;
                }

                if (selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_A
                    || selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_Model_A
                    || selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_MacValues_A)
                {
                    MaximizedContentIsOnlyASide = true;
                    MaximizedContentIsOnlyBSide = false;
                }
                else if (selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_B
                    || selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_Model_B
                    || selectedContentLayoutId == ShapeComparison_Module_Strings.dnt_ContentID_MacValues_B)
                {
                    MaximizedContentIsOnlyASide = false;
                    MaximizedContentIsOnlyBSide = true;
                }
                else
                {
                    MaximizedContentIsOnlyASide = false;
                    MaximizedContentIsOnlyBSide = false;
                }

                PresenterViewModel.IsZoomed = value;
                OnPropertyChanged(nameof(ContentMaximized));
                OnPropertyChanged(nameof(MaximizedContentIsOnlyBSide));
                OnPropertyChanged(nameof(MaximizedContentIsOnlyASide));
            }
        }

        /// <summary>
        /// Re-announced by the merged CanExportVideoState subscription in createSubscriptions
        /// whenever either controller's export ability changes.
        /// </summary>
        public bool AnyVideoExportEnabled => shapeComparisonManager.AnimationControllerA.CanExportVideo
                                             || shapeComparisonManager.AnimationControllerB.CanExportVideo;

        public AnimationVideoExporter AnimationVideoExporter => shapeComparisonManager.AnimationVideoExporter;

        #endregion Framework

#region DataBinding

        /// <summary>
        /// When the current mode is Dual and B has a path, one transactional undo entry holds both
        /// B's path change to empty and the mode change, so a single undo step covers both. In
        /// every other case only the mode change is recorded.
        /// </summary>
        public CompareMode CompareMode
        {
            get => shapeComparisonManager.ShapeComparisonState.CompareMode;
            set
            {
                if (CompareMode == CompareMode.Dual
                    && !string.IsNullOrWhiteSpace(ShapeTableBSourcePath))
                {
                    undoService.AddAction(new TransactionalAction(ShapeComparison_Module_Strings.Descr_Undo_CompareModeChanged,
                                                                  new IUndoableAction[]
                                                                  {
                                                                      new ShapeTableBSourcePathUndoableAction(shapeComparisonManager,
                                                                                                              ShapeTableBSourcePath,
                                                                                                              string.Empty),
                                                                      new PropertyChangedAction(nameof(ShapeComparisonState.CompareMode),
                                                                                                shapeComparisonManager.ShapeComparisonState,
                                                                                                CompareMode, value,
                                                                                                ShapeComparison_Module_Strings.Descr_Undo_CompareMode),
                                                                  }));
                }
                else
                {
                    undoService.AddAction(new PropertyChangedAction(nameof(ShapeComparisonState.CompareMode),
                                                                    shapeComparisonManager.ShapeComparisonState,
                                                                    CompareMode, value,
                                                                    ShapeComparison_Module_Strings.Descr_Undo_CompareMode));
                }

                // The state is changed after the undo entry has been added. The view learns of the
                // new mode from the CompareModeState subscription, not from a notification raised
                // here.
                shapeComparisonManager.ShapeComparisonState.CompareMode = value;
            }
        }

        public bool GroupViewIsActive
        {
            get => shapeComparisonManager.ShapeComparisonState.ShowGroupView;
            set
            {
                // The undo description follows the new value, so turning the view on and turning
                // it off are named differently in the undo history.
                var descriptionStr = value
                                         ? ShapeComparison_Module_Strings.Descr_Undo_GroupViewActivated
                                         : ShapeComparison_Module_Strings.Descr_Undo_GroupViewDeactivated;
                undoService.AddAction(new PropertyChangedAction(nameof(ShapeComparisonState.ShowGroupView), shapeComparisonManager.ShapeComparisonState,
                                                                GroupViewIsActive, value, descriptionStr));
                // Assigned straight to the state; the ShowGroupViewState subscription then raises
                // the change notification for this property.
                shapeComparisonManager.ShapeComparisonState.ShowGroupView = value;
            }
        }

        /// <summary>
        /// The getter returns an empty string while no analyzer is loaded. The setter works in
        /// three ways: an empty value clears a loaded table, a value equal to the current path does
        /// nothing, and any other path is either loaded at once or converted first.
        /// </summary>
        public string ShapeTableASourcePath
        {
            get => shapeComparisonManager.AnalyzerA?.SourcePath ?? string.Empty;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // Clearing an empty slot records no undo entry and does not call the manager.
                    if (!string.IsNullOrEmpty(ShapeTableASourcePath))
                    {
                        undoService.AddAction(new ShapeTableASourcePathUndoableAction(shapeComparisonManager, ShapeTableASourcePath, value));
                        shapeComparisonManager.SetAnalyzerA(string.Empty);
                    }

                    return;
                }

                // Setting the same path again is ignored; reloading the same file goes through
                // RefreshACommand instead.
                if (shapeComparisonManager.AnalyzerA?.SourcePath == value)
                {
                    return;
                }

                // The value is lower-cased before its extension is taken, so "C:\\data\\RUN.PCH"
                // yields ".pch". It then counts as native only when that lower-case extension
                // equals one of the two constants.
                var extension = Path.GetExtension(value.ToLowerInvariant());
                var isNativeShapeTable = extension == FileTypes.OperatingDeflectionShape.Extension || extension == FileTypes.ShapeTable.Extension;
                if (isNativeShapeTable)
                {
                    // The undo entry records the path shown before the load, because the getter
                    // still reads the old analyzer at this point.
                    undoService.AddAction(new ShapeTableASourcePathUndoableAction(shapeComparisonManager, ShapeTableASourcePath, value));
                    shapeComparisonManager.SetAnalyzerA(value);
                    return;
                }

                // Conversion shows a dialog and runs asynchronously, and the continuation runs on
                // the captured UI context. The old path for the undo entry is therefore read when
                // the conversion finishes, not when the setter was called. An empty result, from a
                // cancelled dialog or a failed conversion, leaves table A and the undo history
                // unchanged.
                convertShapeTableFromExternalSource(value).ContinueWith(conversion =>
                                                                        {
                                                                            var convertedPath = conversion.Result;
                                                                            if (string.IsNullOrEmpty(convertedPath))
                                                                            {
                                                                                return;
                                                                            }

                                                                            undoService.AddAction(new ShapeTableASourcePathUndoableAction(shapeComparisonManager,
                                                                                                      ShapeTableASourcePath, convertedPath));
                                                                            shapeComparisonManager.SetAnalyzerA(convertedPath);
                                                                        },
                                                                        TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Same three ways as ShapeTableASourcePath, acting on analyzer B and recording B's undo
        /// actions.
        /// </summary>
        public string ShapeTableBSourcePath
        {
            get => shapeComparisonManager.AnalyzerB?.SourcePath ?? string.Empty;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (!string.IsNullOrEmpty(ShapeTableBSourcePath))
                    {
                        undoService.AddAction(new ShapeTableBSourcePathUndoableAction(shapeComparisonManager, ShapeTableBSourcePath, value));
                        shapeComparisonManager.SetAnalyzerB(string.Empty);
                    }

                    return;
                }

                if (shapeComparisonManager.AnalyzerB?.SourcePath == value)
                {
                    return;
                }

                var extension = Path.GetExtension(value.ToLowerInvariant());
                var isNativeShapeTable = extension == FileTypes.OperatingDeflectionShape.Extension || extension == FileTypes.ShapeTable.Extension;
                if (isNativeShapeTable)
                {
                    undoService.AddAction(new ShapeTableBSourcePathUndoableAction(shapeComparisonManager, ShapeTableBSourcePath, value));
                    shapeComparisonManager.SetAnalyzerB(value);
                    return;
                }

                convertShapeTableFromExternalSource(value).ContinueWith(conversion =>
                                                                        {
                                                                            var convertedPath = conversion.Result;
                                                                            if (string.IsNullOrEmpty(convertedPath))
                                                                            {
                                                                                return;
                                                                            }

                                                                            undoService.AddAction(new ShapeTableBSourcePathUndoableAction(shapeComparisonManager,
                                                                                                      ShapeTableBSourcePath, convertedPath));
                                                                            shapeComparisonManager.SetAnalyzerB(convertedPath);
                                                                        },
                                                                        TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// The collection is exposed only as an enumerable. Binding updates come from the explicit
        /// notification in onRecentFileEntriesChanged as well as from the collection's own change
        /// events.
        /// </summary>
        public IEnumerable<string> SourcePathSuggestions => sourcePathSuggestions;

        /// <summary>
        /// The filters are joined with "|" into one dialog filter string in this order, so the
        /// combined ShapeTables entry is listed first.
        /// </summary>
        public string FileFilter => string.Join("|",
                                                FileTypes.ShapeTables.Filter,
                                                FileTypes.ShapeTable.Filter,
                                                FileTypes.OperatingDeflectionShape.Filter,
                                                FileTypes.Pch.Filter,
                                                FileTypes.MeScopeProject.Filter);

        public string ToolTipRefreshFilePath => ShapeComparison_Module_Strings.Descr_ToolTip_RefreshPath;

        public PageFormat PageFormat
        {
            get => shapeComparisonManager.PageFormat;
            set => shapeComparisonManager.PageFormat = value;
        }

        /// <summary>
        /// Both receivers hand incoming items back to this view model; the flag given at
        /// construction routes them to side A or side B.
        /// </summary>
        public IItemsReceiver ShapeTablePathReceiverA => shapeTablePathReceiverA;
        public IItemsReceiver ShapeTablePathReceiverB => shapeTablePathReceiverB;

        /// <summary>
        /// Removed entries are handled before added ones, so a replacement drops the old path
        /// before the new one is inserted. Added entries are each inserted at index 0, so when x
        /// and then y arrive together the list begins with y, x. Remove drops only the first
        /// matching occurrence of a path.
        /// </summary>
        private void onRecentFileEntriesChanged(NotifyCollectionChangedEventArgs args)
        {
            // Entries were removed
            var oldItems = args.OldItems;
            if (oldItems is not null)
            {
                foreach (var entry in oldItems.OfType<IRecentFile>()
                                              .Where(e => e.FullPath.EndsWith(FileTypes.OperatingDeflectionShape.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.ShapeTable.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.MeScopeProject.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.Pch.Extension)))
                {
                    sourcePathSuggestions.Remove(entry.FullPath);
                }
            }

            // Entries were added
            var newItems = args.NewItems;
            if (newItems is not null)
            {
                foreach (var entry in newItems.OfType<IRecentFile>()
                                              .Where(e => e.FullPath.EndsWith(FileTypes.OperatingDeflectionShape.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.ShapeTable.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.MeScopeProject.Extension)
                                                          || e.FullPath.EndsWith(FileTypes.Pch.Extension)))
                {
                    sourcePathSuggestions.Insert(0, entry.FullPath);
                }
            }

            // Raised in addition to the collection's own events, for bindings that only listen for
            // property changes.
            OnPropertyChanged(nameof(SourcePathSuggestions));
        }

        #endregion DataBinding

        #region Presentation

        // ReSharper disable UnusedAutoPropertyAccessor.Local
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public ShapeComparisonPresenterIntegration PresenterIntegration { get; private set; } = null!;
        /// <summary>
        /// Created in initializePresentationAndViewModel. Its ContentBoxes supply the content view
        /// models that connectContentViewModels wires up after each layout change.
        /// </summary>
        public SimplePresenterViewModel PresenterViewModel { get; private set; } = null!;

        public IPresentation<IPresentationPage> Presentation => presentation;
        public IEnumerable<IContent> Contents => page.Contents;
        // ReSharper restore UnusedAutoPropertyAccessor.Global
        // ReSharper restore UnusedAutoPropertyAccessor.Local

        public void ShowPresentation()
        {
            // The zoom is reset before the presentation is shown, and a NullBindingService is
            // passed as its binding service.
            PresenterViewModel.IsZoomed = false;
            PresenterViewModel.ShowPresentation(presentation, new NullBindingService());
        }

        /// <summary>
        /// Builds one presentation with one page in a 16:10 page format and an empty root layout.
        /// The page gets real content only from updateContentsA and updateContentsB, and its real
        /// layout only from updateLayout.
        /// </summary>
        private void initializePresentationAndViewModel()
        {
            PresenterIntegration = new ShapeComparisonPresenterIntegration {DefaultHelpTopic = helpTopicId};
            PresenterViewModel = new SimplePresenterViewModel(PresenterIntegration, undoService);
            // Single selection keeps the first selected box, which is all the SelectionChanged
            // subscription reads, equal to the whole selection.
            PresenterViewModel.ContentBoxSelector.IsSingleSelection = true;

            presentation = new DefaultPresentation();
            page = new PresentationPage
            {
                PageFormat = PageStandardExtensions.CreatePageFormat(PageStandards.RATIO_16_TO_10, true),
                RootLayout = new RootLayout(),
            };

            presentation.AddPage(page);
        }

        private void initializeCommands()
        {
            // Toggling goes through ContentMaximized rather than IsZoomed directly, so the side
            // flags and their notifications are updated as well.
            ZoomCommand = new RelayCommand(() => ContentMaximized = !ContentMaximized, () => PresenterViewModel.CanToggleIsZoomed);

            // The group view can be toggled as soon as either table has data; the
            // TableAHasDataState and TableBHasDataState subscription re-queries this condition.
            GroupCommand = new RelayCommand(() => GroupViewIsActive = !GroupViewIsActive,
                                            () => shapeComparisonManager.ShapeComparisonState.TableAHasData
                                                  || shapeComparisonManager.ShapeComparisonState.TableBHasData);

            // Exporting both animations needs both controllers able to export, while each single
            // export checks only its own controller.
            VideoExportBoth = new RelayCommand(videoExportBoth,
                                               () => shapeComparisonManager.AnimationControllerA.CanExportVideo
                                                     && shapeComparisonManager.AnimationControllerB.CanExportVideo);
            VideoExportAnalyzerA = new RelayCommand(() => videoExportSingle(shapeComparisonManager.ThreeDGraphicA,
                                                                            shapeComparisonManager.AnimationControllerA,
                                                                            shapeComparisonManager.AnalyzerA),
                                                    () => shapeComparisonManager.AnimationControllerA.CanExportVideo);
            VideoExportAnalyzerB = new RelayCommand(() => videoExportSingle(shapeComparisonManager.ThreeDGraphicB,
                                                                            shapeComparisonManager.AnimationControllerB,
                                                                            shapeComparisonManager.AnalyzerB),
                                                    () => shapeComparisonManager.AnimationControllerB.CanExportVideo);

            // Refresh is enabled only while the side has an analyzer; the AnalyzerAState and
            // AnalyzerBState subscriptions re-query it after each load.
            RefreshACommand = new RelayCommand(reloadAnalyzerA, () => shapeComparisonManager.AnalyzerA != null);
            RefreshBCommand = new RelayCommand(reloadAnalyzerB, () => shapeComparisonManager.AnalyzerB != null);
        }

        private void createSubscriptions()
        {
            var canExportVideoA = shapeComparisonManager.AnimationControllerA.CanExportVideoState;
            var canExportVideoB = shapeComparisonManager.AnimationControllerB.CanExportVideoState;
            // For an analyzer with shapes and points, readiness follows the controller's
            // CanAnimateState. A missing or empty analyzer maps to a single true, meaning not
            // busy. Switch drops the previous inner stream whenever the analyzer changes.
            var canAnimateA = shapeComparisonManager.AnalyzerAState
                                                       .Select(a => a is not null && a.ShapeTable.Shapes.Any() && a.Points.Any()
                                                                        ? shapeComparisonManager.AnimationControllerA.CanAnimateState
                                                                        : Observable.Return(true))
                                                       .Switch();
            var canAnimateB = shapeComparisonManager.AnalyzerBState
                                                       .Select(a => a is not null && a.ShapeTable.Shapes.Any() && a.Points.Any()
                                                                        ? shapeComparisonManager.AnimationControllerB.CanAnimateState
                                                                        : Observable.Return(true))
                                                       .Switch();

            // SkipWhile removes only the leading nulls of each side; later nulls pass through. The
            // merged stream carries the latest selection from either table and feeds the
            // ShapeComparisonSelection.
            var selectedShapeState = shapeComparisonManager.SelectedShapeAState
                                                           .SkipWhile(shape => shape is null)
                                                           .Merge(shapeComparisonManager.SelectedShapeBState.SkipWhile(shape => shape is null));

            // CombineLatest emits only after both sides have reported once. It yields true only
            // when neither table has data.
            var tablesHaveNoDataState = shapeComparisonManager.ShapeComparisonState.TableAHasDataState
                                                              .CombineLatest(shapeComparisonManager.ShapeComparisonState.TableBHasDataState,
                                                                             (aHasData, bHasData) => !aHasData && !bHasData);

            // Stores the layout id of the first selected box for ContentMaximized and lets the
            // zoom command re-query whether zooming is possible.
            subscriptions.Add(PresenterViewModel.ContentBoxSelector.SelectionChanged.Subscribe(selection =>
            {
                selectedContentLayoutId = selection.FirstOrDefault()?.LayoutId;
                ZoomCommand.RaiseCanExecuteChanged();
            }));

            // When a different analyzer arrives, the bound path, the refresh command and the A
            // contents are brought up to date. The group view is then switched off on the state
            // directly, so this change adds no undo entry.
            subscriptions.Add(shapeComparisonManager.AnalyzerAState
                                                    .DistinctUntilChanged()
                                                    .Subscribe(_ =>
                                                     {
                                                         OnPropertyChanged(nameof(ShapeTableASourcePath));
                                                         RefreshACommand.RaiseCanExecuteChanged();
                                                         updateContentsA();
                                                         shapeComparisonManager.ShapeComparisonState.ShowGroupView = false;
                                                     }));
            subscriptions.Add(shapeComparisonManager.AnalyzerBState
                                                    .DistinctUntilChanged()
                                                    .Subscribe(_ =>
                                                     {
                                                         OnPropertyChanged(nameof(ShapeTableBSourcePath));
                                                         RefreshBCommand.RaiseCanExecuteChanged();
                                                         updateContentsB();
                                                         shapeComparisonManager.ShapeComparisonState.ShowGroupView = false;
                                                     }));

            // Readiness is inverted into the busy flag, so a side that cannot animate yet shows
            // the overlay.
            subscriptions.Add(canAnimateA.Subscribe(isReady => { showBusyOverlay.OnNext(!isReady); }));
            subscriptions.Add(canAnimateB.Subscribe(isReady => { showBusyOverlay.OnNext(!isReady); }));

            subscriptions.Add(shapeComparisonManager.ShapeComparisonState.ShowGroupViewState.Subscribe(_ =>
            {
                OnPropertyChanged(nameof(GroupViewIsActive));
            }));

            // Either table's data flag changing re-queries GroupCommand.
            subscriptions.Add(shapeComparisonManager.ShapeComparisonState.TableAHasDataState.Merge(shapeComparisonManager.ShapeComparisonState.TableBHasDataState)
                                                    .Subscribe(_ => { GroupCommand.RaiseCanExecuteChanged(); }));

            // DistinctUntilChanged reacts only to transitions. When the first table gets data the
            // selection is created once and only if none exists; when both become empty it is set
            // to null. A second table loading later leaves the flag false, so nothing happens.
            subscriptions.Add(tablesHaveNoDataState.DistinctUntilChanged()
                                                   .Subscribe(tablesHaveNoData =>
                                                    {
                                                        if (tablesHaveNoData)
                                                        {
                                                            observableSelection.Selection = null;
                                                        }
                                                        else if (observableSelection.Selection is null)
                                                        {
                                                            observableSelection.Selection = new ShapeComparisonSelection(helpTopicId, undoService,
                                                                                                shapeComparisonManager.ShapeAnimationVideoSettings,
                                                                                                selectedShapeState,
                                                                                                shapeComparisonManager.ShapeComparisonState);
                                                        }
                                                    }));

            // Skip(1) drops the first emission, so subscribing raises no change notification;
            // later mode changes refresh the CompareMode binding.
            subscriptions.Add(shapeComparisonManager.ShapeComparisonState.CompareModeState
                                                    .Skip(1)
                                                    .Subscribe(_ => { OnPropertyChanged(nameof(CompareMode)); }));

            // Threshold changes are coalesced: only a value that stays unchanged for 50 ms
            // triggers a MAC refresh of the tables, on the dispatcher.
            subscriptions.Add(shapeComparisonManager.ShapeComparisonState.GroupThresholdState
                                                    .Throttle(TimeSpan.FromMilliseconds(50))
                                                    .ObserveOnDispatcher()
                                                    .Subscribe(_ => { updateMacRelations(); }));
            // Either controller's export ability changing updates the combined flag and all three
            // export commands on the dispatcher thread.
            subscriptions.Add(Observable.Merge(canExportVideoA, canExportVideoB)
                                        .ObserveOnDispatcher()
                                        .Subscribe(_ =>
                                         {
                                             OnPropertyChanged(nameof(AnyVideoExportEnabled));
                                             VideoExportBoth.RaiseCanExecuteChanged();
                                             VideoExportAnalyzerA.RaiseCanExecuteChanged();
                                             VideoExportAnalyzerB.RaiseCanExecuteChanged();
                                         }));
            // A running video export shows the busy overlay and its end hides it again, through
            // the same subject as readiness and conversion.
            subscriptions.Add(AnimationVideoExporter.IsExportRunningObservable.Subscribe(running => { showBusyOverlay.OnNext(running); }));

            // A controller can ask for an export itself; the request is moved onto the dispatcher
            // and handled by the same save dialog as the per-side command.
            subscriptions.Add(shapeComparisonManager.AnimationControllerA.ExportVideoObservable.ObserveOnDispatcher().Subscribe(_ =>
            {
                videoExportSingle(shapeComparisonManager.ThreeDGraphicA, shapeComparisonManager.AnimationControllerA, shapeComparisonManager.AnalyzerA);
            }));
            subscriptions.Add(shapeComparisonManager.AnimationControllerB.ExportVideoObservable.ObserveOnDispatcher().Subscribe(_ =>
            {
                videoExportSingle(shapeComparisonManager.ThreeDGraphicB, shapeComparisonManager.AnimationControllerB, shapeComparisonManager.AnalyzerB);
            }));

            // Every layout produced by the creator is applied through updateLayout.
            subscriptions.Add(rootLayoutCreator.RootLayoutObservable.Subscribe(updateLayout));
            // Unlike the subscription above, this one has no DistinctUntilChanged, so the file
            // observer is reconnected on every emission; a missing analyzer passes a null path.
            subscriptions.Add(shapeComparisonManager.AnalyzerAState.Subscribe(analyzer => { shapeComparisonManager.ConnectFileObserverA(analyzer?.SourcePath); }));
            subscriptions.Add(shapeComparisonManager.AnalyzerBState.Subscribe(analyzer => { shapeComparisonManager.ConnectFileObserverB(analyzer?.SourcePath); }));

            // Only forwards the manager's page-format changes to the PageFormat binding.
            subscriptions.Add(shapeComparisonManager.PageFormatObservable.Subscribe(_ => { OnPropertyChanged(nameof(PageFormat)); }));
        }

        /// <summary>
        /// Makes sure every content the A side needs is on the page, together with the shared
        /// grouping view and the shared A-versus-B bar graph. It then refills table A. Each
        /// creation step checks the layout id first, so the shared contents exist once no matter
        /// which side loads first. A null analyzer leaves table A empty.
        /// </summary>
        private void updateContentsA()
        {
            var analyzer = shapeComparisonManager.AnalyzerA;

            var shapeTableContent = getShapeTableContent(ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_A,
                                                         page);

            createBargraphContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_MacValues_A, page,
                                               shapeComparisonManager.BargraphConfigA);

            createModelContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_Model_A, page,
                                            shapeComparisonManager.ThreeDGraphicA);

            createShapeGroupingContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_ShapeGrouping,
                                                    page);

            createBargraphContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_MacValues_Both, page,
                                               shapeComparisonManager.BargraphConfigBoth);

            updateShapeTableContent(shapeTableContent, analyzer?.ShapeTable);
        }

        /// <summary>
        /// Same as updateContentsA for side B; the shared grouping and A-versus-B bar graph are not
        /// created twice.
        /// </summary>
        private void updateContentsB()
        {
            var analyzer = shapeComparisonManager.AnalyzerB;

            var shapeTableContent = getShapeTableContent(ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_B,
                                                         page);

            createBargraphContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_MacValues_B, page,
                                               shapeComparisonManager.BargraphConfigB);

            createModelContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_Model_B, page,
                                            shapeComparisonManager.ThreeDGraphicB);

            createShapeGroupingContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_ShapeGrouping,
                                                    page);

            createBargraphContentIfNotExisting(ShapeComparison_Module_Strings.dnt_ContentID_MacValues_Both, page,
                                               shapeComparisonManager.BargraphConfigBoth);

            updateShapeTableContent(shapeTableContent, analyzer?.ShapeTable);
        }

        /// <summary>
        /// Finds the shape table content by layout id, or creates one with the no-shapes info text
        /// and adds it to the page. Either way, the caller gets the instance that is on the page.
        /// </summary>
        private static ShapeTableContent getShapeTableContent(string layoutId, PresentationPage page)
        {
            var shapeTableContent = page.Contents
                                        .OfType<ShapeTableContent>()
                                        .FirstOrDefault(c => c.LayoutId == layoutId);
            if (shapeTableContent is null)
            {
                shapeTableContent = OdsContentsPreparation.GetShapeTableContent(ShapeComparison_Module_Strings.Descr_InfoText_NoShapes,
                                                                                layoutId);
                page.AddContent(shapeTableContent);
            }

            return shapeTableContent;
        }

        /// <summary>
        /// The config is attached only when the content is created; an existing bar graph content
        /// keeps the config it already has.
        /// </summary>
        private static void createBargraphContentIfNotExisting(string layoutId, PresentationPage page, ThreeDBargraphConfig config)
        {
            var bargraphContent = page.Contents
                                      .OfType<ThreeDBargraphContent>()
                                      .FirstOrDefault(c => c.LayoutId == layoutId);
            if (bargraphContent is null)
            {
                bargraphContent = OdsContentsPreparation.GetBargraphContent(ShapeComparison_Module_Strings.Descr_InfoText_NoBargraph,
                                                                            layoutId);
                bargraphContent.Config = config;
                page.AddContent(bargraphContent);
            }
        }

        /// <summary>
        /// The model content is created with the no-model info text, gets the side's 3D graphic and
        /// then its layout id. The layout id lets later lookups and the root layout find it.
        /// </summary>
        private static void createModelContentIfNotExisting(string layoutId, PresentationPage page, ThreeDGraphic threeDGraphic)
        {
            var model3dContent = page.Contents
                                     .OfType<ThreeDModelContent>()
                                     .FirstOrDefault(c => c.LayoutId == layoutId);
            if (model3dContent is null)
            {
                model3dContent = ContentsPreparation.GetModelContent(null, null,
                                                                     ShapeComparison_Module_Strings.Descr_InfoText_NoModel);
                model3dContent.ThreeDGraphic = threeDGraphic;
                model3dContent.SetLayoutId(layoutId);
                page.AddContent(model3dContent);
            }
        }

        /// <summary>
        /// The grouping content is created with a one-unit border in the data-grid border colour
        /// and is placed by its layout id.
        /// </summary>
        private static void createShapeGroupingContentIfNotExisting(string layoutId, PresentationPage page)
        {
            var shapeGroupingContent = page.Contents
                                           .OfType<ShapeGroupingContent>()
                                           .FirstOrDefault(c => c.LayoutId == layoutId);
            if (shapeGroupingContent is null)
            {
                shapeGroupingContent = new ShapeGroupingContent
                {
                    BorderThickness = new Thickness(1),
                    BorderColor = StaticResources.UI.Colors.DataGridBorder,
                };
                shapeGroupingContent.SetLayoutId(layoutId);
                page.AddContent(shapeGroupingContent);
            }
        }

        /// <summary>
        /// The old shapes are always cleared, so passing null leaves the table empty rather than
        /// unchanged. ToList hands over a snapshot of the shapes as they are now.
        /// </summary>
        private static void updateShapeTableContent(ShapeTableContent content, IShapeTable? newShapeTable = null)
        {
            content.ClearShapes();
            if (newShapeTable is not null)
            {
                content.AddShapeRange(newShapeTable.Shapes.ToList());
            }
        }

        /// <summary>
        /// Zoom is left first, so the new layout is not applied while one box is maximized. A page
        /// without contents yet, before any analyzer has loaded, keeps its current root layout.
        /// </summary>
        private void updateLayout(RootLayout rootLayout)
        {
            ContentMaximized = false;

            if (page.Contents.IsEmpty())
            {
                return;
            }

            // Old subscriptions are released before the layout is swapped, so no handler runs
            // against view models of the outgoing layout.
            contentViewModelSubscriptions?.Dispose();

            page.RootLayout = rootLayout;

            connectContentViewModels();
        }

        /// <summary>
        /// Looks up the content view models of the current layout by layout id and wires them to
        /// the manager and to each other. Any box the layout lacks gives null, and its section is
        /// skipped. Every subscription goes into a fresh disposable, so a later call starts from
        /// scratch.
        /// </summary>
        private void connectContentViewModels()
        {
            contentViewModelSubscriptions?.Dispose();
            contentViewModelSubscriptions = new CompositeDisposable();

            shapeTableContentVmA = PresenterViewModel.ContentBoxes
                                                     .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_A)?.ContentViewModel
                                   as ShapeTableContentViewModel;
            shapeTableContentVmB = PresenterViewModel.ContentBoxes
                                                     .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_B)?.ContentViewModel
                                   as ShapeTableContentViewModel;
            var barGraphVmA = (PresenterViewModel.ContentBoxes
                                                 .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_MacValues_A)?.ContentViewModel as ThreeDBargraphContentViewModel)
                              ?.ThreeDBargraphViewModel;
            var barGraphVmB = (PresenterViewModel.ContentBoxes
                                                 .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_MacValues_B)?.ContentViewModel as ThreeDBargraphContentViewModel)
                              ?.ThreeDBargraphViewModel;
            var barGraphVmBoth = (PresenterViewModel.ContentBoxes
                                                    .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_MacValues_Both)
                                  ?.ContentViewModel as ThreeDBargraphContentViewModel)?.ThreeDBargraphViewModel;
            var shapeGroupingVM = PresenterViewModel.ContentBoxes
                                                    .FirstOrDefault(box => box.LayoutId == ShapeComparison_Module_Strings.dnt_ContentID_ShapeGrouping)
                                   ?.ContentViewModel as ShapeGroupingContentViewModel;

            #region ShapeTable

            // Table A uses the colour band of the shared A-versus-B bar graph configuration.
            if (shapeTableContentVmA is not null)
            {
                contentViewModelSubscriptions.Add(shapeComparisonManager.BargraphConfigBoth.ColorBandState.ColorBandObservable.Subscribe(colorBand =>
                                                  {
                                                      shapeTableContentVmA.SetColorBand(colorBand);
                                                  }));
                // A MAC reference chosen under a previous layout is applied again to the new table
                // view model, and the MAC values are recalculated.
                if (currentMasterShape is not null)
                {
                    shapeTableContentVmA.SetMacReference(currentMasterShape);
                    updateMacRelations();
                }

                // Choosing the current reference again clears it; choosing another shape makes
                // that shape the reference. Both tables are then recalculated, because the
                // reference is shared.
                contentViewModelSubscriptions.Add(shapeTableContentVmA.MacReferenceObservable.Subscribe(shape =>
                {
                    currentMasterShape = shape.Equals(currentMasterShape) ? null : shape;
                    updateMacRelations();
                }));
                // Selection flows both ways between the manager and table A. Items without a shape
                // are filtered out, so clearing the table's selection does not clear the
                // manager's.
                contentViewModelSubscriptions.Add(shapeComparisonManager.SelectedShapeAState.Subscribe(selectedShape =>
                {
                    shapeTableContentVmA.SetSelectedShape(selectedShape);
                }));
                contentViewModelSubscriptions.Add(shapeTableContentVmA.SelectedItemViewModelChanged
                                                                      .Where(item => item?.Shape is not null)
                                                                      .Subscribe(selectedItem => { shapeComparisonManager.SelectedShapeA = selectedItem?.Shape; })
                                                 );
            }

            // Mirrors the table A wiring for table B, including the shared MAC reference and the
            // colour band from the shared bar graph configuration.
            if (shapeTableContentVmB is not null)
            {
                contentViewModelSubscriptions.Add(shapeComparisonManager.BargraphConfigBoth.ColorBandState.ColorBandObservable.Subscribe(colorBand =>
                                                  {
                                                      shapeTableContentVmB.SetColorBand(colorBand);
                                                  }));
                if (currentMasterShape is not null)
                {
                    shapeTableContentVmB.SetMacReference(currentMasterShape);
                    updateMacRelations();
                }

                contentViewModelSubscriptions.Add(shapeTableContentVmB.MacReferenceObservable.Subscribe(shape =>
                {
                    currentMasterShape = shape.Equals(currentMasterShape) ? null : shape;
                    updateMacRelations();
                }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.SelectedShapeBState.Subscribe(selectedShape =>
                {
                    shapeTableContentVmB.SetSelectedShape(selectedShape);
                }));
                contentViewModelSubscriptions.Add(shapeTableContentVmB.SelectedItemViewModelChanged
                                                                      .Where(item => item?.Shape is not null)
                                                                      .Subscribe(selectedItem => { shapeComparisonManager.SelectedShapeB = selectedItem?.Shape; })
                                                 );
            }

            #endregion ShapeTable

            #region ShapeGrouping

            // The grouping view gets dual mode only while CompareMode is Dual, and receives group
            // data from the manager.
            if (shapeGroupingVM is not null)
            {
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.CompareModeState
                                                                        .DistinctUntilChanged()
                                                                        .Subscribe(compareMode => { shapeGroupingVM.IsInDualMode = compareMode == CompareMode.Dual; }));

                // Skip(1) drops the first emission, and the current groups are passed
                // synchronously on the next line instead of waiting for the dispatcher.
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeGroupState.ObserveOnDispatcher().Skip(1).Subscribe(shapeGroupingVM.SetDataSource));

                shapeGroupingVM.SetDataSource(shapeComparisonManager.ShapeGroups);

                // Selection flows both ways with both sides. Nulls are filtered and repeats
                // suppressed before a grouping selection is written back to the manager.
                contentViewModelSubscriptions.Add(shapeComparisonManager.SelectedShapeAState.Subscribe(shapeGroupingVM.SetSelectedShapeA));
                contentViewModelSubscriptions.Add(shapeComparisonManager.SelectedShapeBState.Subscribe(shapeGroupingVM.SetSelectedShapeB));
                contentViewModelSubscriptions.Add(shapeGroupingVM.SelectedShapeAState.Where(shape => shape is not null)
                                                                 .DistinctUntilChanged()
                                                                 .Subscribe(selectedShape => { shapeComparisonManager.SelectedShapeA = selectedShape; }));
                contentViewModelSubscriptions.Add(shapeGroupingVM.SelectedShapeBState.Where(shape => shape is not null)
                                                                 .DistinctUntilChanged()
                                                                 .Subscribe(selectedShape => { shapeComparisonManager.SelectedShapeB = selectedShape; }));
            }

            #endregion ShapeGrouping

            #region BargraphBoth

            // The shared bar graph compares table A's shapes against table B's. With both tables
            // present, rows and columns follow each table's current sort order. Without them, the
            // analyzers' own shape order is used once, and only while the graph has no data yet.
            if (barGraphVmBoth is not null)
            {
                if (shapeTableContentVmA is not null && shapeTableContentVmB is not null)
                {
                    var shapeOrderAObservable = shapeTableContentVmA.SortedListState.Select(list => list.Select(vm => vm.Shape)).ObserveOnDispatcher();

                    var shapeOrderBObservable = shapeTableContentVmB.SortedListState.Select(list => list.Select(vm => vm.Shape)).ObserveOnDispatcher();

                    // CombineLatest needs a sorted list from each table before the first rebuild.
                    // After the data is rebuilt, the bar is re-selected at the new positions of
                    // the manager's selected shapes, but only when both shapes are found.
                    contentViewModelSubscriptions.Add(shapeOrderAObservable.CombineLatest(shapeOrderBObservable, (c1, c2) => (c1, c2))
                                                                           .Subscribe(changedTuple =>
                                                                            {
    updateBarGraphData(barGraphVmBoth, changedTuple.Item1.ToList(), "A", changedTuple.Item2.ToList(), "B");

    var index1 = shapeTableContentVmA.GetIndexOf(shapeComparisonManager.SelectedShapeA);
    var index2 = shapeTableContentVmB.GetIndexOf(shapeComparisonManager.SelectedShapeB);
    if (index1 > -1 && index2 > -1)
    {
        barGraphVmBoth.SelectedBar = (index1, index2);
    }
                                                                            }));

                    // Skip(1) drops the first emission. After that, picking a bar selects its row
                    // shape in table A and its column shape in table B.
                    contentViewModelSubscriptions.Add(barGraphVmBoth.SelectedBarObservable.Skip(1)
                                                                    .Subscribe(tuple =>
                                                                               {
                                                                                   if (tuple is not null)
                                                                                   {
                                                                                       var (index1, index2) = tuple.Value;

                                                                                       shapeComparisonManager.SelectedShapeA =
                                                                                           shapeTableContentVmA.GetShapeAt(index1);
                                                                                       shapeComparisonManager.SelectedShapeB =
                                                                                           shapeTableContentVmB.GetShapeAt(index2);
                                                                                   }
                                                                               }));

                    contentViewModelSubscriptions.Add(shapeComparisonManager.SelectedShapeAState
                                                                            .CombineLatest(shapeComparisonManager.SelectedShapeBState,
                                                                                           (shapeA, shapeB) => (shapeA, shapeB))
                                                                            .Skip(1) // Skip the first time, because it is set to null and the initial value in the viewmodel is set as well.
                                                                            .Subscribe(selectedShapes =>
                                                                            {
    var index1 = shapeTableContentVmA.GetIndexOf(shapeComparisonManager.SelectedShapeA);
    var index2 = shapeTableContentVmB.GetIndexOf(shapeComparisonManager.SelectedShapeB);
    // The bar is assigned only when it differs, so the bar that has just set these selections is
    // not assigned again.
    if (index1 > -1 && index2 > -1 && (barGraphVmBoth.SelectedBar?.Item1 != index1
        || barGraphVmBoth.SelectedBar?.Item2 != index2))
    {
        barGraphVmBoth.SelectedBar = (index1, index2);
    }
                                                                            }));
                }
                else
                {
                    if (barGraphVmBoth.BargraphData is null)
                    {
                        updateBarGraphData(barGraphVmBoth, shapeComparisonManager.AnalyzerA.ShapeTable.Shapes, "A",
                                           shapeComparisonManager.AnalyzerB.ShapeTable.Shapes,
                                           "B");
                    }
                }

                // Every bar selection change rebuilds the graph's title.
                contentViewModelSubscriptions.Add(barGraphVmBoth.SelectedBarObservable.Subscribe(_ => { setBarGraphTitle(barGraphVmBoth); }));

                // The group threshold positions the graph's cloud layer, and a separate state
                // controls whether that layer is visible.
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.GroupThresholdState
                                                                        .Subscribe(value => { barGraphVmBoth.CloudLayerPosition = value; }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.VisualizeGroupThresholdState
                                                                        .Subscribe(value => { barGraphVmBoth.CloudLayerIsVisible = value; }));
            }

            #endregion BargraphBoth

            #region BargraphA

            // Bar graph A compares table A with itself, so the matrix is square and both axes
            // follow the table's sort order. The selected bar is stored as its two shapes. After a
            // re-sort the bar moves with them, so a bar at (2, 5) becomes (0, 3) when those shapes
            // are sorted to positions 0 and 3. If either shape is gone, the selection is cleared.
            if (barGraphVmA is not null)
            {
                if (shapeTableContentVmA is not null)
                {
                    var shapeOrderObservable = shapeTableContentVmA.SortedListState.Select(list => list.Select(vm => vm.Shape)).ObserveOnDispatcher();

                    contentViewModelSubscriptions.Add(shapeOrderObservable.Select(shapes => shapes.ToList())
                                                                          .Subscribe(shapes =>
                                                                           {
                                                                               updateBarGraphData(barGraphVmA, shapes, "A", shapes, "A");

                                                                               var index1 = shapeTableContentVmA.GetIndexOf(currentSelectedBarXShapeA);
                                                                               var index2 = shapeTableContentVmA.GetIndexOf(currentSelectedBarYShapeA);
                                                                               if (index1 < 0 || index2 < 0)
                                                                               {
                                                                                   barGraphVmA.SelectedBar = null;
                                                                               }
                                                                               else
                                                                               {
                                                                                   barGraphVmA.SelectedBar = (index1, index2);
                                                                               }
                                                                           }));

                    // A cleared bar selection passes -1 to GetShapeAt for both remembered shapes.
                    contentViewModelSubscriptions.Add(barGraphVmA.SelectedBarObservable.Subscribe(tuple =>
                    {
                        currentSelectedBarXShapeA = shapeTableContentVmA.GetShapeAt(tuple?.Item1 ?? -1);
                        currentSelectedBarYShapeA = shapeTableContentVmA.GetShapeAt(tuple?.Item2 ?? -1);
                    }));
                }
                else
                {
                    // Without table A, the graph is filled once from the analyzer's unsorted
                    // shapes, and only while it has no data.
                    if (barGraphVmA.BargraphData is null)
                    {
                        updateBarGraphData(barGraphVmA, shapeComparisonManager.AnalyzerA.ShapeTable.Shapes, "A",
                                           shapeComparisonManager.AnalyzerA.ShapeTable.Shapes,
                                           "A");
                    }
                }

                contentViewModelSubscriptions.Add(barGraphVmA.SelectedBarObservable.Subscribe(_ => { setBarGraphTitle(barGraphVmA); }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.GroupThresholdState
                                                                        .Subscribe(value => { barGraphVmA.CloudLayerPosition = value; }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.VisualizeGroupThresholdState
                                                                        .Subscribe(value => { barGraphVmA.CloudLayerIsVisible = value; }));
            }

            #endregion BargraphA

            #region BargraphB

            // Mirrors bar graph A for table B compared with itself, with its own remembered pair
            // of shapes.
            if (barGraphVmB is not null)
            {
                if (shapeTableContentVmB is not null)
                {
                    var shapeOrderObservable = shapeTableContentVmB.SortedListState.Select(list => list.Select(vm => vm.Shape)).ObserveOnDispatcher();

                    contentViewModelSubscriptions.Add(shapeOrderObservable.Select(shapes => shapes.ToList())
                                                                          .Subscribe(shapes =>
                                                                           {
                                                                               updateBarGraphData(barGraphVmB, shapes, "B", shapes, "B");

                                                                               var index1 = shapeTableContentVmB.GetIndexOf(currentSelectedBarXShapeB);
                                                                               var index2 = shapeTableContentVmB.GetIndexOf(currentSelectedBarYShapeB);
                                                                               if (index1 < 0 || index2 < 0)
                                                                               {
                                                                                   barGraphVmB.SelectedBar = null;
                                                                               }
                                                                               else
                                                                               {
                                                                                   barGraphVmB.SelectedBar = (index1, index2);
                                                                               }
                                                                           }));

                    contentViewModelSubscriptions.Add(barGraphVmB.SelectedBarObservable.Subscribe(tuple =>
                    {
                        currentSelectedBarXShapeB = shapeTableContentVmB.GetShapeAt(tuple?.Item1 ?? -1);
                        currentSelectedBarYShapeB = shapeTableContentVmB.GetShapeAt(tuple?.Item2 ?? -1);
                    }));
                }
                else
                {
                    if (barGraphVmB.BargraphData is null)
                    {
                        updateBarGraphData(barGraphVmB, shapeComparisonManager.AnalyzerB.ShapeTable.Shapes, "B",
                                           shapeComparisonManager.AnalyzerB.ShapeTable.Shapes,
                                           "B");
                    }
                }

                contentViewModelSubscriptions.Add(barGraphVmB.SelectedBarObservable.Subscribe(_ => { setBarGraphTitle(barGraphVmB); }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.GroupThresholdState
                                                                        .Subscribe(value => { barGraphVmB.CloudLayerPosition = value; }));
                contentViewModelSubscriptions.Add(shapeComparisonManager.ShapeComparisonState.VisualizeGroupThresholdState
                                                                        .Subscribe(value => { barGraphVmB.CloudLayerIsVisible = value; }));
            }

            #endregion BargraphB
        }

        /// <summary>
        /// Marks the reference shape in each table and sets each row's MAC value against it. A
        /// value is kept only when it is greater than GroupThreshold: with a threshold of 0.9, 0.95
        /// is shown while 0.8 and NaN become null. With no reference, every row's value is cleared.
        /// </summary>
        private void updateMacRelations()
        {
            if (shapeTableContentVmA is not null)
            {
                foreach (var item in shapeTableContentVmA.ListView)
                {
                    if (item is ShapeViewModel shapeViewModel)
                    {
                        shapeViewModel.IsMacReference = currentMasterShape?.Equals(shapeViewModel.Shape) ?? false;

                        if (currentMasterShape is null)
                        {
                            shapeViewModel.MacValue = null;
                        }
                        else
                        {
                            var macValue = shapeComparisonManager.MacTableHandler.GetMacValue(currentMasterShape, shapeViewModel.Shape);
                            if (macValue > shapeComparisonManager.ShapeComparisonState.GroupThreshold)
                            {
                                shapeViewModel.MacValue = macValue;
                            }
                            else
                            {
                                shapeViewModel.MacValue = null;
                            }
                        }
                    }
                }

                // Text is refreshed after all flags and values are set, so each row's strings
                // reflect its final state.
                shapeTableContentVmA.ListView.OfType<ShapeViewModel>().ForEach(vm => vm.UpdateStrings());
            }

            // Same marking for table B against the same shared reference shape.
            if (shapeTableContentVmB is not null)
            {
                foreach (var item in shapeTableContentVmB.ListView)
                {
                    if (item is ShapeViewModel shapeViewModel)
                    {
                        shapeViewModel.IsMacReference = currentMasterShape?.Equals(shapeViewModel.Shape) ?? false;

                        if (currentMasterShape is null)
                        {
                            shapeViewModel.MacValue = null;
                        }
                        else
                        {
                            var macValue = shapeComparisonManager.MacTableHandler.GetMacValue(currentMasterShape, shapeViewModel.Shape);
                            if (macValue > shapeComparisonManager.ShapeComparisonState.GroupThreshold)
                            {
                                shapeViewModel.MacValue = macValue;
                            }
                            else
                            {
                                shapeViewModel.MacValue = null;
                            }
                        }
                    }
                }

                shapeTableContentVmB.ListView.OfType<ShapeViewModel>().ForEach(vm => vm.UpdateStrings());
            }
        }

        /// <summary>
        /// Builds a matrix with one row per shape of the first list and one column per shape of the
        /// second. For example, 3 A shapes and 4 B shapes give a 3 by 4 grid in which cell (i, j)
        /// holds the MAC value of A[i] against B[j].
        /// </summary>
        private void updateBarGraphData(ThreeDBargraphViewModel barGraphViewModel, IReadOnlyList<IShape> shapeList1, string title1,
                                        IReadOnlyList<IShape> shapeList2, string title2)
        {
            // An empty list on either axis clears the graph instead of building a matrix with no
            // rows or columns.
            if (shapeList1.IsEmpty() || shapeList2.IsEmpty())
            {
                barGraphViewModel.BargraphData = null;
                return;
            }

            var dataIsNull = true;
            var data = new double[shapeList1.Count, shapeList2.Count];
            for (var index1 = 0; index1 < shapeList1.Count; index1++)
            {
                for (var index2 = 0; index2 < shapeList2.Count; index2++)
                {
                    var macValue = shapeComparisonManager.MacTableHandler.GetMacValue(shapeList1.ElementAt(index1), shapeList2.ElementAt(index2));
                    if (!double.IsNaN(macValue))
                    {
                        dataIsNull = false;
                    }

                    data[index1, index2] = macValue;
                }
            }

            // A matrix made only of NaN values counts as no data, so the graph shows its empty
            // state rather than a grid without values.
            if (dataIsNull)
            {
                barGraphViewModel.BargraphData = null;
                return;
            }

            // The value range passed to the graph is fixed at 0 to 1, and the two titles label the
            // X and Y axes.
            barGraphViewModel.BargraphData = new ThreeDBargraphData(data, title1, title2, (0.0, 1.0));
        }

        /// <summary>
        /// The title is cleared first, so every early exit leaves the graph untitled. Indices are
        /// shown starting at 1: bar (0, 2) on an A-versus-B graph reads "A:1; B:3". The MAC value
        /// is passed through RoundSignificantSlim with 2 before formatting.
        /// </summary>
        private void setBarGraphTitle(ThreeDBargraphViewModel barGraphViewModel)
        {
            barGraphViewModel.Title = null;
            var selectedBar = barGraphViewModel.SelectedBar;
            if (barGraphViewModel.BargraphData is null || selectedBar is null || selectedBar.Value.Item1 < 0 || selectedBar.Value.Item2 < 0)
            {
                return;
            }

            var macValue = barGraphViewModel.BargraphData.Data[selectedBar.Value.Item1, selectedBar.Value.Item2];

            if (double.IsNaN(macValue))
            {
                return;
            }

            var shapeInfoStr = $@"{barGraphViewModel.BargraphData.XAxisTitle}:{selectedBar.Value.Item1 + 1}; {barGraphViewModel.BargraphData.YAxisTitle}:{
                selectedBar.Value.Item2 + 1}";
            barGraphViewModel.Title = string.Format(ShapeComparison_Module_Strings.Title_Bargraph_MacValue,
                                                    NumberFormatter.RoundSignificantSlim(macValue, 2, true),
                                                    shapeInfoStr);
        }

        /// <summary>
        /// Does nothing while an export runs or while either analyzer is missing. Both animations
        /// are stopped before the dialog opens. The suggested file name joins the project name
        /// without extension and both animation titles with spaces, leaving out nulls. A project
        /// "Model.prj" with titles "T1" and "T2" suggests "Model T1 T2".
        /// </summary>
        private void videoExportBoth()
        {
            if (AnimationVideoExporter.IsExportRunning || shapeComparisonManager.AnalyzerA is null || shapeComparisonManager.AnalyzerB is null)
            {
                return;
            }

            shapeComparisonManager.AnimationControllerA.AnimationPlayerStates.IsPlaying = false;
            shapeComparisonManager.AnimationControllerB.AnimationPlayerStates.IsPlaying = false;
            var animationTitleA = shapeComparisonManager.AnimationControllerA.Title;
            var animationTitleB = shapeComparisonManager.AnimationControllerB.Title;

            var modelName = Path.GetFileNameWithoutExtension(getProjectName?.Invoke());
            var defaultFileName = string.Join(" ", new[] {modelName, animationTitleA, animationTitleB}.Where(s => s is not null));

            var saveToPath = DialogService.ShowSaveFileDialog(
                                                              NorleZo.ThreeDModel.Properties.ThreeDModel_Strings
                                                                  .Title_SaveDialog_CreateAnimationVideo, FileTypes.Avi.Filter, null,
                                                              defaultFileName, FileTypes.Avi.Extension);

            // A cancelled dialog returns an empty or whitespace path, and nothing is exported.
            if (string.IsNullOrWhiteSpace(saveToPath))
            {
                return;
            }

            shapeComparisonManager.ExportVideoBoth(saveToPath);
        }

        /// <summary>
        /// Same flow as videoExportBoth for one side. The suggested name starts with the side's
        /// source file name instead of the project name.
        /// </summary>
        private void videoExportSingle(ThreeDGraphic threeDGraphic, ShapeAnimationController animationController, ShapeAnalyzer analyzer)
        {
            if (AnimationVideoExporter.IsExportRunning)
            {
                return;
            }

            animationController.AnimationPlayerStates.IsPlaying = false;
            var animationTitle = animationController.Title;
            var filename = Path.GetFileNameWithoutExtension(analyzer.SourcePath);
            var defaultFileName = string.Join(" ", new[] {filename, animationTitle}.Where(s => s is not null));

            var saveToPath = DialogService.ShowSaveFileDialog(
                                                              NorleZo.ThreeDModel.Properties.ThreeDModel_Strings
                                                                  .Title_SaveDialog_CreateAnimationVideo, FileTypes.Avi.Filter, null,
                                                              defaultFileName, FileTypes.Avi.Extension);

            if (string.IsNullOrWhiteSpace(saveToPath))
            {
                return;
            }

            shapeComparisonManager.ExportVideoSingle(saveToPath, threeDGraphic, animationController);
        }

        /// <summary>
        /// Passes the current path straight to the manager, bypassing the setter's same-path check
        /// and its undo entry, so the file is read again.
        /// </summary>
        private void reloadAnalyzerA()
        {
            shapeComparisonManager.SetAnalyzerA(shapeComparisonManager.AnalyzerA?.SourcePath);
        }

        private void reloadAnalyzerB()
        {
            shapeComparisonManager.SetAnalyzerB(shapeComparisonManager.AnalyzerB?.SourcePath);
        }

        /// <summary>
        /// Only a .pch file, matched case-insensitively, asks for a unit in the dialog. The busy
        /// overlay covers the conversion alone, not the dialog. The result is the saved path on
        /// success and an empty string otherwise, and the path setters treat an empty string as
        /// nothing to load.
        /// </summary>
        private async Task<string> convertShapeTableFromExternalSource(string filePath)
        {
            var showUnitSelection = filePath.EndsWith(FileTypes.Pch.Extension, StringComparison.OrdinalIgnoreCase);

            var (measPointLibPath, saveToPath, selectedUnit) = await getConversionPaths(filePath, showUnitSelection);
            if (string.IsNullOrEmpty(saveToPath) || string.IsNullOrEmpty(measPointLibPath))
            {
                return string.Empty;
            }

            showBusyOverlay.OnNext(true);
            var success = await shapeComparisonManager.ConvertAndSaveShapeTable(filePath, measPointLibPath, saveToPath, selectedUnit);
            showBusyOverlay.OnNext(false);

            return success ? saveToPath : string.Empty;
        }

        /// <summary>
        /// Shows the conversion dialog inside parentElement with a minimum size of 600 by 200. A
        /// blank input path, or a dialog result other than true, yields empty paths and a null
        /// unit. Otherwise the library path, target path and unit the user chose in the dialog's
        /// view model are returned.
        /// </summary>
        private async Task<(string measPointLibPath, string saveToPath, Unit selectedUnit)> getConversionPaths(string filePath, bool showUnitSelection)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return (string.Empty, string.Empty, null)!;
            }

            var wndTitle = ShapeComparison_Module_Strings.Title_ImportShapeTable;
            var pathSelectionViewModel = new ConversionPathSelectionViewModel(filePath, showUnitSelection);
            var requestFromDialogService = new DialogRequestInfo("ShapeTableConversionControl", pathSelectionViewModel);
            var conversionSelectionSucceeded = await DialogService.ShowModalWindow(wndTitle, requestFromDialogService,
                                                                                   () => new ConversionPathSelectionControl(),
                                                                                   () => new DialogSupplementaryControl(),
                                                                                   ModalWindowConfiguration.Builder()
                                                                                                           .WithMinSize(600, 200).WithExplicitContainer(
                                                                                                                parentElement)
                                                                                                           .Build()).Result;
            if (conversionSelectionSucceeded != true)
            {
                return (string.Empty, string.Empty, null)!;
            }

            return (pathSelectionViewModel.MeasPointLibPath, pathSelectionViewModel.SaveToPath, pathSelectionViewModel.SelectedUnit)!;
        }

        #endregion Presentation
    }
}
