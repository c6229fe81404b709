/*
 * Saves a shape comparison document into a workbook and restores it from there, in one of two
 * ways: as an include, which saves the document to the workbook's own location with the files it
 * depends on, or as a reference, which records only its existing file path. GetAvailableIncludes
 * offers the source file of analyzer A and of analyzer B, plus every file each source refers to,
 * with ids and names prefixed "A" or "B". Once those includes have new paths, PersistAsInclude
 * groups them by prefix and lets WorkbookExternalFilesExportStrategy rewrite the copied sources so
 * they point at the copied dependencies. Only then does it save the comparison file itself. Both
 * persist methods write the same versioned memento. Both restore methods return null for a memento
 * whose version is newer than CurrentVersion.
 */
using NorleZo.ApplicationFramework.UI.Wpf.Infrastructure.Documents;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.ArtemiSuite.ShapeComparison.Views;
using NorleZo.Globalization;
using NorleZo.StaticResources;
using NorleZo.StaticResources.UI;
using NorleZo.StructuralAnalysis.Common;
using NorleZo.StructuralAnalysis.ODS;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace NorleZo.ArtemiSuite.ShapeComparison.Module
{
    public sealed class ShapeComparisonWorkbookDocumentPersister : IWorkbookDocumentPersister
    {
        /// <summary>
        /// Shared helper that lists the files an analyzer source refers to, and later rewrites the
        /// copied source so it points at the new copies of those files.
        /// </summary>
        private readonly WorkbookExternalFilesExportStrategy strategy = new WorkbookExternalFilesExportStrategy();

        /// <summary>
        /// Written into every memento; a restore accepts this version and anything lower.
        /// </summary>
        public static readonly int CurrentVersion = 1;

        #region IWorkbookDocumentPersister

        /// <summary>
        /// Each analyzer contributes only when it exists and has a source path. A source whose
        /// extension is neither the ODS nor the shape table extension adds nothing, because Equals
        /// compares ordinally and is case-sensitive.
        /// </summary>
        public IEnumerable<AvailableInclude> GetAvailableIncludes(IDocument document)
        {
            if (!(document is ShapeComparisonDocumentContent shapeComparisonDocumentContent))
            {
                throw new InvalidOperationException("ShapeComparisonWorkbookDocumentPersister must only be used with documents of type ShapeComparisonDocumentContent!");
            }

            var shapeComparisonManager = shapeComparisonDocumentContent.ShapeComparisonManager;
            var includes = new List<AvailableInclude>();

            string sourcePathA = shapeComparisonManager.AnalyzerA?.SourcePath;
            if (sourcePathA != null)
            {
                var extensionA = Path.GetExtension(sourcePathA);
                if (extensionA.Equals(FileTypes.OperatingDeflectionShape.Extension))
                {
                    // The id "SourcePathAnalyzerA" is what PersistAsInclude and
                    // UpdateExternalIncludes look up to find the new copy of this source.
                    includes.Add(new AvailableInclude(
                                     "SourcePathAnalyzerA",
                                     new IncludeName("A", Path.GetFileName(sourcePathA)),
                                     sourcePathA,
                                     ImageSources.OperatingDeflectionShape_16));
                    // The dependent entries carry the same "A" name prefix, so PersistAsInclude
                    // can group them with this source entry.
                    includes.AddRange(strategy.GetOdsExternalIncludes("A", sourcePathA));
                }
                else if (extensionA.Equals(FileTypes.ShapeTable.Extension))
                {
                    includes.Add(new AvailableInclude(
                                     "SourcePathAnalyzerA",
                                     new IncludeName("A", Path.GetFileName(sourcePathA)),
                                     sourcePathA,
                                     ImageSources.ShapeTable_16));
                    includes.AddRange(strategy.GetShapeTableExternalIncludes("A", sourcePathA));
                }
            }

            // Same steps as for analyzer A, with prefix "B" and id "SourcePathAnalyzerB".
            string sourcePathB = shapeComparisonManager.AnalyzerB?.SourcePath;
            if (sourcePathB != null)
            {
                var extensionB = Path.GetExtension(sourcePathB);
                if (extensionB.Equals(FileTypes.OperatingDeflectionShape.Extension))
                {
                    includes.Add(new AvailableInclude(
                                     "SourcePathAnalyzerB",
                                     new IncludeName("B", Path.GetFileName(sourcePathB)),
                                     sourcePathB,
                                     ImageSources.OperatingDeflectionShape_16));
                    includes.AddRange(strategy.GetOdsExternalIncludes("B", sourcePathB));
                }
                else if (extensionB.Equals(FileTypes.ShapeTable.Extension))
                {
                    includes.Add(new AvailableInclude(
                                     "SourcePathAnalyzerB",
                                     new IncludeName("B", Path.GetFileName(sourcePathB)),
                                     sourcePathB,
                                     ImageSources.ShapeTable_16));
                    includes.AddRange(strategy.GetShapeTableExternalIncludes("B", sourcePathB));
                }
            }

            return includes;
        }

        /// <summary>
        /// Include is offered only when the document already has a file on disk; an unsaved
        /// document can only be referenced.
        /// </summary>
        public IEnumerable<WorkbookDocumentPersistenceMode> GetAvailablePersistenceModes(IDocument document)
        {
            if (!(document is ShapeComparisonDocumentContent shapeComparisonDocumentContent))
            {
                throw new InvalidOperationException("ShapeComparisonWorkbookDocumentPersister must only be used with documents of type ShapeComparisonDocumentContent!");
            }

            if (shapeComparisonDocumentContent.PersistenceHandler.HasFile)
            {
                return new[]
                {
                    WorkbookDocumentPersistenceMode.Include,
                    WorkbookDocumentPersistenceMode.Reference
                };
            }

            return new[]
            {
                WorkbookDocumentPersistenceMode.Reference
            };
        }

        public PersistenceInfo PersistAsInclude(
            IDocument document,
            IWorkbookDocumentContext documentContext,
            IEnumerable<RealizedInclude> realizedIncludes)
        {
            if (!(document is ShapeComparisonDocumentContent shapeComparisonDocumentContent))
            {
                throw new InvalidOperationException("ShapeComparisonWorkbookDocumentPersister must only be used with documents of type ShapeComparisonDocumentContent!");
            }

            string documentName = shapeComparisonDocumentContent.DocumentName;
            // Appends the comparison extension only when it is missing. For example, "Beam"
            // becomes "Beam" plus the extension, while a name that already ends with it is left
            // unchanged.
            var filename = documentName.EndsWith(FileTypes.ShapeComparison.Extension) ? documentName : documentName + FileTypes.ShapeComparison.Extension;
            var filePath = documentContext.GetFilePath(filename);
            var context = new FileStorageContext(filePath, documentContext.WorkbookContext);

            List<RealizedInclude> realizedIncludesList = realizedIncludes.ToList();

            // The source paths are stored relative to the new comparison file, so the included
            // files can be found wherever the workbook ends up.
            string sourcePathAnalyzerA = context.GetRelativeFilePath(realizedIncludesList.FirstOrDefault(i => i.Include.Id.Equals("SourcePathAnalyzerA"))?.NewPath);
            string sourcePathAnalyzerB = context.GetRelativeFilePath(realizedIncludesList.FirstOrDefault(i => i.Include.Id.Equals("SourcePathAnalyzerB"))?.NewPath);

            // The filter is on the include name's prefix, not the include id. It therefore picks
            // up the "SourcePathAnalyzerA" entry too, which UpdateExternalIncludes needs in order
            // to find the copied source.
            var externalIncludesA = realizedIncludesList.Where(r => r.Include.Name.Id.StartsWith("A")).ToList();
            if (externalIncludesA.Any())
            {
                this.strategy.UpdateExternalIncludes(documentContext, "A", externalIncludesA);
            }

            var externalIncludesB = realizedIncludesList.Where(r => r.Include.Name.Id.StartsWith("B")).ToList();
            if (externalIncludesB.Any())
            {
                this.strategy.UpdateExternalIncludes(documentContext, "B", externalIncludesB);
            }

            // The referenced files must already be rewritten above so that this document points at
            // updated copies. A failed save is reported instead of a memento for a missing file.
            if (!ShapeComparisonSerializer.TrySave(shapeComparisonDocumentContent.ShapeComparisonManager, filePath, context, sourcePathAnalyzerA, sourcePathAnalyzerB))
            {
                throw new IOException(string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Save_Error, filePath));
            }

            // RestoreAsNew is true when the document had no file, so a restored copy is treated as
            // never saved; IsDirty carries over unsaved changes.
            var memento = new XElement("WorkbookMemento");
            memento.AddVersionAttribute(CurrentVersion);
            memento.AddStringToElement("DocumentName", document.DocumentName, false);
            memento.AddBoolToElement("RestoreAsNew", !shapeComparisonDocumentContent.PersistenceHandler.HasFile);
            memento.AddBoolToElement("IsDirty", shapeComparisonDocumentContent.PersistenceHandler.IsDirty);

            return new PersistenceInfo(filePath, memento);
        }

        /// <summary>
        /// Copies and rewrites nothing; the memento points at the document's current file path.
        /// </summary>
        public PersistenceInfo PersistAsReference(IDocument document)
        {
            if (!(document is ShapeComparisonDocumentContent shapeComparisonDocumentContent))
            {
                throw new InvalidOperationException("ShapeComparisonWorkbookDocumentPersister must only be used with documents of type ShapeComparisonDocumentContent!");
            }

            var memento = new XElement("WorkbookMemento");
            memento.AddVersionAttribute(CurrentVersion);
            memento.AddStringToElement("DocumentName", document.DocumentName, false);
            memento.AddBoolToElement("RestoreAsNew", !shapeComparisonDocumentContent.PersistenceHandler.HasFile);
            memento.AddBoolToElement("IsDirty", shapeComparisonDocumentContent.PersistenceHandler.IsDirty);

            return new PersistenceInfo(shapeComparisonDocumentContent.PersistenceHandler.FilePath, memento);
        }

        /// <summary>
        /// Single() throws unless the info holds exactly one path. The storage context ties that
        /// path to the workbook, so the relative paths inside it resolve against the included
        /// copies.
        /// </summary>
        public IDocument RestoreFromInclude(PersistenceInfo info, IWorkbookDocumentContext documentContext)
        {
            if (info.Memento.GetVersionAttribute() > CurrentVersion)
            {
                return null;
            }

            string filePath = info.Paths.Single();
            string documentName = info.Memento.GetStringFromElement("DocumentName");
            bool restoreAsNew = info.Memento.GetBoolFromElement("RestoreAsNew");
            bool isDirty = info.Memento.GetBoolFromElement("IsDirty");

            var storageContext = new FileStorageContext(filePath, documentContext.WorkbookContext);

            return new ShapeComparisonDocumentContent(documentName, filePath, storageContext, restoreAsNew, isDirty);
        }

        /// <summary>
        /// Unlike RestoreFromInclude, this passes no storage context; the document is opened from
        /// its referenced path as it is.
        /// </summary>
        public IDocument RestoreFromReference(PersistenceInfo info)
        {
            if (info.Memento.GetVersionAttribute() > CurrentVersion)
            {
                return null;
            }

            string filePath = info.Paths.Single();
            string documentName = info.Memento.GetStringFromElement("DocumentName");
            bool restoreAsNew = info.Memento.GetBoolFromElement("RestoreAsNew");
            bool isDirty = info.Memento.GetBoolFromElement("IsDirty");

            return new ShapeComparisonDocumentContent(documentName, filePath, null, restoreAsNew, isDirty);
        }

        #endregion

        #region IFactory

        /// <summary>
        /// Identifies this persister as a factory.
        /// </summary>
        public string Id => ShapeComparison_Module_Strings.dnt_ShapeComparison_FactoryId;

        #endregion
    }

    /// <summary>
    /// Works per analyzer prefix: it builds the include entries for the files a source refers to,
    /// and after they have been copied it rewrites the copied source to point at the copies.
    /// </summary>
    internal sealed class WorkbookExternalFilesExportStrategy
    {
        /// <summary>
        /// The display names from the resources appear as the category in each include's name.
        /// </summary>
        private enum FileType
        {
            [DescriptionResource(nameof(ShapeComparison_Module_Strings.FileType_MeasurementPointLibrary), typeof(ShapeComparison_Module_Strings))]
            MeasurementPointLibrary,

            [DescriptionResource(nameof(ShapeComparison_Module_Strings.FileType_ShapeTable), typeof(ShapeComparison_Module_Strings))]
            ShapeTable,

            [DescriptionResource(nameof(ShapeComparison_Module_Strings.FileType_MeasurementFile), typeof(ShapeComparison_Module_Strings))]
            MeasurementFile
        }

        /// <summary>
        /// Each file the ODS serializer reports for the source becomes an AvailableInclude through
        /// create.
        /// </summary>
        public IEnumerable<AvailableInclude> GetOdsExternalIncludes(string analyzerPrefix, string sourcePath)
        {
            return ODSSerializer.GetIncludes(sourcePath).Select(include => this.create(analyzerPrefix, sourcePath, include));
        }

        public IEnumerable<AvailableInclude> GetShapeTableExternalIncludes(string analyzerPrefix, string sourcePath)
        {
            return ShapeTableSerializer.GetIncludes(sourcePath).Select(include => this.create(analyzerPrefix, sourcePath, include));
        }

        /// <summary>
        /// Returns without doing anything when the group has no "SourcePathAnalyzer" entry for this
        /// prefix. The copied source's extension chooses the rewrite, and any extension other than
        /// ODS or shape table throws NotSupportedException. Except removes the source entry, so
        /// only its dependencies are passed on.
        /// </summary>
        public void UpdateExternalIncludes(IWorkbookDocumentContext documentContext, string analyzerPrefix, IReadOnlyList<RealizedInclude> realizedIncludes)
        {
            RealizedInclude sourcePathInclude = realizedIncludes.FirstOrDefault(r => r.Include.Id.Equals("SourcePathAnalyzer" + analyzerPrefix));
            if (sourcePathInclude is null)
            {
                return;
            }

            // Relative paths inside the copied source are computed from the copy's location, not
            // the original's.
            var sourceContext = new FileStorageContext(sourcePathInclude.NewPath, documentContext.WorkbookContext);

            string extension = Path.GetExtension(sourcePathInclude.NewPath);
            if (extension.Equals(FileTypes.OperatingDeflectionShape.Extension))
            {
                this.updateOdsIncludes(sourceContext, sourcePathInclude, realizedIncludes.Except(new[] { sourcePathInclude }));
            }
            else if (extension.Equals(FileTypes.ShapeTable.Extension))
            {
                this.updateShapeTableIncludes(sourceContext, sourcePathInclude.NewPath, realizedIncludes.Except(new[] { sourcePathInclude }));
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The id is the prefix followed by the serializer's include id; for example, prefix "A"
        /// and id "Lib" give "ALib". The header names the source file, and the icon follows the
        /// extension of the dependency's old path.
        /// </summary>
        private AvailableInclude create(string analyzerPrefix, string sourcePath, Include include)
        {
            var includeId = analyzerPrefix + include.Id;
            var headerString = string.Format(ShapeComparison_Module_Strings.Label_ExternalIncludeFiles, Path.GetFileName(sourcePath));
            var fileName = Path.GetFileName(include.OldPath);
            (FileType fileType, BitmapImage fileTypeIcon) = getFileTypeAndImage(Path.GetExtension(include.OldPath));

            return new AvailableInclude(includeId, new IncludeName(analyzerPrefix, headerString, fileType.GetDisplayName(), fileName), include.OldPath, fileTypeIcon);
        }

        private void updateOdsIncludes(IStorageContext context, RealizedInclude odsInclude, IEnumerable<RealizedInclude> realizedIncludes)
        {
            // Each dependency keeps its id and old path, and its new path is made relative to the
            // copied ODS file.
            var includes = realizedIncludes.Select(r => new Include(r.Include.Id, r.Include.Path, context.GetRelativeFilePath(r.NewPath))).ToList();

            // When the serializer returns false, the failure is raised as an IOException naming
            // the copied ODS path.
            if (!ODSSerializer.UpdateExternalIncludes(context, odsInclude.Include.Path, odsInclude.NewPath, includes))
            {
                throw new IOException(string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Save_Error, odsInclude.NewPath));
            }
        }

        private void updateShapeTableIncludes(IStorageContext context, string shapeTablePath, IEnumerable<RealizedInclude> realizedIncludes)
        {
            // A failed load or save is reported, so the copied table is never overwritten with an
            // empty one nor left unrewritten in silence.
            if (!ShapeTableSerializer.TryLoad(shapeTablePath, out var shapeTable, out var oldReferencePath, context))
            {
                throw new IOException(string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Load_Error, shapeTablePath));
            }
            // Picks the realized include whose id ends with the library include id. When there is
            // none, the table keeps the library path it was loaded with.
            string newReferencePathFull = realizedIncludes.FirstOrDefault(i => i.Include.Id.EndsWith(ShapeTableSerializer.MeasPointLibraryPathIncludeId))?.NewPath;

            if (!ShapeTableSerializer.TrySave(context, shapeTable, shapeTablePath, context.GetRelativeFilePath(newReferencePathFull ?? oldReferencePath)))
            {
                throw new IOException(string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Save_Error, shapeTablePath));
            }
        }

       /// <summary>
       /// Any extension other than the library or shape table extension is treated as a measurement
       /// file, with its icon.
       /// </summary>
       private static (FileType fileType, BitmapImage fileTypeIcon) getFileTypeAndImage(string extension)
        {
            if (extension.Equals(FileTypes.MeasurementPointLibrary.Extension))
            {
                return (FileType.MeasurementPointLibrary, ImageSources.MeasurementPointLibrary_16);
            }

            if (extension.Equals(FileTypes.ShapeTable.Extension))
            {
                return (FileType.ShapeTable, ImageSources.ShapeTable_16);
            }

            return (FileType.MeasurementFile, ImageSources.HdfTimeData_16);
        }
    }
}
