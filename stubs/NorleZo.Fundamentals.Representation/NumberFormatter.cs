// Library replacement: formats numbers rounded to significant digits (real behaviour).
using System;
using System.Globalization;

namespace NorleZo.Fundamentals.Representation;

public static class NumberFormatter
{
    /// <summary>
    /// The value rounded to <paramref name="digits"/> significant digits, in the current culture;
    /// trailing zeros are dropped when <paramref name="slim"/> is true.
    /// </summary>
    public static string RoundSignificantSlim(double value, int digits, bool slim)
    {
        if (value == 0 || !double.IsFinite(value))
        {
            return value.ToString(CultureInfo.CurrentCulture);
        }

        int decimalsOf(double v) => digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(v)));

        var scale = Math.Pow(10, decimalsOf(value));
        var rounded = Math.Round(value * scale, MidpointRounding.AwayFromZero) / scale;
        // Rounding may add a digit in front (0.996 -> 1.0), so the decimals are counted again.
        var decimals = Math.Max(0, decimalsOf(rounded));
        return rounded.ToString(slim ? "0." + new string('#', decimals) : "F" + decimals, CultureInfo.CurrentCulture);
    }
}
