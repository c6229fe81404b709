/*
 * Manages the saving of one shape comparison project. The actual writing is left to a save
 * callback, while this class keeps track of the target file path and reports success or failure.
 * It raises Saving and Saved around each write attempt and announces path changes. It also passes
 * on the undo service's dirty state as an observable. Dispose ends the subscription to the undo
 * service, so it should be called when the document closes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.StaticResources;
using NorleZo.UI.Framework.Dialog;
using log4net;

namespace NorleZo.ArtemiSuite.ShapeComparison.Module
{
    internal class ShapeComparisonPersistenceHandler : IPersistenceHandler, IDisposable
    {
        #region Fields & Properties
        public static readonly int CurrentVersion = 1;
        public static readonly string SerializationId = "ShapeComparison";

        private static readonly ILog logger = LogManager.GetLogger(typeof(ShapeComparisonPersistenceHandler));

        /// <summary>
        /// The subjects are exposed only through AsObservable, so subscribers can read events but
        /// cannot push values into them.
        /// </summary>
        private readonly Subject<Unit> saving = new Subject<Unit>();
        private readonly Subject<Unit> saved = new Subject<Unit>();
        private readonly Subject<string> filePathChanged = new Subject<string>();
        private readonly Subject<bool> dirtyStateChanged = new Subject<bool>();
        private readonly Func<string, bool> save;
        private readonly Func<string> getDocumentName;
        private readonly IUndoService undoService;
        private readonly IDisposable disposable;
        private string filePath;

        public IObservable<Unit> Saving => saving.AsObservable();
        public IObservable<Unit> Saved => saved.AsObservable();
        public IObservable<string> FilePathChanged => filePathChanged.AsObservable();
        public IObservable<bool> DirtyStateChanged => dirtyStateChanged.AsObservable();
        public string ContentName => getDocumentName();
        public bool HasFile => !string.IsNullOrEmpty(filePath);

        /// <summary>
        /// Dirty state is not stored here; it is read from the undo service each time.
        /// </summary>
        public bool IsDirty => undoService.IsDirty;
        public string FilePath
        {
            get => filePath;
            // Every assignment through this setter raises FilePathChanged, even when the value is
            // unchanged.
            private set
            {
                filePath = value;
                filePathChanged.OnNext(value);
            }
        }
        #endregion

        #region Construction and destruction
        public ShapeComparisonPersistenceHandler(Func<string, bool> save, string filePath, Func<string> getDocumentName, IUndoService undoService)
        {
            this.save = save;
            this.filePath = filePath;
            this.getDocumentName = getDocumentName;
            this.undoService = undoService;

            // Each undo dirty notification re-reads IsDirty instead of using the payload; the
            // subscription is kept so Dispose can end it.
            this.disposable = undoService.DirtyStateChanged
                .Subscribe(_ => dirtyStateChanged.OnNext(IsDirty));
        }
        #endregion

        #region Public functions
        public void Dispose()
        {
            disposable.Dispose();
        }

        public bool Save()
        {
            // A null or empty path sends the save through the dialog.
            if (!HasFile)
                return SaveAs();

            return internalSaveToFile(filePath);
        }

        public bool SaveAs()
        {
            var targetFilePath = DialogService.ShowSaveFileDialog(Properties.ShapeComparison_Module_Strings.Title_SaveDialog, FileTypes.ShapeComparison.Filter, null, ContentName, FileTypes.ShapeComparison.Extension);
            // If the dialog is cancelled, no write is attempted and neither Saving nor Saved is
            // raised.
            return !string.IsNullOrEmpty(targetFilePath) && internalSaveToFile(targetFilePath);
        }

        public bool SaveAs(string filePathWithoutExtension)
        {
            // The caller passes a path without an extension; the project extension is appended
            // here.
            return internalSaveToFile(filePathWithoutExtension + FileTypes.ShapeComparison.Extension);
        }

        public void ClearFile(bool shouldBeDirty)
        {
            // Writing the field directly leaves FilePathChanged silent. True marks the document
            // dirty, while false clears the undo history and resets its dirty state.
            filePath = string.Empty;
            if (shouldBeDirty)
                undoService.SetDirty();
            else
            {
                undoService.Clear();
                undoService.Reset();
            }
        }

        #endregion

        #region Private functions

        private bool internalSaveToFile(string targetFilePath)
        {
            try
            {
                saving.OnNext(Unit.Default);
                var result = save(targetFilePath);
                // If the callback reports failure, the path and the dirty state are left as they
                // were.
                if (!result)
                    return false;

                // The path is updated, and the dirty state reset, only after a successful write.
                FilePath = targetFilePath;
                undoService.Reset();
                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result.
                logger.Error("Saving Shape Comparison Project '" + targetFilePath + "' failed", e);
                return false;
            }
            finally
            {
                // Saved is raised after every attempt, whether it succeeded, failed or threw, so
                // each Saving has a matching Saved.
                saved.OnNext(Unit.Default);
            }
        }
        #endregion
    }
}
