/*
 * Code-behind for the conversion path dialog. Its two browse buttons open file dialogs and write
 * the chosen path into the ConversionPathSelectionViewModel that is set as DataContext.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NorleZo.ArtemiSuite.ShapeComparison.Properties;
using NorleZo.StaticResources;
using NorleZo.UI.Framework.Dialog;

namespace NorleZo.ArtemiSuite.ShapeComparison.ShapeTableConverter
{
    /// <summary>
    /// Interaction logic for ConversionPathSelectionControl.xaml
    /// </summary>
    public partial class ConversionPathSelectionControl : UserControl
    {
        /// <summary>
        /// Bindings rely on the view model set as data context; the browse buttons set its paths.
        /// </summary>
        public ConversionPathSelectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the DataContext is the view model and the dialog returns a string.
        /// </summary>
        private void onBrowseMeasPointLib(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConversionPathSelectionViewModel viewModel
                && DialogService.ShowOpenFileDialog(ShapeComparison_Module_Strings.Cmd_InfoText_ConvPathSelection_SelectMeasPointLib,
                                                    viewModel.MeasPointLibFileFilter) is string path)
            {
                viewModel.MeasPointLibPath = path;
            }
        }

        /// <summary>
        /// The save dialog starts with the folder and file name of the current SaveToPath and
        /// suggests the shape table extension. The view model's setter enforces that extension
        /// again on the chosen path.
        /// </summary>
        private void onBrowseSaveToPath(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConversionPathSelectionViewModel viewModel
                && DialogService.ShowSaveFileDialog(ShapeComparison_Module_Strings.Title_SaveDialog, viewModel.ShapeTableFileFilter,
                                                    Path.GetDirectoryName(viewModel.SaveToPath), Path.GetFileName(viewModel.SaveToPath),
                                                    FileTypes.ShapeTable.Extension) is string path)
            {
                viewModel.SaveToPath = path;
            }
        }
    }
}
