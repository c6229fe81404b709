/*
 * Connects the shape comparison view to its ShapeComparisonViewModel by registering two file drop
 * targets, OverlayA and OverlayB, and by handling the browse buttons for sides A and B. Each time
 * DataContext changes, the previous drop registrations are disposed. New ones are made only when
 * the new context is a ShapeComparisonViewModel, and they feed that model's two path receivers
 * through one shared converter list. A browse handler shows an open-file dialog with the view
 * model's filter and writes the chosen path into the matching source path property. Dispose
 * releases the presenter and the drop registrations.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using NorleZo.ApplicationFramework.DataExchange;
using NorleZo.ArtemiSuite.ShapeComparison.ViewModels;
using NorleZo.StaticResources;
using NorleZo.UI.Framework.Dialog;

namespace NorleZo.ArtemiSuite.ShapeComparison.Views
{
    /// <summary>
    ///   Interaction logic for ShapeComparisonControl.xaml
    /// </summary>
    public partial class ShapeComparisonControl : IDisposable
    {
        /// <summary>
        /// Holds the drop registrations for the view model currently bound. It is null when the
        /// DataContext is not a ShapeComparisonViewModel.
        /// </summary>
        private IDisposable subscription;

        private readonly List<ItemConverterBase> converters;

        public ShapeComparisonControl()
        {
            InitializeComponent();

            // A dropped FileSystemInfo is turned into its FullName. The second lambda checks that
            // name with IsValidFile against four file types: shape table, operating deflection
            // shape, Pch and MeScope project.
            converters = new List<ItemConverterBase>
            {
                new ItemConverter<FileSystemInfo, string>(info => info.FullName,
                                                          info =>
                                                              info.FullName.IsValidFile(FileTypes.ShapeTable)
                                                              || info.FullName.IsValidFile(FileTypes.OperatingDeflectionShape)
                                                              || info.FullName.IsValidFile(FileTypes.Pch)
                                                              || info.FullName.IsValidFile(FileTypes.MeScopeProject))
            };

            // The presenter flag is set once here, before any view model is bound.
            Presenter.SelectionGrabber.IsOperationDeflectionShapeHackEnabled = true;

            DataContextChanged += onDataContextChanged;
        }

        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null context, or any object of another type, releases the old registrations so
            // that neither overlay keeps feeding a receiver of a view model that is gone.
            if (!(e.NewValue is ShapeComparisonViewModel viewModel))
            {
                subscription?.Dispose();
                subscription = null;
                return;
            }

            // Both overlays share the same converters and accept copy only; each feeds its own
            // receiver, so A and B load independently. The previous view model's are released.
            subscription?.Dispose();
            subscription = new CompositeDisposable
            {
                DragDropContext.RegisterDrop(OverlayA, viewModel.ShapeTablePathReceiverA, ExchangeModeMapping.CopyOnly, converters),
                DragDropContext.RegisterDrop(OverlayB, viewModel.ShapeTablePathReceiverB, ExchangeModeMapping.CopyOnly, converters)
            };
        }

        // Browsing sets the path as typing it does, so the view model loads or converts the file.
        private void onBrowseShapeTableA(object sender, RoutedEventArgs e)
        {
            // A null result from the dialog fails the "is string" pattern, so the view model is
            // left as it was.
            if (DataContext is ShapeComparisonViewModel viewModel && browseShapeTable(viewModel) is string path)
            {
                viewModel.ShapeTableASourcePath = path;
            }
        }

        private void onBrowseShapeTableB(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShapeComparisonViewModel viewModel && browseShapeTable(viewModel) is string path)
            {
                viewModel.ShapeTableBSourcePath = path;
            }
        }

        /// <summary>
        /// The dialog title comes from the module's string resources, and the file filter comes
        /// from the bound view model.
        /// </summary>
        private static string browseShapeTable(ShapeComparisonViewModel viewModel) =>
            DialogService.ShowOpenFileDialog(Properties.ShapeComparison_Module_Strings.Cmd_InfoText_SelectSource, viewModel.FileFilter);

        /// <summary>
        /// Both steps can run when no view model was ever bound, because the subscription is only
        /// disposed through a null-conditional call.
        /// </summary>
        public void Dispose()
        {
            Presenter.Dispose();
            subscription?.Dispose();
        }
    }
}
