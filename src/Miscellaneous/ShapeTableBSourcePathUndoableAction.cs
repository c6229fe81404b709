/*
 * Makes changing the source path of shape table B undoable by keeping both paths and reloading
 * analyzer B from one of them.
 */
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;

namespace NorleZo.ArtemiSuite.ShapeComparison.Miscellaneous
{
    public sealed class ShapeTableBSourcePathUndoableAction : IUndoableAction
    {
        private readonly ShapeComparisonManager shapeComparisonManager;
        private readonly string oldFilePath;
        private readonly string newFilePath;

        /// <summary>
        /// Only the paths are stored, so undo and redo rebuild analyzer B from the file rather than
        /// restoring an earlier object.
        /// </summary>
        public ShapeTableBSourcePathUndoableAction(ShapeComparisonManager shapeComparisonManager, string oldFilePath, string newFilePath)
        {
            this.shapeComparisonManager = shapeComparisonManager;
            this.oldFilePath = oldFilePath;
            this.newFilePath = newFilePath;
        }

        public string Name => ShapeComparison_Module_Strings.ShapeTableBSourcePathUndoableAction_Name_SetPathB;

        /// <summary>
        /// Reloads analyzer B from the path it had before the change.
        /// </summary>
        public void Undo()
        {
            shapeComparisonManager.SetAnalyzerB(oldFilePath);
        }

        /// <summary>
        /// Reloads analyzer B from the newly chosen path.
        /// </summary>
        public void Do()
        {
            shapeComparisonManager.SetAnalyzerB(newFilePath);
        }
    }
}
