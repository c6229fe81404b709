using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media.Media3D;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Fundamentals;
using NorleZo.MeasurementPointLibrary.Miscellaneous;
using NorleZo.Quantities;
using NorleZo.Shape;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.ThreeDModel;
using ComplexDouble = NorleZo.Fundamentals.Data.ComplexDouble;

namespace NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter
{
    using Shape = NorleZo.StructuralAnalysis.Shape.Shape;

    /// <summary>
    /// Import the Nastran PCH File.
    /// </summary>
    public static class NastranPchFileImporter
    {
        private static readonly ILog logger = LogManager.GetLogger("NastranPchFileImporter");
        private static readonly ILog userLogger = LogManager.GetLogger(ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);

        /// <summary>
        /// This captures the two parts of a parenthesised complex eigenvalue, split at the comma.
        /// </summary>
        private static readonly RegexParser<double, double> parseComplexEigenvalue = new RegexParser<double, double>("\\$EIGENVALUE.*?\\((.+?)\\,(.*?)\\)");
        /// <summary>
        /// This captures the point id followed by the first three numbers written in
        /// mantissa-E-exponent form on a grid ('G') line. Values in other notation, such as 0.0, do
        /// not count toward the three.
        /// </summary>
        private static readonly RegexParser<int, double, double, double> parsePointIDandMeasurementData = new RegexParser<int, double, double, double>(".*?(\\d+)\\s+G.*?(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)");
        /// <summary>
        /// The same for a complex grid line: the point id followed by the real and imaginary parts
        /// of X, Y and Z, in that order.
        /// </summary>
        private static readonly RegexParser<int, double, double, double, double, double, double> parsePointIDandComplexMeasurementData = new RegexParser<int, double, double, double, double, double, double>(".*?(\\d+)\\s+G.*?(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)\\s+(.*?\\d+\\.\\d+E[+-]\\d+)");
        /// <summary>
        /// This captures everything between the '=' and the word MODE as the real eigenvalue.
        /// </summary>
        private static readonly RegexParser<double> parseRealEigenvalue = new RegexParser<double>("\\$EIGENVALUE[ =]*(.+) *MODE");

        private enum States
        {
            Idle,
            Eigenvector,
            RealOutput,
            ComplexOutput
        }

        private static readonly Regex eigenvectorRegex = new Regex("\\$EIGENVECTOR", RegexOptions.IgnoreCase);
        private static readonly Func<string, bool> isEigenvectorBlock = s => eigenvectorRegex.IsMatch(s);

        private static readonly Regex titleRegex = new Regex("\\$TITLE", RegexOptions.IgnoreCase);
        private static readonly Func<string, bool> isNewBlock = s => titleRegex.IsMatch(s);

        /// <summary>
        /// Unlike the $TITLE and $EIGENVECTOR patterns, the two output-header patterns are
        /// case-sensitive.
        /// </summary>
        private static readonly Regex realOutputRegex = new Regex("\\$REAL OUTPUT");
        private static readonly Func<string, bool> isRealOutput = s => realOutputRegex.IsMatch(s);

        private static readonly Regex complexOutputRegex = new Regex("\\$REAL-IMAGINARY OUTPUT");
        private static readonly Func<string, bool> isComplexOutput = s => complexOutputRegex.IsMatch(s);

        /// <summary>
        /// Main Function to import the shape
        /// file specified in the parameter pchFilePath
        /// </summary>
        /// <param name="pchFilePath">Nastran PCH file path.</param>
        /// <param name="localCoordinateSystems">Local coordinate systems per point id.</param>
        /// <param name="selectedInputUnit">input unit of the imported data.</param>
        /// <param name="cancelToken">Cancellation Token</param>
        public static IShapeTable ImportShapes(string pchFilePath, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, Unit selectedInputUnit, CancellationToken cancelToken)
        {
            return loadShapeTableFromPchFile(pchFilePath, localCoordinateSystems, selectedInputUnit, cancelToken);
        }

        /// <summary>
        /// Method which than does the logic of importing the pch file to Shape Table.
        /// </summary>
        /// <param name="pchFilePath">Pch File Path</param>
        /// <param name="localCoordinateSystems">Local coordinate systems per point id.</param>
        /// <param name="unit">input unit of the imported data.</param>
        /// <param name="cancelToken">Cancellation Token </param>
        /// <returns>IShape Table</returns>
        private static ShapeTable loadShapeTableFromPchFile(string pchFilePath, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, Unit unit, CancellationToken cancelToken)
        {
            var loadedShapeTable = new ShapeTable();

            // Every shape in this table shares this length quantity, expressed in the unit the
            // user picked.
            var quantity = StaticQuantities.Length.Clone(unit);

            StreamReader streamReader = null;

            var state = States.Idle;

            try
            {
                streamReader = File.OpenText(pchFilePath);

                // This is a line-driven state machine: Idle waits for $EIGENVECTOR. Eigenvector
                // waits for the real or complex output header, and any other line keeps it
                // waiting. Each output state then hands the reader to a block parser and returns
                // to Idle.
                while (!streamReader.EndOfStream)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    var currentLine = streamReader.ReadLine();

                    switch (state)
                    {
                        case States.Idle:
                        {
                            state = isEigenvectorBlock(currentLine) ? States.Eigenvector : States.Idle;
                            break;
                        }

                        case States.Eigenvector:
                        {
                            if (isRealOutput(currentLine))
                            {
                                state = States.RealOutput;
                            }
                            else if (isComplexOutput(currentLine))
                            {
                                state = States.ComplexOutput;
                            }
                            else
                            {
                                state = States.Eigenvector;
                            }
                            break;
                        }

                        // The parser starts reading at the line after the one that switched the
                        // state. The header line itself is never passed to it.
                        case States.RealOutput:
                        {
                            loadedShapeTable.AddShape(readRealEigenvectorBlock(streamReader, quantity, localCoordinateSystems, cancelToken));
                            state = States.Idle;
                            break;
                        }

                        case States.ComplexOutput:
                        {
                            loadedShapeTable.AddShape(readComplexEigenvectorBlock(streamReader, quantity, localCoordinateSystems, cancelToken));
                            state = States.Idle;
                            break;
                        }
                    }
                }
                loadedShapeTable.SetName(pchFilePath);
                return loadedShapeTable;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (NotSupportedPchFileException e)
            {
                logger.Error("Not supported PCH file", e);
                userLogger.Error(ShapeComparison_Module_Strings.Descr_UserLogger_NotSupportedPCHFile);
            }
            catch (Exception e)
            {
                logger.Error("Importing PCH Failed", e);
                userLogger.Error(ShapeComparison_Module_Strings.Descr_UserLogger_ImportPchFailed);
            }
            finally
            {
                // The reader is closed on every path, including cancellation and the swallowed
                // errors.
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
            // This is reached only after a logged failure. The returned table may be empty or hold
            // only the shapes read before the error.
            return loadedShapeTable;
        }

        private class NotSupportedPchFileException : Exception
        {
            public NotSupportedPchFileException()
            {
            }
        }

        /// <summary>
        /// A real shape (mode shape) is represented in a PCH file as described in the following:
        /// 
        /// each node is represented in its own block. Therefore each block is similar to:
        /// 
        /// $EIGENVALUE =  5.065199E+03   MODE =  7
        /// $TITLE   =
        /// $SUBTITLE=
        /// $LABEL   =
        /// $REAL OUTPUT 
        /// $SUBCASE ID =  0
        /// $DISPLACEMENT VECTOR
        ///      101       G       -1.00071164E+00 1.59676134E+00 -1.02428479E+00 0 1
        ///      102       G       -1.16649450E+00 1.86106336E+00 -1.19391465E+00 0 2
        ///      103       G        7.31019213E-02 1.22355915E-01 7.75348693E-02 0 3
        ///      104       G       -1.00071335E+00 1.59676397E+00 -1.02428579E+00 0 4
        /// 
        /// After the header line $REAL OUTPUT the dispalcement vector lines $DISPLACEMENT VECTOR
        /// </summary>
        /// <param name="sr">stream reader.</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="localCoordinateSystems">Local coordinate systems per point id.</param>
        /// <param name="cancelToken">Cancellation Token</param>
        /// <returns>Returns the shape read from the block.</returns>
        private static IShape readRealEigenvectorBlock(StreamReader sr, Quantity quantity, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, CancellationToken cancelToken)
        {
            Shape shape = null;

            var currentLine = sr.ReadLine();

            // The block ends at the next $TITLE line or at end of file. The $TITLE line is
            // consumed here, so the caller's loop resumes on the line after it.
            while (currentLine != null && !isNewBlock(currentLine))
            {
                cancelToken.ThrowIfCancellationRequested();

                if (parseRealEigenvalue.Parse(currentLine))
                {
                    // The eigenvalue is read as the squared angular frequency, so f = sqrt(|λ|) /
                    // 2π. For example, λ = 5.065199E+03 gives sqrt ≈ 71.17 rad/s, which is ≈ 11.33
                    // Hz. Abs keeps a slightly negative eigenvalue from producing NaN, at the cost
                    // of its sign.
                    shape = new Shape(0, Math.Sqrt(Math.Abs(parseRealEigenvalue.Value1)) / (2 * Math.PI), quantity);
                }
                else if (shape != null && parsePointIDandMeasurementData.Parse(currentLine))
                {
                    var actualPointId = parsePointIDandMeasurementData.Value1;

                    var amplitude = new Amplitudes((ComplexDouble)parsePointIDandMeasurementData.Value2,
                                                   (ComplexDouble)parsePointIDandMeasurementData.Value3,
                                                   (ComplexDouble)parsePointIDandMeasurementData.Value4);

                    // Points without an entry in the dictionary keep their amplitudes as read.
                    // Points with an entry are transformed by their local matrix.
                    var transformedAmplitude = localCoordinateSystems.ContainsKey(actualPointId) ? amplitude.Transform(localCoordinateSystems[actualPointId]) : amplitude;
                    shape.AddAmplitudes(actualPointId, transformedAmplitude);
                }

                currentLine = sr.ReadLine();
            }

            // A block that ends without a recognised eigenvalue line has nowhere to store its
            // point lines. Raising the exception here makes the whole import stop and report the
            // file as unsupported.
            if (shape == null)
            {
                throw new NotSupportedPchFileException();
            }

            return shape;
        }

        /// <summary>
        /// A complex shape (complex mode shape) is represented in a PCH file as described in the following:
        /// 
        /// each node is represented in its own block. Therefore each block is similar to:
        /// 
        /// $EIGENVALUE = (-4.706713E-08,-4.702131E-08) MODE =  1
        /// $TITLE   =
        /// $SUBTITLE=
        /// $LABEL   =
        /// $REAL-IMAGINARY OUTPUT 
        /// $SUBCASE ID =  0
        /// $DISPLACEMENT VECTOR
        ///      101       G        2.73489988E-01   -0.00000000E+00    2.73163408E-01   -0.00000000E+00    9.73919374E-01   -0.00000000E+00 0.0             0.0             0.0             1
        /// 
        /// After the header line $REAL-IMAGINARY OUTPUT the dispalcement vector lines $DISPLACEMENT VECTOR
        /// </summary>
        /// <param name="sr">stream reader</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="localCoordinateSystems">Local coordinate systems per point id.</param>
        /// <param name="cancelToken">Cancellation Token</param>
        /// <returns>Returns the shape read from the block.</returns>
        private static IShape readComplexEigenvectorBlock(StreamReader sr, Quantity quantity, IReadOnlyDictionary<int, Matrix3D> localCoordinateSystems, CancellationToken cancelToken)
        {
            Shape shape = null;

            var currentLine = sr.ReadLine();

            while (currentLine != null && !isNewBlock(currentLine))
            {
                cancelToken.ThrowIfCancellationRequested();

                if (parseComplexEigenvalue.Parse(currentLine))
                {
                    // The real part of the eigenvalue is passed through unchanged. Only the
                    // imaginary part is divided by 2π, so (-4.706713E-08,-4.702131E-08) yields ≈
                    // -7.48E-09 as the second argument.
                    shape = new Shape(parseComplexEigenvalue.Value1, parseComplexEigenvalue.Value2 / (2 * Math.PI), quantity);
                }
                else if (shape != null && parsePointIDandComplexMeasurementData.Parse(currentLine))
                {
                    var actualPointId = parsePointIDandComplexMeasurementData.Value1;

                    var amplitude = new Amplitudes(new ComplexDouble(parsePointIDandComplexMeasurementData.Value2, parsePointIDandComplexMeasurementData.Value3),
                                                   new ComplexDouble(parsePointIDandComplexMeasurementData.Value4, parsePointIDandComplexMeasurementData.Value5),
                                                   new ComplexDouble(parsePointIDandComplexMeasurementData.Value6, parsePointIDandComplexMeasurementData.Value7));

                    var transformedAmplitude = localCoordinateSystems.ContainsKey(actualPointId) ? amplitude.Transform(localCoordinateSystems[actualPointId]) : amplitude;
                    shape.AddAmplitudes(actualPointId, transformedAmplitude);
                }

                currentLine = sr.ReadLine();
            }

            // This has the same rule as the real reader: no eigenvalue line in the block means the
            // file is reported as not supported.
            if (shape == null)
            {
                throw new NotSupportedPchFileException();
            }

            return shape;
        }
    }
}
