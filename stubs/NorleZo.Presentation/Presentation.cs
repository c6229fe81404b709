// Stand-in for the host suite's presentation model: pages, their contents and root layouts;
// holds what it is given and raises its observables. Not the real presentation library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using NorleZo.Globalization;
using NorleZo.Presentation.Contract;
using NorleZo.Presentation.UI.WPFLayoutRealizer;

namespace NorleZo.Presentation;

public interface IContent
{
    string LayoutId { get; }
}

public interface IPresentationPage
{
    RootLayout RootLayout { get; }
    IObservable<RootLayout> RootLayoutChanged { get; }
    IEnumerable<IContent> Contents { get; }
    PageFormat PageFormat { get; set; }
    void RemoveContent(IContent content);
    FrameworkElement RealizeLayout(WpfLayouter layouter);
}

public interface IPresentation<out TPage>
{
    IEnumerable<TPage> PresentationPages { get; }
    IPresentation<TPage> Clone();
}

public class PresentationPage : IPresentationPage
{
    private readonly List<IContent> contents = new();
    private readonly Subject<RootLayout> rootLayoutChanged = new();
    private RootLayout rootLayout;

    public IEnumerable<IContent> Contents => contents;
    public PageFormat PageFormat { get; set; }

    /// <summary>Setting a layout publishes it on <see cref="RootLayoutChanged"/>.</summary>
    public RootLayout RootLayout
    {
        get => rootLayout;
        set
        {
            rootLayout = value;
            rootLayoutChanged.OnNext(value);
        }
    }

    public IObservable<RootLayout> RootLayoutChanged => rootLayoutChanged.AsObservable();

    public void AddContent(IContent content) => contents.Add(content);

    public void RemoveContent(IContent content) => contents.Remove(content);

    public FrameworkElement RealizeLayout(WpfLayouter layouter) => layouter.Realize(this);

    /// <summary>A page with the same format and layout and its own list of the same contents.</summary>
    internal PresentationPage Clone()
    {
        var page = new PresentationPage { PageFormat = PageFormat, rootLayout = rootLayout };
        page.contents.AddRange(contents);
        return page;
    }
}

public class DefaultPresentation : IPresentation<IPresentationPage>, IDisposable
{
    private readonly List<PresentationPage> pages = new();

    public IEnumerable<IPresentationPage> PresentationPages => pages;

    public void AddPage(PresentationPage page) => pages.Add(page);

    /// <summary>Copies the pages and their content lists; the contents themselves are shared.</summary>
    public IPresentation<IPresentationPage> Clone()
    {
        var clone = new DefaultPresentation();
        clone.pages.AddRange(pages.Select(p => p.Clone()));
        return clone;
    }

    public void Dispose() => pages.Clear();
}

/// <summary>Creates the view model of each content for the presenter.</summary>
public abstract class PresenterIntegration
{
    protected PresenterIntegration(OnlineHelpTopic defaultHelpTopic)
    {
        DefaultHelpTopic = defaultHelpTopic;
    }

    public OnlineHelpTopic DefaultHelpTopic { get; set; }

    public IContentViewModel<IContent> CreateContentViewModel(IContent content) => onCreateContentViewModel(content);

    protected abstract IContentViewModel<IContent> onCreateContentViewModel(IContent content);
}
