// Library replacement: the undo history with its dirty tracking, property and transactional actions
// (real behaviour). WPF-free: tests run it on Linux.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reflection;

namespace NorleZo.ApplicationFramework.Undo;

public interface IUndoableAction
{
    string Name { get; }
    void Do();
    void Undo();
}

public interface IUndoService
{
    bool IsDirty { get; }
    IObservable<bool> DirtyStateChanged { get; }
    void AddAction(IUndoableAction action);
    /// <summary>Undoes the last done action; false when there is none.</summary>
    bool Undo();
    /// <summary>Does the last undone action again; false when there is none.</summary>
    bool Redo();
    void SetDirty();
    void Clear();
    void Reset();
}

/// <summary>
/// Records actions without executing them. The history holds done actions before the position and
/// undone ones after it; a new action drops the undone ones. IsDirty is true whenever the position
/// differs from the clean point set by Reset, or after SetDirty until the next Reset.
/// </summary>
public sealed class UndoService : IUndoService
{
    private readonly List<IUndoableAction> history = new List<IUndoableAction>();
    private readonly Subject<bool> dirtyStateChanged = new Subject<bool>();
    private int position;
    private int? cleanPosition = 0;
    private bool wasDirty;

    public bool IsDirty => position != cleanPosition;

    /// <summary>Emits the new dirty state each time it changes.</summary>
    public IObservable<bool> DirtyStateChanged => dirtyStateChanged;

    public void AddAction(IUndoableAction action)
    {
        ArgumentNullException.ThrowIfNull(action);
        if (cleanPosition > position)
        {
            cleanPosition = null;
        }

        history.RemoveRange(position, history.Count - position);
        history.Add(action);
        position++;
        notify();
    }

    public bool Undo()
    {
        if (position == 0)
        {
            return false;
        }

        history[--position].Undo();
        notify();
        return true;
    }

    public bool Redo()
    {
        if (position == history.Count)
        {
            return false;
        }

        history[position++].Do();
        notify();
        return true;
    }

    public void SetDirty()
    {
        cleanPosition = null;
        notify();
    }

    /// <summary>Empties the history and keeps the dirty state.</summary>
    public void Clear()
    {
        cleanPosition = IsDirty ? null : 0;
        history.Clear();
        position = 0;
        notify();
    }

    /// <summary>Marks the current state as clean.</summary>
    public void Reset()
    {
        cleanPosition = position;
        notify();
    }

    private void notify()
    {
        if (IsDirty != wasDirty)
        {
            wasDirty = IsDirty;
            dirtyStateChanged.OnNext(wasDirty);
        }
    }
}

/// <summary>
/// Sets a public property of the target by reflection: Do writes the new value, Undo the old one.
/// Name is the description formatted with the new value.
/// </summary>
public sealed class PropertyChangedAction : IUndoableAction
{
    private readonly PropertyInfo property;
    private readonly object target;
    private readonly object oldValue;
    private readonly object newValue;

    public PropertyChangedAction(string propertyName, object target, object oldValue, object newValue, string description)
    {
        ArgumentNullException.ThrowIfNull(target);
        property = target.GetType().GetProperty(propertyName)
                   ?? throw new ArgumentException($"{target.GetType().Name} has no property {propertyName}.", nameof(propertyName));
        this.target = target;
        this.oldValue = oldValue;
        this.newValue = newValue;
        Name = string.Format(description, newValue);
    }

    public string Name { get; }

    public void Do() => property.SetValue(target, newValue);

    public void Undo() => property.SetValue(target, oldValue);
}

/// <summary>Several actions as one step: done in order, undone in reverse order.</summary>
public sealed class TransactionalAction : IUndoableAction
{
    private readonly IUndoableAction[] actions;

    public TransactionalAction(string description, IUndoableAction[] actions)
    {
        Name = description;
        this.actions = (IUndoableAction[])actions.Clone();
    }

    public string Name { get; }

    public void Do()
    {
        foreach (var action in actions)
        {
            action.Do();
        }
    }

    public void Undo()
    {
        for (var i = actions.Length - 1; i >= 0; i--)
        {
            actions[i].Undo();
        }
    }
}
