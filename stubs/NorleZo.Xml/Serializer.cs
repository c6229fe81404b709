// Library replacement: writes and reads a page format as an element named PageFormat
// (real behaviour).
using System.Xml.Linq;
using NorleZo.Presentation;

namespace NorleZo.Xml;

public static class Serializer
{
    public static XElement Serialize(PageFormat value, IStorageContext context) =>
        new("PageFormat", new XAttribute("Width", value.Width), new XAttribute("Height", value.Height));

    /// <summary>Reads a <see cref="PageFormat"/>, the one type this serializer writes.</summary>
    public static T Deserialize<T>(XElement element, IStorageContext context) =>
        (T)(object)new PageFormat((double)element.Attribute("Width"), (double)element.Attribute("Height"));
}
