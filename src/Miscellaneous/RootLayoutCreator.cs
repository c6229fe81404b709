/*
 * Rebuilds the window's pane arrangement whenever the comparison mode, the MAC mode or the
 * group-view flag changes, or when either analyzer appears or disappears. The triggers are merged
 * and throttled, then handled on the dispatcher. createRootLayout reads the current state from
 * ShapeComparisonManager and places shape tables or the grouping view, 3D models and MAC panes
 * into a two-column grid. Each result is pushed through RootLayoutObservable. Subscribers get only
 * layouts built after they subscribe, because a plain Subject does not replay.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Presentation;
using NorleZo.ThreeDModel;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public class RootLayoutCreator
    {
        /// <summary>
        /// Hot source behind RootLayoutObservable. Each rebuild pushes a fresh RootLayout here.
        /// </summary>
        private readonly Subject<RootLayout> rootLayout = new Subject<RootLayout>();
        /// <summary>
        /// The throttled trigger subscription that Dispose releases.
        /// </summary>
        private readonly IDisposable subscriptions;
        private readonly ShapeComparisonManager shapeComparisonManager;

        /// <summary>
        /// Exposed with AsObservable, so subscribers cannot push layouts themselves.
        /// </summary>
        public IObservable<RootLayout> RootLayoutObservable => rootLayout.AsObservable();

        public RootLayoutCreator(ShapeComparisonManager shapeCompManager)
        {
            shapeComparisonManager = shapeCompManager;
            var shapeComparisonState = shapeComparisonManager.ShapeComparisonState;

            // Mode and flag changes trigger on every emission. Analyzer states trigger only when
            // an analyzer changes between null and non-null, so swapping one loaded analyzer for
            // another does not rebuild the layout.
            var allUpdatesTriggerObservable = Observable.Merge(
                shapeComparisonState.CompareModeState.Select(_ => Unit.Default),
                shapeComparisonState.MacModeState.Select(_ => Unit.Default),
                shapeComparisonState.ShowGroupViewState.Select(_ => Unit.Default),
                shapeComparisonManager.AnalyzerAState.Select(analyzer => analyzer == null).DistinctUntilChanged().Select(_ => Unit.Default),
                shapeComparisonManager.AnalyzerBState.Select(analyzer => analyzer == null).DistinctUntilChanged().Select(_ => Unit.Default)
                );

            // Throttle waits until 50 ms pass with no new trigger, so a burst of changes gives one
            // rebuild with the latest state. ObserveOnDispatcher then runs the rebuild on the
            // dispatcher thread.
            subscriptions = allUpdatesTriggerObservable.Throttle(TimeSpan.FromMilliseconds(50))
                .ObserveOnDispatcher()
                .Subscribe(
                    _ => createRootLayout());
        }

        /// <summary>
        /// Stops further rebuilds. The subject is not completed, so subscribers receive no
        /// completion signal.
        /// </summary>
        public void Dispose()
        {
            subscriptions?.Dispose();
        }

        /// <summary>
        /// Grid rows are used as follows: row 0 for shape tables or the grouping view, row 1 for 3D
        /// models and row 2 for MAC values. Column 0 belongs to A and column 1 to B. Combinations
        /// that no branch matches, such as Single mode with only B loaded, emit an empty layout.
        /// </summary>
        private void createRootLayout()
        {
            // The current state is read here, not taken from the trigger, so throttled triggers
            // always see the newest values.
            var macMode = shapeComparisonManager.ShapeComparisonState.MacMode;
            var compareMode = shapeComparisonManager.ShapeComparisonState.CompareMode;
            var showGroupView = shapeComparisonManager.ShapeComparisonState.ShowGroupView;

            // Each identifier names a content pane; the grid cell chosen for it decides where that
            // pane appears.
            var shapeTableAIdentifier = ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_A;
            var shapeTableBIdentifier = ShapeComparison_Module_Strings.dnt_ContentID_ShapeTable_B;
            var model3DIdentifierA = ShapeComparison_Module_Strings.dnt_ContentID_Model_A;
            var model3DIdentifierB = ShapeComparison_Module_Strings.dnt_ContentID_Model_B;
            var macValuesIdentifierA = ShapeComparison_Module_Strings.dnt_ContentID_MacValues_A;
            var macValuesIdentifierB = ShapeComparison_Module_Strings.dnt_ContentID_MacValues_B;
            var macValuesIdentifierBoth = ShapeComparison_Module_Strings.dnt_ContentID_MacValues_Both;
            var groupingIdentifier = ShapeComparison_Module_Strings.dnt_ContentID_ShapeGrouping;

            var analyzerAAvailable = shapeComparisonManager.AnalyzerA != null;
            var analyzerBAvailable = shapeComparisonManager.AnalyzerB != null;

            var newRootLayout = new RootLayout
            {
                Columns = 2
            };

            // With no analyzer loaded, the empty two-column layout is still emitted, which clears
            // earlier panes.
            if (analyzerAAvailable || analyzerBAvailable)
            {
                // Single mode without MAC stacks the table, or the grouping view, above the model,
                // each spanning both columns.
                if (analyzerAAvailable && compareMode == CompareMode.Single && macMode == MacMode.NoMac)
                {
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableAIdentifier, 0, 0, 2);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0, 2);
                }
                else if (analyzerAAvailable && compareMode == CompareMode.Single && macMode == MacMode.AutoMac)
                {
                    // With AutoMac in Single mode, the table and A's MAC values share row 0, and
                    // the model spans row 1.
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableAIdentifier, 0, 0);
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierA, 0, 1);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0, 2);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.NoMac && analyzerAAvailable && !analyzerBAvailable)
                {
                    // When only A is loaded in Dual mode, its panes stay in column 0 and column 1
                    // stays empty.
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableAIdentifier, 0, 0);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.NoMac && !analyzerAAvailable && analyzerBAvailable)
                {
                    // When only B is loaded, its panes go in column 1, so B keeps its right-hand
                    // position.
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableBIdentifier, 0, 1);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierB, 1, 1);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.NoMac && analyzerAAvailable && analyzerBAvailable)
                {
                    // The grouping view covers both tables, so it replaces them with a single pane
                    // spanning both columns.
                    if (showGroupView)
                    {
                        addContainerToRootLayout(newRootLayout, groupingIdentifier, 0, 0, 2);
                    }
                    else
                    {
                        addContainerToRootLayout(newRootLayout, shapeTableAIdentifier, 0, 0);
                        addContainerToRootLayout(newRootLayout, shapeTableBIdentifier, 0, 1);
                    }
                    
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierB, 1, 1);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.AutoMac && analyzerAAvailable && !analyzerBAvailable)
                {
                    // AutoMac adds A's MAC values in row 2 under its model.
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableAIdentifier, 0, 0);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0);
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierA, 2, 0);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.AutoMac && !analyzerAAvailable && analyzerBAvailable)
                {
                    addContainerToRootLayout(newRootLayout, showGroupView ? groupingIdentifier : shapeTableBIdentifier, 0, 1);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierB, 1, 1);
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierB, 2, 1);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.AutoMac && analyzerAAvailable && analyzerBAvailable)
                {
                    // The grouping view again spans both columns in place of the two tables.
                    if (showGroupView)
                    {
                        addContainerToRootLayout(newRootLayout, groupingIdentifier, 0, 0, 2);
                    }
                    else
                    {
                        addContainerToRootLayout(newRootLayout, shapeTableAIdentifier, 0, 0);
                        addContainerToRootLayout(newRootLayout, shapeTableBIdentifier, 0, 1);
                    }

                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierB, 1, 1);
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierA, 2, 0);
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierB, 2, 1);
                }
                else if (compareMode == CompareMode.Dual && macMode == MacMode.Mac)
                {
                    // This branch does not check which analyzers are loaded, so it runs with
                    // either or both present.
                    if (showGroupView)
                    {
                        addContainerToRootLayout(newRootLayout, groupingIdentifier, 0, 0, 2);
                    }
                    else
                    {
                        addContainerToRootLayout(newRootLayout, shapeTableAIdentifier, 0, 0);
                        addContainerToRootLayout(newRootLayout, shapeTableBIdentifier, 0, 1);
                    }
                    
                    addContainerToRootLayout(newRootLayout, model3DIdentifierA, 1, 0);
                    addContainerToRootLayout(newRootLayout, model3DIdentifierB, 1, 1);
                    // One MAC pane spanning both columns shows the values relating A and B.
                    addContainerToRootLayout(newRootLayout, macValuesIdentifierBoth, 2, 0, 2);
                }
            }

            // Pushed to subscribers on the dispatcher thread, because createRootLayout runs after
            // ObserveOnDispatcher.
            rootLayout.OnNext(newRootLayout);
        }

        /// <summary>
        /// Adds one container to the grid. The span defaults to one column, and 2 stretches it
        /// across the whole two-column grid.
        /// </summary>
        private static void addContainerToRootLayout(RootLayout rootLayout, string layoutId, int row, int column, int columnSpan = 1)
        {
            var container = rootLayout.AddContainer();
            container.ParentLayoutParams.Row = row;
            container.ParentLayoutParams.Column = column;
            container.ParentLayoutParams.ColumnSpan = columnSpan;
            container.LayoutId = layoutId;
        }
    }
}
