// Stand-in for the host suite's data exchange contracts: items, receivers and converters that hold
// and apply what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorleZo.ApplicationFramework.DataExchange;

public enum ExchangeMode
{
    Copy,
    Move
}

/// <summary>The exchange modes a drop target accepts, in order of preference.</summary>
public sealed class ExchangeModeMapping
{
    public static readonly ExchangeModeMapping CopyOnly = new ExchangeModeMapping(ExchangeMode.Copy);

    private ExchangeModeMapping(params ExchangeMode[] modes)
    {
        Modes = modes;
    }

    public IReadOnlyList<ExchangeMode> Modes { get; }
}

/// <summary>Where in the target the items are dropped, relative to the target.</summary>
public sealed class TargetPosition
{
    public TargetPosition(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }
}

public interface IItemsSource
{
    IEnumerable<object> GetData();
    /// <summary>True when there are items and all of them are of type T.</summary>
    bool IsOfType<T>();
}

public interface IItemsReceiver
{
    bool CanReceive(IItemsSource source, TargetPosition targetPosition, ExchangeMode mode);
    void Receive(IItemsSource source, TargetPosition targetPosition, ExchangeMode mode);
}

internal sealed class ItemsSource : IItemsSource
{
    private readonly IReadOnlyList<object> items;

    public ItemsSource(IEnumerable<object> items)
    {
        this.items = items.ToList();
    }

    public IEnumerable<object> GetData() => items;

    public bool IsOfType<T>() => items.Count > 0 && items.All(item => item is T);
}

public abstract class ItemConverterBase
{
    public abstract bool CanConvert(object item);
    public abstract object Convert(object item);
}

public class ItemConverter<TSource, TTarget> : ItemConverterBase
{
    private readonly Func<TSource, TTarget> convert;
    private readonly Func<TSource, bool> canConvert;

    public ItemConverter(Func<TSource, TTarget> convert, Func<TSource, bool> canConvert)
    {
        this.convert = convert;
        this.canConvert = canConvert;
    }

    public override bool CanConvert(object item) => item is TSource source && canConvert(source);

    public override object Convert(object item) => convert((TSource)item);
}
