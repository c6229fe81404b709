// Stand-in for the host suite's view-model base and relay command: plain MVVM helpers. WPF-free
// (ICommand lives in System.ObjectModel): tests run view models on Linux.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace NorleZo.UI.Framework.Infrastructure;

public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
{
    private bool disposed;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Calls OnDispose the first time only.</summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        OnDispose();
    }

    protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>Releases the view model; the base drops its PropertyChanged listeners.</summary>
    protected virtual void OnDispose() => PropertyChanged = null;
}

public class RelayCommand : ICommand
{
    private readonly Action execute;
    private readonly Func<bool> canExecute;

    public RelayCommand(Action execute, Func<bool> canExecute)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

    public void Execute(object parameter) => execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
