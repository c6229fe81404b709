/*
 * Pairs a shape table with its measurement point library, both loaded from one file path. Create
 * loads the table with one of two loaders chosen by extension and takes the library path recorded
 * in it. It then deserializes that library and only then calls the private constructor, which
 * indexes the skeleton's point positions by number. A missing file, a table load that reports
 * failure or a library that cannot be loaded yields null instead of an analyzer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.MeasurementPointLibrary.Models;
using NorleZo.MeasuringSetup.Sensors;
using NorleZo.Shape;
using NorleZo.StaticResources;
using NorleZo.StructuralAnalysis.ODS;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.ThreeDModel;
using NorleZo.Xml;
using log4net;

namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
    public sealed class ShapeAnalyzer
    {
        private static readonly ILog logger = LogManager.GetLogger("ShapeAnalyzer");
        private static readonly ILog userLogger = LogManager.GetLogger(ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);

        private readonly IMeasPointLibrary measPointLibrary;

        /// <summary>
        /// An unrecognised extension also ends in null: loadShapeTable returns true with a null
        /// library path, File.Exists(null) is false, and so loadMeasPointLib fails.
        /// </summary>
        public static ShapeAnalyzer Create(string shapeTablePath, CancellationToken cancellationToken, IStorageContext context = null)
        {
                return loadShapeTable(shapeTablePath, out var shapeTable, out var measPointLibPath, context)
                    ? create(shapeTable, measPointLibPath, shapeTablePath, cancellationToken)
                    : null;
        }

        private static ShapeAnalyzer create(
            IShapeTable shapeTable,
            string measPointLibPath,
            string sourcePath,
            CancellationToken cancellationToken)
        {
            if (!loadMeasPointLib(measPointLibPath, cancellationToken, out var measPointLibrary)) return null;

            // A library without positioned points is only warned about, in the class logger and
            // the user logger, and it still produces an analyzer.
            if (!measPointLibrary.MeasurablePoints.Any(mp => mp.HasPosition()))
            {
                logger.Warn(
                    $"MeasurementPointLibrary at {measPointLibPath} does not contain points with positions.");
                userLogger.Warn(
                    string.Format(ShapeComparison_Module_Strings.Descr_UserLogger_EmptyMeasPointLib,
                        Path.GetFileName(measPointLibPath)));
            }

            return new ShapeAnalyzer(shapeTable, measPointLibrary, sourcePath);
        }

        private ShapeAnalyzer(IShapeTable shapeTable,
            IMeasPointLibrary measPointLibrary,
            string sourcePath)
        {
            this.measPointLibrary = measPointLibrary;
            this.ShapeTable = shapeTable;
            this.SourcePath = sourcePath;

            // Positions come from the skeleton model's points, not from the library list checked
            // in create; with no skeleton the map is empty. Duplicate point numbers make
            // ToDictionary throw.
            this.Points = measPointLibrary.ThreeDSkeletonModel?
                              .MeasurablePoints.ToDictionary(p => p.GetNumber(), p => p.GetPosition())
                          ?? new System.Collections.Generic.Dictionary<int, Vector3D>(0);
        }

        public System.Collections.Generic.Dictionary<int, Vector3D> Points { get; }

        public string SourcePath { get; }

        public IShapeTable ShapeTable { get; }

        public ThreeDModel.ThreeDModel ThreeDModel => measPointLibrary.ThreeDModel;

        public ThreeDSkeleton ThreeDSkeleton => measPointLibrary.ThreeDSkeletonModel;

        private static bool loadShapeTable(string shapeTablePath, out IShapeTable shapeTable,
            out string measPointLibPath, IStorageContext context = null)
        {
            shapeTable = null;
            measPointLibPath = null;

            if (!File.Exists(shapeTablePath))
            {
                logger.Error($"File {shapeTablePath} does not exist.");
                return false;
            }

            // Without a supplied context, one is created for the table's own path and handed to
            // the serializer.
            if (context == null) context = new FileStorageContext(shapeTablePath);

            // The extension tests ignore case; a path matching neither type returns true with both
            // outputs still null.
            if (shapeTablePath.EndsWith(FileTypes.ShapeTable.Extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!ShapeTableSerializer.TryLoad(shapeTablePath, out shapeTable, out measPointLibPath, context))
                    return false;
            }
            else if (shapeTablePath.EndsWith(FileTypes.OperatingDeflectionShape.Extension,
                         StringComparison.OrdinalIgnoreCase))
            {
                // Both outputs were set to null above, which the ref parameters require before
                // this call.
                if (!ODSSerializer.TryLoadShapeTable(shapeTablePath, ref shapeTable, ref measPointLibPath, context))
                    return false;
            }

            return true;
        }

        private static bool loadMeasPointLib(string measPointLibPath, CancellationToken cancellationToken,
            out IMeasPointLibrary measPointLibrary)
        {
            try
            {
                // A missing or null path gives null without throwing. Any exception from
                // deserialization is logged and reported as false with a null library.
                measPointLibrary = File.Exists(measPointLibPath)
                    ? MeasPointLibrarySerialization.DeserializeToImmutable(measPointLibPath, cancellationToken)
                    : null;

                return measPointLibrary != null;
            }
            catch (Exception ex)
            {
                logger.Error($"Error while loading Measurement Point Library from path {measPointLibPath}.", ex);
                measPointLibrary = null;

                return false;
            }
        }
    }
}
