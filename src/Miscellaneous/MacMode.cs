/*
 * Defines the three MAC display modes, each tagged with a localized display label from the
 * module's string resources.
 */
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Globalization;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public enum MacMode
    {
        [DescriptionResource(nameof(ShapeComparison_Module_Strings.Label_MacModeEnum_NoMac),
            typeof(ShapeComparison_Module_Strings))]
        NoMac,

        /// <summary>
        /// In Dual mode, RootLayoutCreator gives each available table its own MAC pane in row 2.
        /// </summary>
        [DescriptionResource(nameof(ShapeComparison_Module_Strings.Label_MacModeEnum_AutoMac), typeof(ShapeComparison_Module_Strings))]
        AutoMac,

        /// <summary>
        /// In Dual mode, RootLayoutCreator shows one shared MAC pane across both columns for this
        /// value.
        /// </summary>
        [DescriptionResource(nameof(ShapeComparison_Module_Strings.Label_MacModeEnum_AWithB), typeof(ShapeComparison_Module_Strings))]
        Mac
    }
}
