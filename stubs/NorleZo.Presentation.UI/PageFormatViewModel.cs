// Stand-in for the host suite's page format editor: holds the current format; a format the
// user picks is published on PageFormatChanged. The flags are options of the real editor.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NorleZo.ApplicationFramework.Undo;

namespace NorleZo.Presentation.UI;

public class PageFormatViewModel
{
    private readonly Subject<PageFormat> pageFormatChanged = new();

    /// <summary>The options and the undo service belong to the real editor's controls, not drawn here.</summary>
    public PageFormatViewModel(bool showStandards, bool showOrientation, IUndoService undoService)
    {
    }

    public IObservable<PageFormat> PageFormatChanged => pageFormatChanged.AsObservable();

    public PageFormat CurrentPageFormat { get; set; }

    /// <summary>The user's choice: becomes current and is published.</summary>
    public void SelectPageFormat(PageFormat pageFormat)
    {
        CurrentPageFormat = pageFormat;
        pageFormatChanged.OnNext(pageFormat);
    }
}
