// Library replacement: typed values stored as child elements (or, for the version attribute pair,
// an attribute), written and read with invariant culture (real behaviour).
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NorleZo.Xml;

/// <summary>
/// TryGet* return null when the child element is missing; Get* throw an <see cref="XmlException"/>
/// when it is missing. Both throw an <see cref="XmlException"/> for a malformed value.
/// </summary>
public static class XElementExtensions
{
    private const string VersionName = "Version";

    public static void AddVersionToElement(this XElement element, int version) => element.AddIntToElement(VersionName, version);

    public static int GetVersionFromElement(this XElement element) => required(element.TryGetIntFromElement(VersionName), VersionName);

    public static void AddVersionAttribute(this XElement element, int version) => element.SetAttributeValue(VersionName, version);

    public static int GetVersionAttribute(this XElement element) =>
        required(parse(element.Attribute(VersionName)?.Value, VersionName, XmlConvert.ToInt32), VersionName);

    public static void AddBoolToElement(this XElement element, string name, bool value) => element.Add(new XElement(name, value));

    public static bool GetBoolFromElement(this XElement element, string name) => required(element.TryGetBoolFromElement(name), name);

    public static bool? TryGetBoolFromElement(this XElement element, string name) => parse(element.Element(name)?.Value, name, XmlConvert.ToBoolean);

    public static void AddDoubleToElement(this XElement element, string name, double value) => element.Add(new XElement(name, value));

    public static double? TryGetDoubleFromElement(this XElement element, string name) => parse(element.Element(name)?.Value, name, XmlConvert.ToDouble);

    public static void AddIntToElement(this XElement element, string name, int value) => element.Add(new XElement(name, value));

    public static int? TryGetIntFromElement(this XElement element, string name) => parse(element.Element(name)?.Value, name, XmlConvert.ToInt32);

    // omitWhenNull: true writes nothing for a null value; false writes an empty element (read back as "").
    public static void AddStringToElement(this XElement element, string name, string value, bool omitWhenNull)
    {
        if (value != null || !omitWhenNull)
        {
            element.Add(new XElement(name, value));
        }
    }

    public static string GetStringFromElement(this XElement element, string name) =>
        element.Element(name)?.Value ?? throw new XmlException($"Element '{name}' is missing in '{element.Name}'.");

    public static void AddEnumToElement<TEnum>(this XElement element, string name, TEnum value) where TEnum : struct, Enum =>
        element.Add(new XElement(name, value.ToString()));

    public static TEnum? TryGetEnumFromElement<TEnum>(this XElement element, string name) where TEnum : struct =>
        parse(element.Element(name)?.Value, name, Enum.Parse<TEnum>);

    /// <summary>Blank-separated numbers of an attribute (invariant culture); null when it is missing.</summary>
    internal static double[] GetDoublesFromAttribute(this XElement element, string name) =>
        element.Attribute(name)?.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(XmlConvert.ToDouble).ToArray();

    internal static string ToXmlString(params double[] values) => string.Join(" ", values.Select(XmlConvert.ToString));

    private static T? parse<T>(string text, string name, Func<string, T> convert) where T : struct
    {
        try
        {
            return text == null ? null : convert(text.Trim());
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
        {
            throw new XmlException($"Value '{text}' of '{name}' is malformed.", ex);
        }
    }

    private static T required<T>(T? value, string name) where T : struct =>
        value ?? throw new XmlException($"'{name}' is missing.");
}
