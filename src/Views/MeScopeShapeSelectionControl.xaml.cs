/*
 * Code-behind for a user control that adds no logic of its own: its only step is loading the
 * element tree defined in its markup through InitializeComponent.
 */
using NorleZo.ApplicationFramework.DataExchange;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.Fundamentals.Data;
using NorleZo.Reactive;
using NorleZo.StaticResources;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NorleZo.ArtemiSuite.ShapeComparison.Views
{
    /// <summary>
    ///   Interaktionslogik für MeScopeShapeSelectionControl.xaml
    /// </summary>
    public partial class MeScopeShapeSelectionControl : UserControl
    {
        public MeScopeShapeSelectionControl()
        {
            InitializeComponent();
        }
    }
}
