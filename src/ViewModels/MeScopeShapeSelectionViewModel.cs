/*
 * Holds a list of shape names and the one chosen from it, raising a change notification whenever
 * the choice is set.
 */
using System.Collections.Generic;
using System.Linq;
using NorleZo.UI.Framework.Infrastructure;

namespace NorleZo.ArtemiSuite.ShapeComparison.ViewModels
{
    /// <summary>
    /// View model for MeScope file shape selection.
    /// </summary>
    public class MeScopeShapeSelectionViewModel : ViewModelBase
    {
        private string selectedShapeName;

        public MeScopeShapeSelectionViewModel(IEnumerable<string> shapeNames)
        {
            ShapeNames = shapeNames;
            // Preselects the first name, or null when the list is empty; the sequence is
            // enumerated here.
            SelectedShapeName = ShapeNames.FirstOrDefault();
        }

        public IEnumerable<string> ShapeNames { get; }

        public string SelectedShapeName
        {
            get => selectedShapeName;
            set
            {
                selectedShapeName = value;
                OnPropertyChanged(nameof(SelectedShapeName));
            }
        }
    }
}
