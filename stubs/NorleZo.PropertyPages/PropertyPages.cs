// Stand-in for the host suite's property-page contracts. The export attributes are MEF exports with
// metadata, so a host could compose pages and mediators for a selection type.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using NorleZo.Globalization;

namespace NorleZo.PropertyPages;

public enum PropertyPageGroups
{
    General,
    Animation3DModel
}

/// <summary>A page the host shows in its property grid for a selected object.</summary>
public interface IPropertyPage
{
    string Title { get; }
    FrameworkElement FrameworkElement { get; }
    OnlineHelpTopic HelpTopic { get; }
    bool IsCollapsed { get; set; }
    object SelectedObject { get; set; }
}

/// <summary>Exports a property page for objects of SelectionType, ordered by StackOrder.</summary>
[MetadataAttribute, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class ExportPropertyPageAttribute : ExportAttribute
{
    public ExportPropertyPageAttribute(Type selectionType)
        : base(typeof(IPropertyPage))
    {
        SelectionType = selectionType;
    }

    public Type SelectionType { get; }
    public int StackOrder { get; set; }
}

/// <summary>Exports a composition mediator for selections of SelectionType.</summary>
[MetadataAttribute, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class ExportCompositionMediatorAttribute : ExportAttribute
{
    public ExportCompositionMediatorAttribute(Type selectionType)
        : base(typeof(ICompositionMediator))
    {
        SelectionType = selectionType;
    }

    public Type SelectionType { get; }
}

/// <summary>What the host calls on a mediator without knowing its selection type.</summary>
public interface ICompositionMediator
{
    IEnumerable<object> FindSubObjects(object selection);
    PropertyPageGroups GetGroup(object subObject);
}

/// <summary>Splits a selection into the objects that get property pages, and groups them.</summary>
public abstract class CompositionMediator<TSelection> : ICompositionMediator
{
    public abstract IEnumerable<object> FindSubObjects(TSelection selection);

    public virtual PropertyPageGroups GetGroup(object subObject) => PropertyPageGroups.General;

    IEnumerable<object> ICompositionMediator.FindSubObjects(object selection) =>
        selection is TSelection typed ? FindSubObjects(typed) : Enumerable.Empty<object>();
}
