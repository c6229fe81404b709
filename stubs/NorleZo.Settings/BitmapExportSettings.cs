// Stand-in for the host suite's image export settings: holds the size mode and fixed size set on it.
using System.Windows;
using NorleZo.Presentation.Export;

namespace NorleZo.Settings;

public sealed class BitmapExportSettings
{
    public static BitmapExportSettings Default { get; } = new BitmapExportSettings();

    public ImageExportSizeMode PageSizeMode { get; set; } = ImageExportSizeMode.CanvasSize;

    /// <summary>The image size in pixels when PageSizeMode is FixedExportResolution.</summary>
    public Size PageFixedSize { get; set; } = new Size(1920, 1080);
}
