// Library replacement: units, physical quantities and their factories (real behaviour for the
// length and acceleration units the module offers).
using System.Collections.Generic;
using System.Linq;

namespace NorleZo.Quantities;

public enum QuantityDomain
{
    Length,
    Acceleration,
    Power
}

/// <summary>A unit: its symbol, its dimension and its factor to the SI unit of that dimension.</summary>
public class Unit
{
    internal Unit(string symbol, string dimension, double factor)
    {
        Symbol = symbol;
        Dimension = dimension;
        Factor = factor;
    }

    public string Symbol { get; }

    public string Dimension { get; }

    public double Factor { get; }

    public override string ToString() => Symbol;
}

public static class UnitFactory
{
    internal static readonly Unit[] KnownUnits =
    {
        new("m", "Length", 1),
        new("cm", "Length", 0.01),
        new("mm", "Length", 0.001),
        new("µm", "Length", 1e-6),
        new("in", "Length", 0.0254),
        new("ft", "Length", 0.3048),
        new("m/s²", "Acceleration", 1),
        new("g", "Acceleration", 9.80665),
    };

    /// <summary>The known unit of that symbol; an unknown symbol becomes a unit of its own dimension.</summary>
    public static Unit Create(string symbol) => KnownUnits.FirstOrDefault(u => u.Symbol == symbol) ?? new Unit(symbol, symbol, 1);
}

public class Quantity
{
    internal Quantity(QuantityDomain domain, Unit unit)
    {
        Domain = domain;
        Unit = unit;
    }

    public QuantityDomain Domain { get; }

    public Unit Unit { get; }

    public Quantity Clone(Unit unit) => new(Domain, unit);

    /// <summary>The known units of the same dimension, the quantity's own unit only if asked for.</summary>
    public IEnumerable<Unit> GetCompatibleUnits(bool includeOwnUnit) =>
        UnitFactory.KnownUnits.Where(u => u.Dimension == Unit.Dimension && (includeOwnUnit || u.Symbol != Unit.Symbol));
}

public static class StaticQuantities
{
    public static Quantity Length { get; } = new(QuantityDomain.Length, UnitFactory.Create("m"));
}

public sealed class Context
{
    private Context()
    {
    }

    public static Context Empty { get; } = new();
}

public static class QuantityFactory
{
    public static IEnumerable<Quantity> GetQuantitiesWithCertainUnit(Unit unit, QuantityDomain domain, Context context)
    {
        yield return new Quantity(domain, unit);
    }
}
