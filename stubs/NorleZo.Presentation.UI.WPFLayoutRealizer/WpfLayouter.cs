// Stand-in for the host suite's WPF layout realizer: lays a page's root layout out as a canvas
// of the page's padded size, one labelled box per container (the contents are not rendered).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorleZo.Presentation.UI.WPFLayoutRealizer;

public class WpfLayouter
{
    public FrameworkElement Realize(IPresentationPage page)
    {
        var size = page.PageFormat.PaddedSize();
        var containers = page.RootLayout?.Children.ToList() ?? new();
        var cellWidth = size.Width / Math.Max(1, page.RootLayout?.Columns ?? 1);
        var cellHeight = size.Height / containers.Select(c => c.ParentLayoutParams.Row + 1).DefaultIfEmpty(1).Max();
        var canvas = new Canvas { Width = size.Width, Height = size.Height, Background = Brushes.White };
        foreach (var container in containers)
        {
            var layout = container.ParentLayoutParams;
            var box = new Border
            {
                Width = layout.ColumnSpan * cellWidth,
                Height = cellHeight,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = new TextBlock { Text = container.LayoutId, Margin = new Thickness(4) },
            };
            Canvas.SetLeft(box, layout.Column * cellWidth);
            Canvas.SetTop(box, layout.Row * cellHeight);
            canvas.Children.Add(box);
        }

        canvas.Measure(size);
        canvas.Arrange(new Rect(size));
        return canvas;
    }
}
