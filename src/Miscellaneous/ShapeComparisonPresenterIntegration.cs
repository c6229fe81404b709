/*
 * Links the shape comparison module to the presenter framework and its online help topic. It
 * creates view models for the four content kinds the module shows: shape tables, 3D bar graphs, 3D
 * models and shape groupings.
 */
using NorleZo.Globalization;
using NorleZo.Presentation;
using NorleZo.Presentation.Contents;
using NorleZo.Presentation.Contract;
using NorleZo.Presentation.Contents.ShapeGroupingContent;
using NorleZo.Presentation.Contents.ShapeTableContent;
using NorleZo.Presentation.Contents.ThreeDBargraphContent;
using NorleZo.Presentation.Contents.ThreeDModelContent;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public class ShapeComparisonPresenterIntegration : PresenterIntegration
    {
        public ShapeComparisonPresenterIntegration()
            : base(OnlineHelpTopic.UserManual_ArtemiSuite_ShapeComparison)
        {
        }

        /// <summary>
        /// The type checks run in order, and the first match decides the view model.
        /// </summary>
        protected override IContentViewModel<IContent> onCreateContentViewModel(IContent content)
        {
            if (content is ShapeTableContent shapeTableContent)
            {
                // Shape tables are the only content built with extra constructor arguments, both
                // set to true.
                return new ShapeTableContentViewModel(shapeTableContent, true, true);
            }

            if (content is ThreeDBargraphContent threeDBargraphContent)
            {
                return new ThreeDBargraphContentViewModel(threeDBargraphContent);
            }

            if (content is ThreeDModelContent threeDModelContent)
            {
                return new ThreeDModelContentViewModel(threeDModelContent);
            }

            if (content is ShapeGroupingContent shapeGroupingContent)
            {
                return new ShapeGroupingContentViewModel(shapeGroupingContent);
            }

            // Any other content type gets no view model from this integration.
            return null;
        }
    }
}
