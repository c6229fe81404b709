/*
 * Makes changing the source path of shape table A undoable by keeping both paths and reloading
 * analyzer A from one of them.
 */
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public sealed class ShapeTableASourcePathUndoableAction : IUndoableAction
    {
        private readonly ShapeComparisonManager shapeComparisonManager;
        private readonly string oldFilePath;
        private readonly string newFilePath;

        /// <summary>
        /// Only the paths are stored, so undo and redo rebuild analyzer A from the file rather than
        /// restoring an earlier object.
        /// </summary>
        public ShapeTableASourcePathUndoableAction(ShapeComparisonManager shapeComparisonManager, string oldFilePath, string newFilePath)
        {
            this.shapeComparisonManager = shapeComparisonManager;
            this.oldFilePath = oldFilePath;
            this.newFilePath = newFilePath;
        }

        public string Name => ShapeComparison_Module_Strings.ShapeTableASourcePathUndoableAction_Name_SetPathA;

        /// <summary>
        /// Reloads analyzer A from the path it had before the change.
        /// </summary>
        public void Undo()
        {
            shapeComparisonManager.SetAnalyzerA(oldFilePath);
        }

        /// <summary>
        /// Reloads analyzer A from the newly chosen path.
        /// </summary>
        public void Do()
        {
            shapeComparisonManager.SetAnalyzerA(newFilePath);
        }
    }
}
