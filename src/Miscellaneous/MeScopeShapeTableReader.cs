/*
 * Imports mode shape tables from a running MEscope instance through MeScopeLinkWrapper and turns
 * them into shape tables. OpenProject must succeed first, because TryRead reads by table index
 * from whichever project MEscope has open. TryRead gets the raw shape data and passes it to
 * convertShapeData. convertShapeData builds one shape per MEscope shape. For every measurement
 * point it collects X, Y and Z complex amplitudes, optionally rotated into a local coordinate
 * system. Any exception during reading or conversion is turned into a false result rather than
 * passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Fundamentals;
using NorleZo.Fundamentals.Data;
using NorleZo.MeasurementPointLibrary.ThreeDModelImport.MeScope;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.ThreeDModel;
using NorleZo.UI.Framework.Dialog;
using MEscopeInterface.MEscopeTypes;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public static class MeScopeShapeTableReader
    {
        /// <summary>
        /// Returns true only when the open MEscope project is exactly projectFilePath, compared as
        /// case-sensitive strings. If another project is already open, the user is asked to close
        /// it and false is returned.
        /// </summary>
        public static bool OpenProject(string projectFilePath)
        {
            // MEscope is started before any query, because every later call goes through the link.
            MeScopeLinkWrapper.StartMeScope();

            // Open project if no other project is open 
            if (!MeScopeLinkWrapper.HasOpenProject())
            {
                // A project that is already open is never replaced, so a different open project
                // leads to the message box below.
                MeScopeLinkWrapper.OpenProject(projectFilePath);
            }

            // An empty or whitespace file name means opening failed or nothing is loaded.
            if (string.IsNullOrWhiteSpace(MeScopeLinkWrapper.GetOpenProjectFileName()))
            {
                return false;
            }

            // Check if the loaded project is the correct one (MeScope only supports one project at a time)
            if (MeScopeLinkWrapper.GetOpenProjectFileName() != projectFilePath)
            {
                DialogService.ShowMessageBox(
                    ShapeComparison_Module_Strings.Msg_MeScopeImport_CloseMeScopeProject,
                    ShapeComparison_Module_Strings.Title_MessageBox_CloseMeScopeProject,
                    MessageBoxButton.OK, 
                    MessageBoxImage.Asterisk);

                // The path mismatch is reported to the user, so callers only need to act on the
                // false result.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with shapeTable set to null if reading or converting throws, for example
        /// on an unknown DOF direction. Building the ShapeTable afterwards is outside the try, so
        /// exceptions there are not caught.
        /// </summary>
        public static bool TryRead(int shapeTableIndex, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, out IShapeTable shapeTable)
        {
            IEnumerable<IShape> shapes;
            string tableName;

            try
            {
                convertShapeData(
                    MeScopeLinkWrapper.ReadShapeTable(shapeTableIndex),
                    localCoordinateSystems,
                    out shapes,
                    out tableName);
            }
            catch
            {
                shapeTable = null;
                return false;
            }

            var shapeTableData = new ShapeTable();
            // Shapes are added in MEscope's shape order, so table row i matches MEscope shape i.
            shapes.ToList().ForEach(shapeTableData.AddShape);

            // The name is the MEscope label, which may be null when the DOF list is not empty.
            shapeTableData.SetName(tableName);

            shapeTable = shapeTableData;
            return true;
        }

        /// <summary>
        /// Produces one Shape per entry of shapeData.ShapeList and fills it from the matching row
        /// of shapeData.Data. Each row is indexed by DOF position, so Data[i][k] is shape i's value
        /// at DOFList[k].
        /// </summary>
        private static void convertShapeData(ShapeData shapeData, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, out IEnumerable<IShape> shapes, out string tableName)
        {
            // Without DOFs there is nothing to size units or points from, so an empty shape list
            // and a non-null name are returned.
            if (shapeData.DOFList.IsEmpty())
            {
                shapes = Enumerable.Empty<IShape>();
                tableName = shapeData.Label ?? string.Empty;
                return;
            }

            // Domain and unit are taken from the first DOF only and applied to every shape, so
            // mixed-unit DOF lists all get the first DOF's unit.
            var domain = (shapeData.DOFList.First().IsPower ? QuantityDomain.Power : QuantityDomain.Acceleration);
            var unitString = shapeData.DOFList.First().MeasurementUnits;

            var meshShapes = new List<StructuralAnalysis.Shape.Shape>();
            foreach (var shape in shapeData.ShapeList)
            {
                // Each shape carries its MEscope damping and ordinate plus the first quantity the
                // factory offers for that unit and domain.
                var newShape = new StructuralAnalysis.Shape.Shape(shape.ShapeDamping, shape.ShapeOrdinate,
                    QuantityFactory.GetQuantitiesWithCertainUnit(UnitFactory.Create(unitString), domain, Context.Empty).First());
                meshShapes.Add(newShape);
            }

            for (var shapeIndex = 0; shapeIndex < meshShapes.Count; shapeIndex++)
            {
                // Maps each DOF's position in DOFList, which is its column in the data row, to the
                // DOF, then groups by roving point. Example: DOFs [1X, 1Y, 2Z] give point 1 with
                // columns 0 and 1, and point 2 with column 2.
                var groupedPerPoint = shapeData.DOFList
                    .ToDictionary(s => Array.IndexOf(shapeData.DOFList, s), s => s)
                    .GroupBy(d => d.Value.DegreesOfFreedom.RovingDOF.PointNumber);

                foreach (var pointGroup in groupedPerPoint)
                {
                    // A direction that no DOF of this point supplies stays null in the resulting
                    // Amplitudes.
                    Fundamentals.Data.ComplexDouble? x = null;
                    Fundamentals.Data.ComplexDouble? y = null;
                    Fundamentals.Data.ComplexDouble? z = null;
                    // The MEscope point number, cast to int, is the key for both the local
                    // coordinate system and the shape's amplitudes.
                    var pointNumber = (int)pointGroup.Key;

                    foreach (var dofEntry in pointGroup)
                    {
                        // Row shapeIndex of Data holds this shape's complex values for all DOFs.
                        var shapeValue = shapeData.Data[shapeIndex];
                        switch (dofEntry.Value.DegreesOfFreedom.RovingDOF.Direction)
                        {
                            case DOFDirection.X:
                                x = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                break;
                            case DOFDirection.Y:
                                y = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                break;
                            case DOFDirection.Z:
                                z = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                break;
                            // A rotational DOF goes into the matching translational slot with its
                            // phase shifted by π, which negates it: 2∠0.3 becomes 2∠(0.3+π). If a
                            // point has both X and XRot, whichever comes later in the group
                            // overwrites the other.
                            case DOFDirection.XRot:
                                var tempXRot = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                tempXRot.PhaseRad += Math.PI;
                                x = tempXRot;
                                break;
                            case DOFDirection.YRot:
                                var tempYRot = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                tempYRot.PhaseRad += Math.PI;
                                y = tempYRot;
                                break;
                            case DOFDirection.ZRot:
                                var tempZRot = new Fundamentals.Data.ComplexDouble(shapeValue[dofEntry.Key].Real,
                                    shapeValue[dofEntry.Key].Imaginary);
                                tempZRot.PhaseRad += Math.PI;
                                z = tempZRot;
                                break;
                            // Non-spatial and rotated-axis directions add no amplitude and are
                            // skipped.
                            case DOFDirection.Time:
                                break;
                            case DOFDirection.Temperature:
                                break;
                            case DOFDirection.Pressure:
                                break;
                            case DOFDirection.None:
                                break;
                            case DOFDirection.Rot90CCW:
                                break;
                            case DOFDirection.Rot180CCW:
                                break;
                            case DOFDirection.Rot270CCW:
                                break;
                            default:
                                // An unlisted direction aborts the conversion, and TryRead then
                                // returns false.
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    var amplitudes = new Amplitudes(x, y, z);
                    // Points with an entry in localCoordinateSystems have their amplitudes
                    // transformed by that matrix. All other points keep MEscope's values
                    // unchanged.
                    var meshGeoAmplitudes = localCoordinateSystems.ContainsKey(pointNumber) ? amplitudes.Transform(localCoordinateSystems[pointNumber]) : amplitudes;

                    meshShapes[shapeIndex].AddAmplitudes(pointNumber, meshGeoAmplitudes);
                }
            }

            shapes = meshShapes;
            tableName = shapeData.Label;
        }
    }
}
