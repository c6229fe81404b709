/*
 * Property page that the host finds through ExportPropertyPage for ShapeComparisonSelection
 * objects. Each time SelectedObject is assigned, the previous page view model is disposed. A new
 * one is built from the selection's state and undo service, and then bound as DataContext.
 */
using System.CodeDom.Compiler;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.ArtemiSuite.ShapeComparison.Models;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.Globalization;
using NorleZo.PropertyPages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace NorleZo.ArtemiSuite.ShapeComparison.Views
{
    /// <inheritdoc cref="IPropertyPage" />
    /// <summary>
    ///   Interaktionslogik für ShapeComparisonPropertyPage.xaml
    /// </summary>
    [ExportPropertyPage(typeof(ShapeComparisonSelection), StackOrder = 1)]
    public partial class ShapeComparisonPropertyPage : IPropertyPage
    {
        private ShapeComparisonSelection selection;
        private ShapeComparisonPropertyPageViewModel propPageViewModel;

        public ShapeComparisonPropertyPage()
        {
            InitializeComponent();
        }

        public string Title => Properties.ShapeComparison_Module_Strings.Title_PropPage;

        public FrameworkElement FrameworkElement => this;

        /// <summary>
        /// Updated only when a selection with state arrives; otherwise the previous topic stays.
        /// </summary>
        public OnlineHelpTopic HelpTopic { get; private set; }

        public bool IsCollapsed { get; set; }

        public object SelectedObject
        {
            get => selection;
            set
            {
                // Values of any other type become null here, so the getter then returns null.
                selection = value as ShapeComparisonSelection;

                propPageViewModel?.Dispose();
                propPageViewModel = null;

                if (selection?.ShapeComparisonState != null)
                {
                    propPageViewModel = new ShapeComparisonPropertyPageViewModel(selection.ShapeComparisonState, selection.UndoService);
                    HelpTopic = selection.HelpTopic;
                }

                // Becomes null when there is no usable state, which clears the page bindings.
                DataContext = propPageViewModel;
            }
        }
    }
}
