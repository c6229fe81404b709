namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
	using NorleZo.ApplicationFramework.DataExchange;
	using NorleZo.ArtemiSuite.ShapeComparison.Properties;
	using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
	using NorleZo.Presentation.Contents;
	using NorleZo.Shape;
	using NorleZo.StaticResources;
	using NorleZo.UI.Framework;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;

	public static class Extensions
	{
		/// <summary>
		/// Fills each axis of a that is missing or exactly zero with the same axis from b, so
		/// earlier non-zero values win. Because the struct is copied, a is left unchanged.
		/// </summary>
		public static Amplitudes Merge(this Amplitudes a, Amplitudes b)
		{
			Amplitudes merge = a;

			if (!merge.X.HasValue || merge.X.Value == Fundamentals.Data.ComplexDouble.Zero)
			{
				merge.X = b.X;
			}

			if (!merge.Y.HasValue || merge.Y.Value == Fundamentals.Data.ComplexDouble.Zero)
			{
				merge.Y = b.Y;
			}

			if (!merge.Z.HasValue || merge.Z.Value == Fundamentals.Data.ComplexDouble.Zero)
			{
				merge.Z = b.Z;
			}

			return merge;
		}
	}

	/// <summary>
	/// Represents a mechanism for drag &amp; drop a Shape table file into the SC module.
	/// </summary>
	public sealed class ShapeTablePathReceiver : IItemsReceiver
	{
		private readonly ShapeComparisonViewModel shapeComparisonViewModel;

		private readonly bool isA;
		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeTablePathReceiver"/> class.
		/// </summary>
		/// <param name="shapeComparisonViewModel">The view model.</param>
		/// <param name="isA">true, if the drag &amp; drop affects Analyzer A's table; false otherwise.</param>
		public ShapeTablePathReceiver(ShapeComparisonViewModel shapeComparisonViewModel, bool isA)
		{
			this.shapeComparisonViewModel = shapeComparisonViewModel;
			this.isA = isA;
		}

		/// <summary>
		/// Determines whether this <see cref="IItemsReceiver" /> can process the specified source and intended location and <see cref="ExchangeMode" />.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="targetPosition">The intended location.</param>
		/// <param name="mode">The exchange mode that has been detected.</param>
		/// <returns>
		/// True if the <see cref="IItemsReceiver" /> supports the given configuration, false otherwise.
		/// </returns>
		public bool CanReceive(IItemsSource source, TargetPosition targetPosition, ExchangeMode mode)
		{
			// Only string payloads are accepted; Receive also uses only the first item.
			return source.IsOfType<string>();
		}

		/// <summary>
		/// Receives data from the specified source with the defined configuration defined by the selected <see cref="TargetPosition" /> and <see cref="ExchangeMode" />.
		/// </summary>
		/// <param name="source">The source of the items.</param>
		/// <param name="targetPosition">The intended target position.</param>
		/// <param name="mode">The exchange mode.</param>
		public void Receive(IItemsSource source, TargetPosition targetPosition, ExchangeMode mode)
		{
			// Empty sources and non-string first items are ignored silently.
			if (source.GetData().FirstOrDefault() is not string path)
			{
				return;
			}


			if (isA)
			{
				this.shapeComparisonViewModel.ShapeTableASourcePath = path;
			}
			else
			{
				this.shapeComparisonViewModel.ShapeTableBSourcePath = path;
			}

		}
	}

	/// <summary>
	/// Converter that maps CompareMode to ColumnSpan
	/// </summary>
	public class ModeToColumnSpanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is not CompareMode mode)
				mode = default(CompareMode);


			// Dual mode gives a span of 1 so both sides fit next to each other; any other value,
			// or a non-CompareMode input treated as the default, spans 2 columns.
			return mode.Equals(CompareMode.Dual) ? 1 : 2;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that calculates A-side visibility. Only if visible returns true!
	/// </summary>
	public class ASideVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// values[0] is never read; the result depends only on values[1] and values[2]. Anything
		/// that is not a true bool counts as false.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// identifies which Tab is active
			var isActiveTabA = values[1] as bool?;

			// identifies which Table has been loaded
			var isTableALoaded = values[2] as bool?;

			return ((isActiveTabA == true) && (isTableALoaded == true))
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that calculates B-side visibility.  Only if visible returns true!
	/// </summary>
	public class BSideVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// values[0] must box a CompareMode; anything else becomes null and never equals Single.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// identifies which compare mode is active
			var compMode = values[0] as CompareMode?;

			// identifies which Tab is active
			var isActiveTabA = values[1] as bool?;

			// identifies which Table has been loaded
			var isTableALoaded = values[2] as bool?;

			return (compMode.Equals(CompareMode.Single) || ((isActiveTabA == true) && (isTableALoaded == true)))
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that maps CompareMode to ColumnSpan
	/// </summary>
	public class ColumnSpanConverter : IMultiValueConverter
	{
		/// <summary>
		/// This returns 2 exactly when BSideVisibilityConverter collapses, so the remaining side
		/// widens when B is hidden.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// identifies which compare mode is active
			var compMode = values[0] as CompareMode?;

			// identifies which Tab is active
			var isActiveTabA = values[1] as bool?;

			// identifies which Table has been loaded
			var isTableALoaded = values[2] as bool?;

			return (compMode.Equals(CompareMode.Single) || ((isActiveTabA == true) && (isTableALoaded == true)))
				? 2
				: 1;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that maps SC state to column number
	/// </summary>
	public class ColumnBConverter : IMultiValueConverter
	{
		/// <summary>
		/// This returns column 0 only when all three inputs are true; otherwise it returns 1.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var isFirstFlagSet = values[0] as bool?;

			// identifies which Tab is active
			var isActiveTabA = values[1] as bool?;

			// identifies which Table has been loaded
			var isTableALoaded = values[2] as bool?;

			return ((isFirstFlagSet == true) && (isActiveTabA == true) && (isTableALoaded == true))
				? 0
				: 1;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that maps SC state to table B visibility.
	/// </summary>
	public class StateToTableBVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// The binding order differs from the other converters here: the tab flag is values[0] and
		/// the mode is values[1].
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// identifies which compare mode is active
			var compMode = values[1] as CompareMode?;

			// identifies which Tab is active
			var isActiveTabA = values[0] as bool?;

			// identifies which Table has been loaded
			var isTableALoaded = values[2] as bool?;

			return (isActiveTabA == true) || compMode.Equals(CompareMode.Single) || (isTableALoaded == true)
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// MultiValueConverter that calculates Zoom data visibility.
	/// </summary>
	public class ZoomDataLoadedToVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// Visible only while neither table is loaded; a null or non-bool input counts as not
		/// loaded.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// identifies if table A is loaded
			var isALoaded = values[0] as bool?;

			// identifies if table B is loaded
			var isBLoaded = values[1] as bool?;

			return (isALoaded == true) || (isBLoaded == true)
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public static class MacCalculator
	{
		/// <summary>
		/// Euclidean distance used by the kd-tree. It reads x.Length entries from both arrays, so y
		/// must be at least as long as x.
		/// </summary>
		private static readonly Func<double[], double[], double> l2Norm = (x, y) =>
		{
			double dist = 0;
			for (int i = 0; i < x.Length; i++)
			{
				dist += (x[i] - y[i]) * (x[i] - y[i]);
			}
			dist = Math.Sqrt(dist);
			return (dist);
		};
		/// <summary>
		/// Returns groups of A point IDs mapped to groups of B point IDs. Coincident points form
		/// one group, and a group is matched only when the nearest B point is within
		/// maxNeighborDistance (inclusive).
		/// </summary>
		public static IReadOnlyDictionary<List<int>, List<int>> CalcMatchingPointIdsOfPointClouds(IReadOnlyDictionary<int, System.Windows.Media.Media3D.Vector3D> pointCloudA, IReadOnlyDictionary<int, System.Windows.Media.Media3D.Vector3D> pointCloudB, double maxNeighborDistance)
		{
			Dictionary<List<int>, List<int>> matchingIDs = new Dictionary<List<int>, List<int>>();
			// The B tree is built once and reused both for merging B and for nearest-neighbour
			// lookups.
			var pointCloudBTree = createKdTree(pointCloudB);
			var mergedMeshPointsA = mergeRedundantPointsID(pointCloudA);
			var mergedMeshPointsB = mergeRedundantPointsID(pointCloudB, pointCloudBTree);

			var alreadyInvestigated = new HashSet<int>();

			foreach (var pointA in pointCloudA)
			{
				int pointAId = pointA.Key;
				var pointAPos = pointA.Value;

				// After one member of an A group has been handled, its coincident partners are
				// skipped, so each group is added only once.
				if (!alreadyInvestigated.Contains(pointAId))
				{
					(double[] neighborPos, int neighborId) = pointCloudBTree.NearestNeighbors(new double[] { pointAPos.X, pointAPos.Y, pointAPos.Z }, 1).First();

					var dist = getDistance(pointA.Value, neighborPos);
					var idsA = mergedMeshPointsA.FirstOrDefault(ids => ids.Contains(pointAId));
					// The group is marked as handled even if no match follows, so its other
					// members are not tried again.
					idsA?.ForEach(id => alreadyInvestigated.Add(id));

					if (dist <= maxNeighborDistance)
					{
						// The lists are copied with ToList, so dictionary keys have reference
						// identity. Lookups by an equal list would not find them.
						var keyA = idsA ?? new List<int>(1) { pointAId };
						var valueA = (mergedMeshPointsB.FirstOrDefault(ids => ids.Contains(neighborId))) ?? new List<int>(1) { neighborId };
						matchingIDs.Add(keyA.ToList(), valueA.ToList());
					}
				}

			}
			return matchingIDs;
		}

		public static IReadOnlyDictionary<List<int>, List<int>> CalcMatchingPointIdsWithinPointCloud(IReadOnlyDictionary<int, System.Windows.Media.Media3D.Vector3D> pointCloudA)
		{
			Dictionary<List<int>, List<int>> matchingIDs = new Dictionary<List<int>, List<int>>();
			var pointCloudATree = createKdTree(pointCloudA);
			// Each group of coincident points maps to itself, allowing the same MAC routine to
			// compare shapes within a single cloud.
			var mergedMeshPointsA = mergeRedundantPointsID(pointCloudA, pointCloudATree);

			foreach (var pointIds in mergedMeshPointsA)
			{
				var ids = pointIds.ToList();
				matchingIDs.Add(ids, ids);
			}

			return matchingIDs;
		}

		/// <summary>
		/// Computes |Σ a·conj(b)|² / (Σ|a|² · Σ|b|²) over the matched groups, using only axes
		/// present on both sides. For example, A=(1+0i), B=(2+0i) gives 4/(1·4)=1. If no axis pairs
		/// contribute, the result is 0/0 = NaN.
		/// </summary>
		public static double CalculateMac(NorleZo.Shape.IShape shapeA, NorleZo.Shape.IShape shapeB, IReadOnlyDictionary<List<int>, List<int>> matchingIDs)
		{
			double realTotAB = 0;
			double imagTotAB = 0;
			double totAtA = 0;
			double totAtB = 0;

			foreach (var idKvp in matchingIDs)
			{
				var idsA = idKvp.Key;
				var idsB = idKvp.Value;

				Amplitudes amplitudeA = default;
				Amplitudes amplitudeB = default;

				// The amplitudes of coincident IDs are merged so that each axis takes its first
				// non-zero value within the group; IDs missing from the shape are skipped.
				idsA.ForEach(id => amplitudeA = shapeA.Amplitudes.ContainsKey(id) ? amplitudeA.Merge(shapeA.Amplitudes[id]) : amplitudeA);
				idsB.ForEach(id => amplitudeB = shapeB.Amplitudes.ContainsKey(id) ? amplitudeB.Merge(shapeB.Amplitudes[id]) : amplitudeB);

				if ((amplitudeA.X != null) && (amplitudeB.X != null))
				{
					realTotAB += amplitudeA.X.Value.Real * amplitudeB.X.Value.Real + amplitudeA.X.Value.Imag * amplitudeB.X.Value.Imag;
					// Together with the real part, this forms the complex product conj(b)·a. Only
					// its magnitude is used, so its sign convention has no effect.
					imagTotAB += amplitudeA.X.Value.Imag * amplitudeB.X.Value.Real - amplitudeA.X.Value.Real * amplitudeB.X.Value.Imag;
					totAtA += Math.Pow(amplitudeA.X.Value.Real, 2) + Math.Pow(amplitudeA.X.Value.Imag, 2);
					totAtB += Math.Pow(amplitudeB.X.Value.Real, 2) + Math.Pow(amplitudeB.X.Value.Imag, 2);
				}
				if ((amplitudeA.Y != null) && (amplitudeB.Y != null))
				{
					realTotAB += amplitudeA.Y.Value.Real * amplitudeB.Y.Value.Real + amplitudeA.Y.Value.Imag * amplitudeB.Y.Value.Imag;
					imagTotAB += amplitudeA.Y.Value.Imag * amplitudeB.Y.Value.Real - amplitudeA.Y.Value.Real * amplitudeB.Y.Value.Imag;
					totAtA += Math.Pow(amplitudeA.Y.Value.Real, 2) + Math.Pow(amplitudeA.Y.Value.Imag, 2);
					totAtB += Math.Pow(amplitudeB.Y.Value.Real, 2) + Math.Pow(amplitudeB.Y.Value.Imag, 2);
				}
				if ((amplitudeA.Z != null) && (amplitudeB.Z != null))
				{
					realTotAB += amplitudeA.Z.Value.Real * amplitudeB.Z.Value.Real + amplitudeA.Z.Value.Imag * amplitudeB.Z.Value.Imag;
					imagTotAB += amplitudeA.Z.Value.Imag * amplitudeB.Z.Value.Real - amplitudeA.Z.Value.Real * amplitudeB.Z.Value.Imag;
					totAtA += Math.Pow(amplitudeA.Z.Value.Real, 2) + Math.Pow(amplitudeA.Z.Value.Imag, 2);
					totAtB += Math.Pow(amplitudeB.Z.Value.Real, 2) + Math.Pow(amplitudeB.Z.Value.Imag, 2);
				}
			}

			var totalABSquare = Math.Pow(realTotAB, 2) + Math.Pow(imagTotAB, 2);
			var totAtATimesTotAtB = totAtA * totAtB;
			return totalABSquare / totAtATimesTotAtB;
		}

		private static NorleZo.ThreeDModel.SDK.KDTree<double, int> createKdTree(IReadOnlyDictionary<int, System.Windows.Media.Media3D.Vector3D> originalPositions)
		{
			// Values and Keys of the same dictionary enumerate in matching order, so positions and
			// IDs stay aligned.
			double[][] positionsForTree = originalPositions.Values.Select(position => new double[] { position.X, position.Y, position.Z }).ToArray();
			int[] keysForTree = originalPositions.Keys.ToArray();
			return new NorleZo.ThreeDModel.SDK.KDTree<double, int>(3, positionsForTree, keysForTree, l2Norm);
		}

		private static double getDistance(System.Windows.Media.Media3D.Vector3D positionA, double[] positionB)
		{
			if (positionB.Length < 3)
			{
				// With too few coordinates the distance is MaxValue, so the point never passes the
				// distance threshold.
				return Double.MaxValue;
			}

			return Math.Sqrt((positionA.X - positionB[0]) * (positionA.X - positionB[0]) + (positionA.Y - positionB[1]) * (positionA.Y - positionB[1]) + (positionA.Z - positionB[2]) * (positionA.Z - positionB[2]));
		}

		private static HashSet<IEnumerable<int>> mergeRedundantPointsID(IReadOnlyDictionary<int, System.Windows.Media.Media3D.Vector3D> pointCloud , NorleZo.ThreeDModel.SDK.KDTree<double, int> kdTree = null)
		{
			if (kdTree == null)
			{
				kdTree = createKdTree(pointCloud);
			}

			HashSet<IEnumerable<int>> mergedMeshPoints = new HashSet<IEnumerable<int>>();
			var alreadyInvestigated = new HashSet<int>();

			foreach (var point in pointCloud)
			{
				if (!alreadyInvestigated.Contains(point.Key))
				{
					// A radius of 0 finds only points at exactly the same position, including the
					// query point itself.
					var foundPointIds = kdTree.RadialSearch(new double[] { point.Value.X, point.Value.Y, point.Value.Z }, 0, -1).Select(tuple => tuple.Item2).ToList();
					foundPointIds.ForEach(id => alreadyInvestigated.Add(id));
					// Lists are compared by reference in this set, so the HashSet does not merge
					// equal groups; the alreadyInvestigated check keeps them from being
					// duplicated.
					mergedMeshPoints.Add(foundPointIds);
				}
			}
			return mergedMeshPoints;
		}

	}
}
