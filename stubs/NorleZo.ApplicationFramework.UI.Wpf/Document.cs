// Stand-in for the host suite's document contract and its selection wrapper for a WPF view;
// not the real docking framework.
using System;
using System.Windows;
using System.Windows.Media;

namespace NorleZo.ApplicationFramework.UI.Wpf;

/// <summary>A document the host shows in its docking area; the host calls the On* hooks.</summary>
public interface IDocument : Infrastructure.Documents.IDocument
{
    string Id { get; set; }
    string FactoryId { get; }
    new string DocumentName { get; set; }
    IObservable<string> DocumentNameChanged { get; }
    ImageSource Image16 { get; }
    FrameworkElement View { get; }
    void Initialize();
    void OnOpened();
    void OnActivated();
    void OnDeactivated();
    void OnDisplayed();
    void OnHidden();
    void OnClosing(ref bool cancel);
    void OnClosed();
}

/// <summary>
/// The selection of a view: forwards the given selection's Selection and SelectionChanged (with
/// itself as sender) and keeps the control the selection belongs to.
/// </summary>
public sealed class ObservableControl : IObservable, IDisposable
{
    private readonly IObservable observable;

    public ObservableControl(IObservable observable, FrameworkElement control)
    {
        this.observable = observable;
        Control = control;
        observable.SelectionChanged += forward;
    }

    public event ObservableEventHandler SelectionChanged;

    public object Selection => observable.Selection;

    public FrameworkElement Control { get; }

    public void Dispose()
    {
        observable.SelectionChanged -= forward;
    }

    private void forward(object sender, ObservableEventArgs e) => SelectionChanged?.Invoke(this, e);
}
