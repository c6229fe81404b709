// Library replacement: the 3-D bar graph settings (its colour band) with XML persistence
// (real behaviour).
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using NorleZo.Fundamentals.Graphics;
using NorleZo.Xml;

namespace NorleZo.ThreeDModel;

public class ThreeDBargraphConfig
{
    public ColorBandState ColorBandState { get; } = new();

    /// <summary>An element named ThreeDBargraphConfig holding a ColorBand element with Min and Max.</summary>
    public XElement ToXml(IStorageContext context)
    {
        var band = ColorBandState.ColorBand;
        return new XElement("ThreeDBargraphConfig", new XElement("ColorBand", new XAttribute("Min", band.Min), new XAttribute("Max", band.Max)));
    }

    /// <summary>Null for a null element; a missing colour band keeps the default band.</summary>
    public static ThreeDBargraphConfig FromXml(XElement element, IStorageContext context)
    {
        if (element == null)
        {
            return null;
        }

        var config = new ThreeDBargraphConfig();
        if (element.Element("ColorBand") is { } band)
        {
            config.ColorBandState.ColorBand = new ColorBand((double)band.Attribute("Min"), (double)band.Attribute("Max"));
        }

        return config;
    }
}

/// <summary>
/// The current colour band; the observable replays it to new subscribers and then publishes each
/// change. Setting a band equal to the current one publishes nothing.
/// </summary>
public class ColorBandState
{
    private readonly BehaviorSubject<ColorBand> colorBand = new(new ColorBand(0, 1));

    public IObservable<ColorBand> ColorBandObservable => colorBand.AsObservable();

    public ColorBand ColorBand
    {
        get => colorBand.Value;
        set
        {
            if (!Equals(colorBand.Value, value))
            {
                colorBand.OnNext(value);
            }
        }
    }
}
