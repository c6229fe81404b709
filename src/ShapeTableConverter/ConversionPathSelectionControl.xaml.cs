using System.Windows;
using System.Windows.Controls;

namespace NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter
{
    /// <summary>
    /// Interaction logic for ConversionPathSelectionControl.xaml
    /// </summary>
    public partial class ConversionPathSelectionControl : UserControl
    {
        /// <summary>
        /// Has no logic of its own; bindings rely on the view model set as data context.
        /// </summary>
        public ConversionPathSelectionControl()
        {
            InitializeComponent();
        }
    }
}
