// Library replacement: matches a line against a pattern and converts its groups 1..N into typed
// values with invariant culture (real behaviour).
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NorleZo.Fundamentals;

/// <summary>
/// Parse(line) is true when the pattern matches and every group converts; only then are the
/// values replaced. The larger arities extend this class, so the logic lives here once.
/// </summary>
public class RegexParser<T1>
{
    private readonly Regex regex;
    private object[] values;

    public RegexParser(string pattern)
    {
        regex = new Regex(pattern);
    }

    public T1 Value1 => Get<T1>(0);

    public bool Parse(string line)
    {
        var match = regex.Match(line);
        if (!match.Success)
        {
            return false;
        }

        var types = GetType().GetGenericArguments();
        var parsed = new object[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
            try
            {
                // Number parsing allows leading and trailing blanks.
                parsed[i] = Convert.ChangeType(match.Groups[i + 1].Value, types[i], CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or OverflowException)
            {
                return false;
            }
        }

        values = parsed;
        return true;
    }

    protected T Get<T>(int index) => values == null ? default : (T)values[index];
}

public class RegexParser<T1, T2> : RegexParser<T1>
{
    public RegexParser(string pattern)
        : base(pattern)
    {
    }

    public T2 Value2 => Get<T2>(1);
}

public class RegexParser<T1, T2, T3, T4> : RegexParser<T1, T2>
{
    public RegexParser(string pattern)
        : base(pattern)
    {
    }

    public T3 Value3 => Get<T3>(2);

    public T4 Value4 => Get<T4>(3);
}

public class RegexParser<T1, T2, T3, T4, T5, T6, T7> : RegexParser<T1, T2, T3, T4>
{
    public RegexParser(string pattern)
        : base(pattern)
    {
    }

    public T5 Value5 => Get<T5>(4);

    public T6 Value6 => Get<T6>(5);

    public T7 Value7 => Get<T7>(6);
}
