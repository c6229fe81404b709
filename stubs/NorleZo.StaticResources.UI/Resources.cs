// Stand-in for the host suite's images and colours: the art is missing, so every image is a blank
// transparent placeholder of its size, made on first use.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NorleZo.StaticResources.UI;

public static class ImageSources
{
    private static readonly Lazy<BitmapImage> blank16 = new Lazy<BitmapImage>(() => blank(16));
    private static readonly Lazy<BitmapImage> blank48 = new Lazy<BitmapImage>(() => blank(48));

    public static BitmapImage ShapeComparison_16 => blank16.Value;
    public static BitmapImage ShapeComparison_48 => blank48.Value;
    public static BitmapImage MeasurementPointLibrary_16 => blank16.Value;
    public static BitmapImage ShapeTable_16 => blank16.Value;
    public static BitmapImage HdfTimeData_16 => blank16.Value;
    public static BitmapImage OperatingDeflectionShape_16 => blank16.Value;

    private static BitmapImage blank(int size)
    {
        var pixels = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(pixels));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        stream.Position = 0;

        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
    }
}

public static class Colors
{
    public static Color DataGridBorder { get; } = Color.FromRgb(0xA0, 0xA0, 0xA0);
}
