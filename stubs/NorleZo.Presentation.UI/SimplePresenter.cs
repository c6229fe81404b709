// Stand-in for the host suite's presenter control: reports its size to its view model
// (the DataContext) and carries the selection grabber options; it draws no contents.
using System.Windows;
using System.Windows.Controls;

namespace NorleZo.Presentation.UI;

public class SimplePresenter : Control
{
    public SimplePresenter()
    {
        SizeChanged += onSizeChanged;
    }

    public SelectionGrabber SelectionGrabber { get; } = new();

    public void Dispose() => SizeChanged -= onSizeChanged;

    private void onSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is SimplePresenterViewModel viewModel)
        {
            viewModel.CanvasWidth = e.NewSize.Width;
            viewModel.CanvasHeight = e.NewSize.Height;
        }
    }
}

public class SelectionGrabber
{
    public bool IsOperationDeflectionShapeHackEnabled { get; set; }
}
