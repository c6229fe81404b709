// Stand-in for the host suite's busy indicator: while IsBusy, its content is disabled and dimmed.
using System.Windows;
using System.Windows.Controls;

namespace NorleZo.UI.Framework;

public class BusyIndicator : ContentControl
{
    public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
        nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, onIsBusyChanged));

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    private static void onIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var indicator = (BusyIndicator)d;
        var busy = (bool)e.NewValue;
        indicator.IsEnabled = !busy;
        indicator.Opacity = busy ? 0.5 : 1.0;
    }
}
