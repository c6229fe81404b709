// Stand-in for the host suite's export contracts and settings, and for its printer, which prints
// each page's realized layout (the boxes and their layout ids, not the rendered contents).
using System;
using System.Windows;
using System.Windows.Controls;
using NorleZo.Presentation.DataBinding;
using NorleZo.Presentation.UI.WPFLayoutRealizer;

namespace NorleZo.Presentation.Export;

public enum ImageExportSizeMode
{
    AutoSize,
    CanvasSize,
    FixedExportResolution,
    A4
}

public class VideoExportSettings
{
    /// <summary>The host's settings for videos of animated 3-D models.</summary>
    public static VideoExportSettings AnimatedModel3DExport { get; } = new();

    public ImageExportSizeMode SizeMode { get; set; } = ImageExportSizeMode.AutoSize;

    public Size FixedSize { get; set; } = new(1280, 720);
}

public class ExportData(IPresentation<IPresentationPage> presentation, PresentationBindings bindings, PresenterIntegration presenterIntegration)
{
    public IPresentation<IPresentationPage> Presentation { get; } = presentation;
    public PresentationBindings Bindings { get; } = bindings;
    public PresenterIntegration PresenterIntegration { get; } = presenterIntegration;
}

public class PresentationPrinter
{
    /// <summary>Asks for a printer and prints one sheet per page.</summary>
    public void Print(IPresentation<IPresentationPage> presentation, IBindingService bindingService, PresenterIntegration presenterIntegration)
    {
        var dialog = new PrintDialog();
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var layouter = new WpfLayouter();
        foreach (var page in presentation.PresentationPages)
        {
            dialog.PrintVisual(page.RealizeLayout(layouter), "Presentation");
        }
    }
}

public interface IExportable
{
    int CurrentPageNumber { get; }
    int TotalNumberOfPages { get; }
    string Name { get; }
    bool Exportable { get; }
    IObservable<bool> ExportableChanged { get; }
}

public interface IPowerPointExportable : IExportable
{
    ExportData Presentation { get; }
}

public interface IPdfExportable : IExportable
{
    ExportData Presentation { get; }
}

public interface IImageExportable : IExportable
{
    ExportData Presentation { get; }
    Size Size { get; }
}
