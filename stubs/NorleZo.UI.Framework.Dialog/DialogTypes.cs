// Stand-in for the host suite's dialog requests and configurations: plain data with fluent builders.
using System.Windows;
using System.Windows.Controls;

namespace NorleZo.UI.Framework.Dialog;

/// <summary>A dialog's name and the view model its content binds to.</summary>
public sealed class DialogRequestInfo
{
    public DialogRequestInfo(string name, object viewModel)
    {
        Name = name;
        ViewModel = viewModel;
    }

    public string Name { get; }
    public object ViewModel { get; }
}

/// <summary>A plain area below a dialog's content, above its buttons.</summary>
public class DialogSupplementaryControl : ContentControl
{
}

public sealed class DialogConfiguration
{
    public double Width { get; private set; } = double.NaN;
    public double Height { get; private set; } = double.NaN;
    public double MinWidth { get; private set; }
    public double MinHeight { get; private set; }
    public bool CancelAllowed { get; private set; } = true;

    public static DialogConfigurationBuilder Builder() => new DialogConfigurationBuilder();

    public sealed class DialogConfigurationBuilder
    {
        private readonly DialogConfiguration configuration = new DialogConfiguration();

        public DialogConfigurationBuilder WithDefaultSize(double width, double height)
        {
            configuration.Width = width;
            configuration.Height = height;
            return this;
        }

        public DialogConfigurationBuilder WithMinSize(double minWidth, double minHeight)
        {
            configuration.MinWidth = minWidth;
            configuration.MinHeight = minHeight;
            return this;
        }

        public DialogConfigurationBuilder WithCancelAllowed(bool cancelAllowed)
        {
            configuration.CancelAllowed = cancelAllowed;
            return this;
        }

        public DialogConfiguration Build() => configuration;
    }
}

public sealed class ModalWindowConfiguration
{
    public double MinWidth { get; private set; }
    public double MinHeight { get; private set; }
    /// <summary>An element in the window that owns the modal window; null for none.</summary>
    public FrameworkElement Container { get; private set; }

    public static ModalWindowConfigurationBuilder Builder() => new ModalWindowConfigurationBuilder();

    public sealed class ModalWindowConfigurationBuilder
    {
        private readonly ModalWindowConfiguration configuration = new ModalWindowConfiguration();

        public ModalWindowConfigurationBuilder WithMinSize(double minWidth, double minHeight)
        {
            configuration.MinWidth = minWidth;
            configuration.MinHeight = minHeight;
            return this;
        }

        public ModalWindowConfigurationBuilder WithExplicitContainer(FrameworkElement container)
        {
            configuration.Container = container;
            return this;
        }

        public ModalWindowConfiguration Build() => configuration;
    }
}
