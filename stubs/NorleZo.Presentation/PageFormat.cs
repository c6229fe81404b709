// Library replacement: page formats as a width and height in device-independent units
// (1/96 inch), with value equality (real behaviour).
using System;

namespace NorleZo.Presentation;

public sealed record PageFormat(double Width, double Height)
{
    private const double Margin = 20;

    public static PageFormat FromSize(System.Windows.Size size) => new(size.Width, size.Height);

    /// <summary>The page size less a margin of 20 units on every side.</summary>
    public System.Windows.Size PaddedSize() => new(Math.Max(0, Width - 2 * Margin), Math.Max(0, Height - 2 * Margin));
}

public enum PageStandards
{
    RATIO_4_TO_3,
    RATIO_16_TO_10
}

public static class PageStandardExtensions
{
    /// <summary>4:3 is 1024 x 768, 16:10 is 1280 x 800; portrait swaps width and height.</summary>
    public static PageFormat CreatePageFormat(this PageStandards standard, bool landscape = true)
    {
        var (longSide, shortSide) = standard == PageStandards.RATIO_4_TO_3 ? (1024d, 768d) : (1280d, 800d);
        return landscape ? new PageFormat(longSide, shortSide) : new PageFormat(shortSide, longSide);
    }
}
