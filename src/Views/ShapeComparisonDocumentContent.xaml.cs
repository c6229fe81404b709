/*
 * Hosts one shape comparison document and implements the host's contracts for documents, printing,
 * export, help, progress, persistence and undo. The constructors only record a file path, a
 * storage context, restore flags or up to two shape-table paths. Initialize then loads or creates
 * a ShapeComparisonManager on a background task and passes it through a one-shot subject to the
 * dispatcher. There the view model is built, bound to the control and wired to progress, naming,
 * busy and exportability streams. The print and export members clone the current presentation,
 * drop contents whose layout containers are absent from the root layout, and apply a page format.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NorleZo.ApplicationEnvironment;
using NorleZo.ApplicationFramework;
using NorleZo.ApplicationFramework.Commands;
using NorleZo.ApplicationFramework.UI.Wpf;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Module;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.Fundamentals;
using NorleZo.Fundamentals.Graphics;
using NorleZo.Globalization;
using NorleZo.Presentation;
using NorleZo.Presentation.Contract;
using NorleZo.Presentation.DataBinding;
using NorleZo.Presentation.Export;
using NorleZo.Presentation.UI;
using NorleZo.Presentation.UI.WPFLayoutRealizer;
using NorleZo.Reactive;
using NorleZo.Settings;
using NorleZo.StaticResources.UI;
using NorleZo.Fundamentals.Data;
using NorleZo.Xml;
using log4net;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace NorleZo.ArtemiSuite.ShapeComparison.Views
{
    /// <summary>
    ///   Interaction logic for ShapeComparisonDocumentContent.xaml
    /// </summary>
    public partial class ShapeComparisonDocumentContent : IDocument, IPrintable, IPowerPointExportable, IPdfExportable, IImageExportable, IHelpContext, IProgressProvider, IPersistenceProvider, IUndoProvider
    {
        #region diagnostics

        /// <summary>
        /// The user-facing logger takes its name from a resource string. Here it only records a
        /// failure to load a saved document.
        /// </summary>
        private static readonly ILog userLogger = LogManager.GetLogger(Properties.ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);

        #endregion

        #region imports

#pragma warning disable 649

        /// <summary>
        /// With AllowDefault the import stays null when nothing is exported. This history is passed
        /// on to the view model unchanged.
        /// </summary>
        [Import(AllowDefault = true)]
        private IRecentFileHistory recentFileHistory;

        /// <summary>
        /// Can stay null, so it is only called through a null-conditional access.
        /// </summary>
        [Import(AllowDefault = true)]
        private IRecentResults recentResults;

#pragma warning restore 649
        #endregion

        /// <summary>
        /// Collects the subscriptions and the persistence handler created in Initialize, so one
        /// Dispose in dispose releases them all.
        /// </summary>
        private readonly CompositeDisposable resources = new CompositeDisposable();
        /// <summary>
        /// Has no initial value. Listeners hear nothing until both analyzer state streams have
        /// produced a value.
        /// </summary>
        private readonly Subject<bool> exportableChanged = new Subject<bool>();

        /// <summary>
        /// Keeps the current name so that the DocumentName getter can read Value; the setter pushes
        /// each new name to subscribers.
        /// </summary>
        private readonly BehaviorSubject<string> documentNameChanged;

        /// <summary>
        /// A single instance is shared by the observable control and the view model.
        /// </summary>
        private readonly ObservableSelection observableSelection = new ObservableSelection();
        private readonly string documentFilePath;
        private readonly IStorageContext context;
        private readonly bool restoreAsNew;
        /// <summary>
        /// Used only when the manager arrives: if restoreAsNew is set, the file link is cleared and
        /// this flag is passed to ClearFile.
        /// </summary>
        private readonly bool shouldBeDirty;

        private ShapeComparisonViewModel shapeComparisonViewModel;
        private ShapeComparisonManager shapeComparisonManager;
        private ObservableControl observableControl;
        private ShapeComparisonPersistenceHandler persistenceHandler;

        /// <summary>
        /// Set only by the constructor that takes a path list. Read after the manager arrives to
        /// pick the compare mode.
        /// </summary>
        private readonly string shapeTableASourcePath;
        private readonly string shapeTableBSourcePath;

        #region construction and destruction

        /// <summary>
        /// Every other constructor chains to this one, so each document gets its own undo service,
        /// progress monitor and name subject.
        /// </summary>
        public ShapeComparisonDocumentContent(string documentName)
        {
            InitializeComponent();

            UndoService = new UndoService();
            documentFilePath = null;
            documentNameChanged = new BehaviorSubject<string>(documentName);
            Progress = new ProgressMonitor();
            context = null;
            restoreAsNew = false;
            shouldBeDirty = false;
        }

        public ShapeComparisonDocumentContent(string documentName, string documentFilePath) : this(documentName)
        {
            this.documentFilePath = documentFilePath;
        }

        /// <summary>
        /// Used when restoring: the context is handed to the loader, and the two flags are handled
        /// after loading.
        /// </summary>
        public ShapeComparisonDocumentContent(string documentName, string documentFilePath, IStorageContext context, bool restoreAsNew, bool shouldBeDirty) : this(documentName, documentFilePath)
        {
            this.context = context;
            this.restoreAsNew = restoreAsNew;
            this.shouldBeDirty = shouldBeDirty;
        }

        /// <summary>
        /// An empty list leaves both paths null and one path fills only A. With more paths, only
        /// the first two are used, so ["x", "y", "z"] gives A = x and B = y.
        /// </summary>
        public ShapeComparisonDocumentContent(string documentName, IEnumerable<string> shapeTableSourcePaths) : this(documentName)
        {
            var paths = shapeTableSourcePaths.ToList();
            if (!paths.Any())
            {
                return;
            }

            if (paths.Count == 1)
            {
                shapeTableASourcePath = paths[0];
            }
            else
            {
                shapeTableASourcePath = paths[0];
                shapeTableBSourcePath = paths[1];
            }
        }

        #endregion     

        #region publics

        public ShapeComparisonManager ShapeComparisonManager => shapeComparisonManager;

        #endregion

        #region IDocument impl

        public string Id { get; set; }

        public string FactoryId => Properties.ShapeComparison_Module_Strings.dnt_ShapeComparison_FactoryId;

        public string DocumentName
        {
            get => documentNameChanged.Value;
            set => documentNameChanged.OnNext(value);
        }

        public IObservable<string> DocumentNameChanged => documentNameChanged.AsObservable();

        public System.Windows.Media.ImageSource Image16 => ImageSources.ShapeComparison_16;

        public FrameworkElement View => this;

        /// <summary>
        /// Must run before printing, exporting or closing, because those members use objects that
        /// are only created here or in the dispatcher callback.
        /// </summary>
        public void Initialize()
        {
            var managerCreated = new Subject<ShapeComparisonManager>();

            observableControl = new ObservableControl(observableSelection, ShapeComparisonControl);

            // The handler saves through the save delegate and reads the name live. It joins
            // resources only once the manager exists.
            persistenceHandler = new ShapeComparisonPersistenceHandler(save, documentFilePath, () => DocumentName, UndoService);

            // The subscription is made before the task starts so the manager cannot be published
            // before anyone listens; as one of the resources it is dropped if the document closes
            // before the manager arrives.
            resources.Add(managerCreated
                .Take(1)
                .ObserveOnDispatcher()
                .Subscribe(manager =>
                {
                    // Take(1) already limits handling to the first manager; completing the subject
                    // ends the stream, since no second manager is ever produced.
                    managerCreated.OnCompleted();

                    shapeComparisonManager = manager;

                    // The view model reads the document name through a delegate, so later renames
                    // are seen without passing the name again.
                    shapeComparisonViewModel = new ShapeComparisonViewModel(shapeComparisonManager, ModalWindowHost, recentFileHistory, UndoService, HelpTopicID, () => documentNameChanged.Value, observableSelection);
                    ShapeComparisonControl.DataContext = shapeComparisonViewModel;

                    resources.Add(persistenceHandler);
                    resources.Add(shapeComparisonViewModel.AnimationVideoExporter.VideoExportedObservable.Subscribe(filePath =>
                    {
                        recentResults?.AddFiles(DocumentName, filePath);
                    }));

                    // Progress mode is set only when a video export starts, not when it stops.
                    resources.Add(shapeComparisonViewModel.AnimationVideoExporter.IsExportRunningObservable.Where(isRunning => isRunning).Subscribe(_ => initializeProgress()));

                    resources.Add(shapeComparisonViewModel.AnimationVideoExporter.ExportProgressObservable.Subscribe(reportProgress));

                    // The document is renamed to the file part of the new path, for example
                    // "C:\a\b.sc" becomes "b.sc".
                    resources.Add(persistenceHandler.FilePathChanged.Subscribe(n => DocumentName = Path.GetFileName(n)));

                    // Moves onto the dispatcher before touching BusyIndicator, a WPF element.
                    resources.Add(shapeComparisonViewModel.ShowBusyOverlayObservable.ObserveOnDispatcher().Subscribe(isBusy => BusyIndicator.IsBusy = isBusy));

                    // CombineLatest waits until both analyzer states have produced a value. The
                    // document counts as exportable while either state is non-null, and
                    // DistinctUntilChanged sends only the changes between true and false.
                    resources.Add(shapeComparisonManager.AnalyzerAState.CombineLatest(shapeComparisonManager.AnalyzerBState, (a, b) => a != null || b != null)
                                                        .DistinctUntilChanged()
                                                        .Subscribe(value => exportableChanged.OnNext(value)));

                    if (restoreAsNew)
                    {
                        persistenceHandler.ClearFile(shouldBeDirty);
                    }

                    // show the whole control when it is ready to be shown , see also ShapeComparisonControl.xaml 
                    shapeComparisonViewModel.ShowPresentation();

                    // Two paths select Dual mode and only A selects Single. With neither, the view
                    // model keeps its own compare mode.
                    if (shapeTableASourcePath != null && shapeTableBSourcePath != null)
                    {
                        shapeComparisonViewModel.CompareMode = Miscellaneous.CompareMode.Dual;
                        shapeComparisonViewModel.ShapeTableASourcePath = shapeTableASourcePath;
                        shapeComparisonViewModel.ShapeTableBSourcePath = shapeTableBSourcePath;
                    }
                    else if (shapeTableASourcePath != null)
                    {
                        shapeComparisonViewModel.CompareMode = Miscellaneous.CompareMode.Single;
                        shapeComparisonViewModel.ShapeTableASourcePath = shapeTableASourcePath;
                    }
                }));

            // initialize ShapeComparisonManager in the background
            Task.Run(() =>
            {
                // A manager that TryLoad leaves non-null is used even when the load failed. If no
                // file path was given, or the result is null, a new empty manager is created
                // instead.
                ShapeComparisonManager manager = null;

                if (documentFilePath != null && !ShapeComparisonSerializer.TryLoad(documentFilePath, out manager, context))
                {
                    userLogger.Error(string.Format(Properties.ShapeComparison_Module_Strings.Descr_UserLogger_Load_Error, documentFilePath));
                }

                if (manager == null)
                {
                    manager = new ShapeComparisonManager();
                }

                // Sent from a thread-pool thread. The subscriber above switches to the dispatcher
                // before it touches UI state.
                managerCreated.OnNext(manager);
            });
        }

        public void OnActivated()
        {

        }

        /// <summary>
        /// Closing before the manager arrives disposes what Initialize has made so far.
        /// </summary>
        public void OnClosed()
        {
            dispose();
        }

        public void OnClosing(ref bool cancel)
        {

        }

        public void OnOpened()
        {

        }

        public void OnDeactivated()
        {

        }

        public void OnDisplayed()
        {

        }

        public void OnHidden()
        {

        }

        #endregion

        #region IPrintable impl

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public IObservable Observable => observableControl;

        void IPrintable.Print()
        {
            // Printing works on a clone, so removing contents and changing the layout never alter
            // the presentation on screen.
            var exportData = clonePresentationForExport();
            var bindingService = new NullBindingService();
            var printer = new PresentationPrinter();
            printer.Print(exportData.Presentation, bindingService, exportData.PresenterIntegration);
        }

        #endregion

        #region IExportable impls

        /// <summary>
        /// The export size depends on a global setting. CanvasSize uses the presenter canvas,
        /// FixedExportResolution uses the stored size, and A4 uses the view model's padded page
        /// format. Any other value throws.
        /// </summary>
        public System.Windows.Size Size
        {
            get
            {
                switch (BitmapExportSettings.Default.PageSizeMode)
                {
                    case ImageExportSizeMode.CanvasSize:
                        var presenterViewModel = shapeComparisonViewModel.PresenterViewModel;
                        return new System.Windows.Size(presenterViewModel.CanvasWidth, presenterViewModel.CanvasHeight);
                    case ImageExportSizeMode.FixedExportResolution:
                        return BitmapExportSettings.Default.PageFixedSize;
                    case ImageExportSizeMode.A4:
                        return shapeComparisonViewModel.PageFormat.PaddedSize();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        ExportData IPowerPointExportable.Presentation => clonePresentationForExport();

        ExportData IPdfExportable.Presentation => clonePresentationForExport();

        /// <summary>
        /// Image export builds its page format from Size, so the size mode setting also decides the
        /// page laid out for the image.
        /// </summary>
        ExportData IImageExportable.Presentation => clonePresentationForExport(PageFormat.FromSize(Size));

        /// <summary>
        /// The document is always exported as one page.
        /// </summary>
        int IExportable.CurrentPageNumber => 1;

        int IExportable.TotalNumberOfPages => 1;

        /// <summary>
        /// Drops the extension, so "b.sc" gives "b".
        /// </summary>
        string IExportable.Name => Path.GetFileNameWithoutExtension(DocumentName);

        /// <summary>
        /// Reads the manager directly, so it is false while the manager has not been created, and
        /// true once either analyzer is set.
        /// </summary>
        bool IExportable.Exportable => shapeComparisonManager?.AnalyzerA != null || shapeComparisonManager?.AnalyzerB != null;

        IObservable<bool> IExportable.ExportableChanged => exportableChanged.AsObservable();

        #endregion

        #region IHelpContext

        public OnlineHelpTopic HelpTopicID => OnlineHelpTopic.ShapeComparisonDocument;

        #endregion

        #region IProgressProvider impl

        public ICommandProgress Progress { get; }

        #endregion

        #region IPersistenceProvider impl

        public IPersistenceHandler PersistenceHandler => persistenceHandler;

        #endregion

        #region IUndoProvider impl

        public IUndoService UndoService { get; }

        #endregion

        #region privates

        /// <summary>
        /// When no page format is given, the view model's current page format is used.
        /// </summary>
        private ExportData clonePresentationForExport(PageFormat pageFormat = null)
        {
            var presentation = shapeComparisonViewModel.Presentation.Clone() as IPresentation<IPresentationPage>;
            var pageFormatToApply = pageFormat ?? shapeComparisonViewModel.PageFormat;

            // ReSharper disable once PossibleNullReferenceException
            foreach (var page in presentation.PresentationPages)
            {
                // Only the direct children of the root layout that are grid-layout containers
                // count as visible; their LayoutIds form the keep list.
                var visibleContainerIds = page?.RootLayout.Children.OfType<LayoutedContainer<GridLayoutParams>>().Select(c => c.LayoutId).ToList();
                // Contents whose LayoutId is not on the keep list are removed. The ToList snapshot
                // lets RemoveContent run without changing the sequence being enumerated.
                page?.Contents.OfType<NorleZo.Presentation.Contents.Content>().Where(content => !visibleContainerIds.Contains(content.LayoutId)).ToList().ForEach(c => page.RemoveContent(c));
            }

            applyPageFormatToPresentation(presentation, pageFormatToApply);

            // IsBindableOverride returns false for every item, so the exported clone is not bound
            // to live data.
            return new ExportData(presentation, new PresentationBindings { IsBindableOverride = _ => false }, shapeComparisonViewModel.PresenterIntegration);
        }

        /// <summary>
        /// Every page gets the same format and is then laid out again by one shared WpfLayouter.
        /// </summary>
        private static void applyPageFormatToPresentation(IPresentation<IPresentationPage> presentation, PageFormat pageFormat)
        {
            var wpfLayouter = new WpfLayouter();
            foreach (var page in presentation.PresentationPages)
            {
                page.PageFormat = pageFormat;
                page.RealizeLayout(wpfLayouter);
            }
        }

        /// <summary>
        /// Calls observableControl without a null check, so it depends on Initialize having created
        /// that control.
        /// </summary>
        private void dispose()
        {
            resources.Dispose();
            ShapeComparisonControl.Dispose();
            shapeComparisonViewModel?.Dispose();
            observableControl.Dispose();
        }

        /// <summary>
        /// A partly filled bar, strictly between 0 and 100, allows cancelling; 0 or 100 gives an
        /// indefinite bar. For example, 40 gives CanBeCanceled and 0 gives Indefinite.
        /// </summary>
        private void initializeProgress()
        {
            Progress.Mode = (Progress.PercentCompleted < 100 && Progress.PercentCompleted > 0) ? ProgressMode.CanBeCanceled : ProgressMode.Indefinite;
        }

        /// <summary>
        /// The percentage is rounded up, so 99.2 is reported as 100 and the mode changes to
        /// Neutral.
        /// </summary>
        private void reportProgress(double percentage)
        {
            ((IProgressReporting)Progress).ReportProgress((int)Math.Ceiling(percentage));
            if (Progress.PercentCompleted >= 100)
            {
                Progress.Mode = ProgressMode.Neutral;
            }
        }

        /// <summary>
        /// Returns false without writing anything while the manager does not exist yet.
        /// </summary>
        private bool save(string targetFilePath)
        {
            return shapeComparisonManager != null && ShapeComparisonSerializer.TrySave(shapeComparisonManager, targetFilePath);
        }

        #endregion
    }
}
