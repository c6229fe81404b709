/*
 * Defines the two comparison modes, each tagged with a localized display label from the module's
 * string resources.
 */
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.Globalization;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public enum CompareMode
    {
        [DescriptionResource(nameof(ShapeComparison_Module_Strings.Label_CompareModeEnum_Single),
            typeof(ShapeComparison_Module_Strings))]
        Single,

        /// <summary>
        /// RootLayoutCreator gives this mode the layouts that show table A and table B side by
        /// side.
        /// </summary>
        [DescriptionResource(nameof(ShapeComparison_Module_Strings.Label_CompareModeEnum_Dual), typeof(ShapeComparison_Module_Strings))]
        Dual,
    }
}
