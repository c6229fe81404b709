namespace NorleZo.ArtemiSuite.ShapeComparison.Models
{
	using NorleZo.ArtemiSuite.ShapeComparison.Properties;

	using log4net;

	using System;
	using System.Xml.Linq;

	using NorleZo.Xml;

	/// <summary>
	/// Provides functions for saving and loading ShapeComparison data.
	/// </summary>
	public static class ShapeComparisonSerializer
	{
		/// <summary>
		/// The logger instance.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(nameof(ShapeComparisonSerializer));

		/// <summary>
		/// The user logger instance. Use this to send important information to the user.
		/// </summary>
		private static readonly ILog userLogger = LogManager.GetLogger(ShapeComparison_Module_Strings.Label_UserLogger_ShapeComparison);
		
		/// <summary>
		/// This function saves the ShapeComparison module data to a file.
		/// </summary>
		/// <param name="scManager">The ShapeComparison data.</param>
		/// <param name="filePath">The path to the file.</param>
		/// <param name="context">The context for relative paths.</param>
		/// <param name="sourcePathAnalyzerA">Optional: Source path for analyzer A.</param>
		/// <param name="sourcePathAnalyzerB">Optional: Source path for analyzer B.</param>
		/// <returns>
		/// True if the save operation was successful.
		/// </returns>
		public static bool TrySave(ShapeComparisonManager scManager, string filePath, IStorageContext context = null, string sourcePathAnalyzerA = null, string sourcePathAnalyzerB = null)
		{
			// Any failure while building or writing the XML is caught here, so callers only see
			// false; nothing is rethrown.
			try
			{
				// Without a caller-supplied context, relative paths inside the saved data are
				// resolved against the target file itself.
				context = context ?? new FileStorageContext(filePath);

				XElement xml = scManager.ToXml(context, sourcePathAnalyzerA, sourcePathAnalyzerB);
				// XElement.Save overwrites an existing file at this path.
				xml.Save(filePath);

				return true;
			}
			catch (Exception ex)
			{
				// The technical log keeps the exception, while the user log gets only the
				// localized message without stack details.
				logger.Error(String.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Save_Error, filePath), ex);
				userLogger.Error(String.Format(ShapeComparison_Module_Strings.Descr_UserLogger_Save_Error, filePath));
				return false;
			}
		}

		/// <summary>
		/// Loads ShapeComparison data from a specified file.
		/// </summary>
		/// <param name="filePath">The path to the file.</param>
		/// <param name="scManager">The loaded ShapeComparison data.</param>
		/// <param name="context">The context for relative paths.</param>
		/// <returns>True when the ShapeComparison data has been successfully loaded, false otherwise.</returns>
		public static bool TryLoad(string filePath, out ShapeComparisonManager scManager, IStorageContext context = null)
		{
			try
			{
				// The file is parsed before the context is created, so a missing or malformed file
				// fails before any context is built.
				XElement xml = XElement.Load(filePath);

				// Relative paths are resolved against the loaded file when no context is given,
				// matching the default used when saving.
				context = context ?? new FileStorageContext(filePath);
				scManager = ShapeComparisonManager.FromXml(xml, context);
				return true;
			}
			catch (Exception ex)
			{
				// The out parameter must be assigned on every path; on failure it is null and the
				// method returns false.
				scManager = null;
				// Unlike saving, a load failure is written only to the technical log and the user
				// is not notified.
				logger.Error("Error while loading ShapeComparison", ex);
				return false;
			}
		}
	}
}
