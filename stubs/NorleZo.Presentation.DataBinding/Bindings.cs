// Stand-in for the host suite's data binding services: the presenter's binding service contract,
// the service that binds nothing, and the export bindings with their override.
using System;

namespace NorleZo.Presentation.DataBinding;

/// <summary>Links shown contents to live data; the renderer that consults it is not part of the stand-in.</summary>
public interface IBindingService
{
}

public class NullBindingService : IBindingService
{
}

public class PresentationBindings
{
    /// <summary>Decides per source whether it stays bound (for example <c>_ =&gt; false</c> for a fixed snapshot).</summary>
    public Func<object, bool> IsBindableOverride { get; set; }
}
