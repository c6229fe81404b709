/*
 * Breaks a shape comparison selection into the objects whose property pages are shown, and puts
 * all of them in the 3D model animation page group.
 */
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.PropertyPages;
using NorleZo.StructuralAnalysis.Shape;
using NorleZo.ThreeDModel;
using System.Collections.Generic;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    [ExportCompositionMediator(typeof(ShapeComparisonSelection))]
    public class ShapeComparisonSelectionMediator : CompositionMediator<ShapeComparisonSelection>
    {
        /// <summary>
        /// Yields nothing until table A or table B holds data. After that it yields the selection,
        /// then video settings and shape selection objects when their sources are set.
        /// </summary>
        public override IEnumerable<object> FindSubObjects(ShapeComparisonSelection selection)
        {
            if (selection?.ShapeComparisonState != null)
            {
                if (selection.ShapeComparisonState.TableAHasData || selection.ShapeComparisonState.TableBHasData)
                {
                    yield return selection;
                    if (selection.VideoSettings != null)
                    {
                        // The video settings are always offered as enabled, because a constant
                        // observable of true is passed in.
                        yield return new ShapeAnimationVideoSettingsSelection(
                            selection.VideoSettings,
                            selection.HelpTopic,
                            System.Reactive.Linq.Observable.Return(true),
                            selection.UndoService);
                    }

                    if (selection.SelectedShapeObservable != null)
                    {
                        yield return new ShapeSelection(selection.SelectedShapeObservable, selection.HelpTopic);
                    }
                }

            }
        }

        /// <summary>
        /// All three object types from FindSubObjects go to the same group, and any other object is
        /// left to the base class.
        /// </summary>
        public override PropertyPageGroups GetGroup(object subObject)
        {
            if (subObject is ShapeComparisonSelection || subObject is ShapeAnimationVideoSettingsSelection ||
                subObject is ShapeSelection)
            {
                return PropertyPageGroups.Animation3DModel;
            }

            return base.GetGroup(subObject);
        }
    }
}
