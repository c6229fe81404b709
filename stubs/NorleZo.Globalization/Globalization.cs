// Library replacement: enum display names from resources, and the help-topic contracts
// (real behaviour).
using System;
using System.Reflection;

namespace NorleZo.Globalization;

public enum OnlineHelpTopic
{
    UserManual_ArtemiSuite_ShapeComparison,
    ShapeComparisonDocument
}

public enum HelpTopic
{
    ShapeComparison
}

public interface IHelpTopicIdProvider
{
    HelpTopic HelpTopicId { get; }
}

public interface IHelpContext
{
    OnlineHelpTopic HelpTopicID { get; }
}

/// <summary>Names the resource string (a static property of the resource type) that describes an enum value.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class DescriptionResourceAttribute : Attribute
{
    public DescriptionResourceAttribute(string resourceName, Type resourceType)
    {
        ResourceName = resourceName;
        ResourceType = resourceType;
    }

    public string ResourceName { get; }

    public Type ResourceType { get; }
}

public static class EnumDisplayExtensions
{
    /// <summary>The resource string the value's DescriptionResource names, else the value's name.</summary>
    public static string GetDisplayName(this Enum value)
    {
        var name = value.ToString();
        var attribute = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionResourceAttribute>();
        var property = attribute?.ResourceType.GetProperty(attribute.ResourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        return property?.GetValue(null) as string ?? name;
    }
}
