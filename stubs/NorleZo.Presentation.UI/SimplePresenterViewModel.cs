// Stand-in for the host suite's presenter view model: one content box per container of the
// shown page's root layout, rebuilt whenever that layout is replaced. Not the real presenter.
using System;
using System.Collections.Generic;
using System.Linq;
using NorleZo.ApplicationFramework.Undo;
using NorleZo.Presentation.Contract;
using NorleZo.Presentation.DataBinding;
using NorleZo.Reactive;

namespace NorleZo.Presentation.UI;

public class SimplePresenterViewModel : IDisposable
{
    private readonly PresenterIntegration presenterIntegration;
    private IPresentationPage page;
    private IDisposable pageSubscription;
    private List<ContentBox> contentBoxes = new();

    /// <summary>The undo service records the real presenter's layout edits; there are none here.</summary>
    public SimplePresenterViewModel(PresenterIntegration presenterIntegration, IUndoService undoService)
    {
        this.presenterIntegration = presenterIntegration;
    }

    public ContentBoxSelector ContentBoxSelector { get; } = new();

    public IReadOnlyList<ContentBox> ContentBoxes => contentBoxes;

    public bool IsZoomed { get; set; }

    /// <summary>Zoom can be switched on for a selected box, and off again.</summary>
    public bool CanToggleIsZoomed => IsZoomed || ContentBoxSelector.Selection.Any();

    /// <summary>The presenter's drawing area, set by the presenter control.</summary>
    public double CanvasWidth { get; set; }

    public double CanvasHeight { get; set; }

    /// <summary>Shows the first page of the presentation.</summary>
    public void ShowPresentation(IPresentation<IPresentationPage> presentation, IBindingService bindingService)
    {
        pageSubscription?.Dispose();
        page = presentation.PresentationPages.FirstOrDefault();
        pageSubscription = page?.RootLayoutChanged.Subscribe(_ => rebuild());
        rebuild();
    }

    public void Dispose()
    {
        pageSubscription?.Dispose();
        disposeViewModels();
        contentBoxes.Clear();
    }

    /// <summary>Boxes that replace selected ones (same layout id) stay selected.</summary>
    private void rebuild()
    {
        var selectedIds = ContentBoxSelector.Selection.Select(b => b.LayoutId).ToList();
        disposeViewModels();
        contentBoxes = (page?.RootLayout?.Children ?? []).Select(c =>
        {
            var content = page.Contents.FirstOrDefault(x => x.LayoutId == c.LayoutId);
            return new ContentBox(c.LayoutId, content, content is null ? null : presenterIntegration.CreateContentViewModel(content));
        }).ToList();
        ContentBoxSelector.Select(contentBoxes.Where(b => selectedIds.Contains(b.LayoutId)));
    }

    private void disposeViewModels() => contentBoxes.ForEach(b => (b.ContentViewModel as IDisposable)?.Dispose());
}

public class ContentBox(string layoutId, IContent content, IContentViewModel<IContent> contentViewModel)
{
    public string LayoutId { get; } = layoutId;
    public IContent Content { get; } = content;
    public IContentViewModel<IContent> ContentViewModel { get; } = contentViewModel;
}
