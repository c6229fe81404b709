// Stand-in for the host suite's selection and print contracts: plain types that carry what they
// are given; not the real application framework.
using System;

namespace NorleZo.ApplicationFramework;

public delegate void ObservableEventHandler(object sender, ObservableEventArgs e);

public class ObservableEventArgs : EventArgs
{
    public ObservableEventArgs(object selection)
    {
        Selection = selection;
    }

    public object Selection { get; }
}

/// <summary>A selection the host watches, e.g. to show property pages for it.</summary>
public interface IObservable
{
    event ObservableEventHandler SelectionChanged;
    object Selection { get; }
}

public interface IPrintable
{
    IObservable Observable { get; }
    void Print();
}
