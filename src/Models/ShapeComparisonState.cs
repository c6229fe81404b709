/*
 * Holds the settings and data flags of a two-table shape comparison as BehaviorSubjects, so each
 * property has a synchronous current value and a stream that replays it to new subscribers. Two
 * analyzer streams, A and B, feed handlers that record whether each table has shapes and
 * measurement points, then signal AnalyzerChangedObservable. The instance also carries the
 * CouplingManager, which its Dispose disposes, and it passes page format access through unchanged.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.Presentation;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    public class ShapeComparisonState
    {
        private readonly BehaviorSubject<CompareMode> compareMode;
        private readonly BehaviorSubject<MacMode> macMode;
        private readonly BehaviorSubject<double> groupThreshold;
        private readonly BehaviorSubject<bool> visualizeGroupThreshold;
        private readonly BehaviorSubject<bool> tableAHasData;
        private readonly BehaviorSubject<bool> tableBHasData;
        private readonly BehaviorSubject<bool> showGroupView;
        private readonly Subject<Unit> analyzerChanged;
        
        private readonly IDisposable subscriptions;

        /// <summary>
        /// These are plain fields with no stream of their own; read them after
        /// AnalyzerChangedObservable fires, since the handlers set them just before that signal.
        /// </summary>
        public bool AnalyzerAHasMeasPoints = false;
        public bool AnalyzerBHasMeasPoints = false;

        public ShapeComparisonState(CompareMode compareMode, MacMode macMode, double groupThreshold, bool showGroupView, bool visualizeGroupThreshold, CouplingManager couplingManager, IObservable<ShapeAnalyzer> analyzerAState, IObservable<ShapeAnalyzer> analyzerBState, IObservable<PageFormat> pageFormatObservable, Action<PageFormat> setPageFormat)
        {
            this.compareMode = new BehaviorSubject<CompareMode>(compareMode);
            this.macMode = new BehaviorSubject<MacMode>(macMode);
            this.groupThreshold = new BehaviorSubject<double>(groupThreshold);
            this.analyzerChanged = new Subject<Unit>();
            this.visualizeGroupThreshold = new BehaviorSubject<bool>(visualizeGroupThreshold);
            this.CouplingManager = couplingManager;
            this.PageFormatObservable = pageFormatObservable;
            this.SetPageFormat = setPageFormat;
            this.showGroupView = new BehaviorSubject<bool>(showGroupView);
            
            // Both start false until a non-null analyzer arrives.
            this.tableAHasData = new BehaviorSubject<bool>(false);
            this.tableBHasData = new BehaviorSubject<bool>(false);
            
            var disposables = new CompositeDisposable();
            // SkipWhile drops only leading nulls. Once an analyzer has arrived, a later null does
            // reach the handler, which then reports no shapes and no measurement points.
            disposables.Add(analyzerAState.SkipWhile(analyzer => analyzer == null).Subscribe(onAnalyzerAChanged));
            disposables.Add(analyzerBState.SkipWhile(analyzer => analyzer == null).Subscribe(onAnalyzerBChanged));
            this.subscriptions = disposables;
        }

        /// <summary>
        /// The subscriptions are disposed first, so analyzer handlers can no longer emit into
        /// subjects that are being completed. Then the coupling manager is disposed, and four of
        /// the streams are completed so their subscribers see the end.
        /// </summary>
        public void Dispose()
        {
            this.subscriptions?.Dispose();
            this.CouplingManager.Dispose();
            this.compareMode.OnCompleted();
            this.macMode.OnCompleted();
            this.analyzerChanged.OnCompleted();
            this.groupThreshold.OnCompleted();
        }
        
        public IObservable<CompareMode> CompareModeState => this.compareMode.AsObservable();
        public IObservable<MacMode> MacModeState => this.macMode.AsObservable();
        public IObservable<double> GroupThresholdState => this.groupThreshold.AsObservable();
        
        public IObservable<bool> TableAHasDataState => this.tableAHasData.AsObservable();
        public IObservable<bool> TableBHasDataState => this.tableBHasData.AsObservable();
        
        public IObservable<bool> ShowGroupViewState => this.showGroupView.AsObservable();
        
        public IObservable<bool> VisualizeGroupThresholdState => this.visualizeGroupThreshold.AsObservable();

        public IObservable<Unit> AnalyzerChangedObservable => this.analyzerChanged.AsObservable();

        public CompareMode CompareMode
        {
            get => this.compareMode.Value;
            set
            {
                // Equal values are ignored, so subscribers see only real changes; MacMode and
                // ShowGroupView follow the same rule.
                if (CompareMode == value) return;
                this.compareMode.OnNext(value);
            }
        }

        public MacMode MacMode
        {
            get => this.macMode.Value;
            set
            {
                if (MacMode == value) return;
                this.macMode.OnNext(value);
            }
        }
        
        public double GroupThreshold
        {
            get => this.groupThreshold.Value;
            set
            {
                // Clamps to [0, 1], then ignores differences below 1e-6. For example, 1.4 becomes
                // 1.0 and emits nothing if the threshold is already 1.0, and 0.5000001 set against
                // 0.5 is dropped.
                var tmp = value;
                if (tmp < 0.0) tmp = 0.0;
                else if (tmp > 1.0) tmp = 1.0;
                if (Math.Abs(GroupThreshold - tmp) < 1e-6) return;
                this.groupThreshold.OnNext(tmp);
            }
        }
        
        public bool VisualizeGroupThreshold 
        { 
            get => this.visualizeGroupThreshold.Value;
            // Unlike the other setters, this one emits on every assignment, including an unchanged
            // value.
            set => this.visualizeGroupThreshold.OnNext(value);
        }

        public CouplingManager CouplingManager { get; }

        public bool TableAHasData => this.tableAHasData.Value;

        public bool TableBHasData => this.tableBHasData.Value;

        public bool ShowGroupView
        {
            get => this.showGroupView.Value;
            set
            {
                if(value == ShowGroupView) return;
                this.showGroupView.OnNext(value);
            }
        }

        public IObservable<PageFormat> PageFormatObservable { get; }

        public Action<PageFormat> SetPageFormat { get; }

        private void onAnalyzerAChanged(ShapeAnalyzer analyzer)
        {
            // The table flag emits first and analyzerChanged last, so listeners of the change
            // signal see both the table flag and the measurement point flag already updated. A
            // null analyzer clears both flags.
            this.tableAHasData.OnNext(analyzer?.ShapeTable.Shapes.Any() ?? false);
            this.AnalyzerAHasMeasPoints = analyzer?.Points.Any() ?? false;
            this.analyzerChanged.OnNext(Unit.Default);
        }

        private void onAnalyzerBChanged(ShapeAnalyzer analyzer)
        {
            this.tableBHasData.OnNext(analyzer?.ShapeTable.Shapes.Any() ?? false);
            this.AnalyzerBHasMeasPoints = analyzer?.Points.Any() ?? false;
            this.analyzerChanged.OnNext(Unit.Default);
        }
    }
}
