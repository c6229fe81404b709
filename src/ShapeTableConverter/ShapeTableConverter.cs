/*
 * Converts a Nastran PCH file or a MeScope project into a shape table file. First it loads the
 * local coordinate systems from the measurement point library, and it uses an empty set if that
 * load fails. It then chooses an importer by the source path's extension, ignoring case, and saves
 * the table with the library path as its reference. For a project that holds several shape tables,
 * a modal selection dialog is shown during the conversion. The result is false when no table is
 * obtained or the save fails.
 */
using log4net;

using NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.ArtemiSuite.ShapeComparison.Views;
using NorleZo.MeasurementPointLibrary.Models;
using NorleZo.MeasurementPointLibrary.ThreeDModelImport.MeScope;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.StaticResources;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.UI;
using NorleZo.UI.Framework.Dialog;
using NorleZo.Xml;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter
{
    using System.Threading;

    public static class ShapeTableConverter
    {
        /// <summary>
        /// Receives localized, user-facing messages, while logger receives the English diagnostic
        /// ones.
        /// </summary>
        private static readonly ILog userLogger = LogManager.GetLogger(ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);
        private static readonly ILog logger = LogManager.GetLogger(typeof(ShapeTableConverter));

        /// <summary>
        /// A source whose extension is neither PCH nor MeScope leaves shapeTable null, and the
        /// method returns false without logging. The library path goes to TrySave exactly as given.
        /// </summary>
        public static bool ConvertAndSave(string sourcePath, string measPointLibPath, string saveToPath, Unit selectedInputUnit, CancellationToken cancelToken)
        {
            var localCoordinateSystems = loadLocalCoordinateSystems(measPointLibPath);

            IShapeTable shapeTable = null;
            if (sourcePath.EndsWith(FileTypes.Pch.Extension, StringComparison.OrdinalIgnoreCase))
            {
                shapeTable = NastranPchFileImporter.ImportShapes(sourcePath, localCoordinateSystems, selectedInputUnit, cancelToken);
                if (shapeTable is null)
                {
                    userLogger.Error(string.Format(ShapeComparison_Module_Strings.UserLogger_ShapeTableImportFailed, sourcePath));
                    logger.Error($"PCH Import from {sourcePath} failed");
                }
            }
            else if (sourcePath.EndsWith(FileTypes.MeScopeProject.Extension, StringComparison.OrdinalIgnoreCase))
            {
                shapeTable = readShapeTableFromMeScope(sourcePath, localCoordinateSystems);
            }

            if (shapeTable is null)
            {
                return false;
            }

            IStorageContext context = new FileStorageContext(saveToPath);
            return ShapeTableSerializer.TrySave(context, shapeTable, saveToPath, measPointLibPath);
        }

        /// <summary>
        /// Reads table 0 by default. When the project holds more than one table, the user picks one
        /// by name in a dialog that cannot be cancelled, and that name is mapped back to an index.
        /// </summary>
        private static IShapeTable readShapeTableFromMeScope(
            string projectFilePath,
            IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems)
        {
            var shapeTableIndex = 0;
            if (!MeScopeShapeTableReader.OpenProject(projectFilePath))
            {
                return null;
            }

            // No message is logged when OpenProject fails, only when the project has no shapes.
            if (MeScopeLinkWrapper.GetNumberOfShapes() < 1)
            {
                userLogger.Error(string.Format(ShapeComparison_Module_Strings.UserLogger_MeScopeImport_NoShapeTables, projectFilePath));
                logger.Error($"File {projectFilePath} does not contain any Shape Tables");
                return null;
            }

            if (MeScopeLinkWrapper.GetNumberOfShapes() > 1)
            {
                var shapeSelectionDialogViewModel = new MeScopeShapeSelectionViewModel(MeScopeLinkWrapper.GetShapeNames());

                userLogger.Warn(ShapeComparison_Module_Strings.UserLogger_MeScope_MultipleShapeTablesFound);

                DialogService.ShowDialog(
                    ShapeComparison_Module_Strings.Title_MeScopeShapeTableSelection,
                    new DialogRequestInfo("MeScopeShapeSelection", shapeSelectionDialogViewModel),
                    () => new MeScopeShapeSelectionControl(),
                    null,
                    DialogConfiguration.Builder()
                        .WithDefaultSize(275, 300)
                        .WithMinSize(150, 200)
                        .WithCancelAllowed(false)
                        .Build());

                shapeTableIndex = MeScopeLinkWrapper.GetShapeIndex(shapeSelectionDialogViewModel.SelectedShapeName);
            }

            // The bool returned by TryRead is not checked; the method returns whatever it left in
            // its out parameter.
            MeScopeShapeTableReader.TryRead(shapeTableIndex, localCoordinateSystems, out var shapeTable);
            return shapeTable;
        }

        /// <summary>
        /// Any exception is logged and replaced by an empty dictionary, so the conversion goes on
        /// without local coordinate systems.
        /// </summary>
        private static IReadOnlyDictionary<int, Matrix3D> loadLocalCoordinateSystems(string measPointLibPath)
        {
            try
            {
                return MeasPointLibrarySerialization.DeserializeLocalCoordinateSystems(measPointLibPath);
            }
            catch (Exception ex)
            {
                logger.Error($"Could not load {measPointLibPath}", ex);
                return new Dictionary<int, Matrix3D>();
            }
        }
    }
}
