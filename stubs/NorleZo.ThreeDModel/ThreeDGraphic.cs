// Stand-in for the host suite's 3-D graphic (the renderer): holds its data sources per slot,
// its room camera and interaction, and its shape animation controller; draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using NorleZo.SlimDx.Controls;
using NorleZo.Xml;

namespace NorleZo.ThreeDModel;

public enum Interaction
{
    Rotation
}

public class ThreeDGraphic : IRoomManagerProvider, IDisposable
{
    private readonly ShapeAnimationController animationController;

    public ThreeDGraphic()
    {
        animationController = new ShapeAnimationController(DataSources);
        Interactions = new Interactions(animationController);
    }

    public RoomManager RoomManager { get; } = new();

    public DataSources DataSources { get; } = new();

    public Interactions Interactions { get; }

    /// <summary>The interaction and the camera, as an element named ThreeDGraphic.</summary>
    public XElement ToXml(IStorageContext context)
    {
        var camera = RoomManager.Camera;
        return new XElement("ThreeDGraphic",
                            new XElement("Interaction", Interactions.Interaction),
                            new XElement("Rotation", camera.Rotation.ToString(CultureInfo.InvariantCulture)),
                            new XElement("Zoom", camera.Zoom),
                            new XElement("Pan", camera.Pan.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>Restores what <see cref="ToXml"/> wrote; a null element or missing parts change nothing.</summary>
    public void FromXml(XElement element, IStorageContext context)
    {
        if (Enum.TryParse((string)element?.Element("Interaction"), out Interaction interaction))
        {
            Interactions.Interaction = interaction;
        }

        if (element?.Element("Zoom") is { } zoom)
        {
            RoomManager.Camera = new RoomCamera(Quaternion.Parse((string)element.Element("Rotation")), (double)zoom,
                                            Vector.Parse((string)element.Element("Pan")));
        }
    }

    public void Dispose() => animationController.Dispose();
}

/// <summary>The objects a graphic shows, by slot (the module puts the model in 0 and the skeleton in 1).</summary>
public class DataSources
{
    private readonly Dictionary<int, object> sources = new();
    private readonly Subject<int> changed = new();

    public object this[int index] => sources.GetValueOrDefault(index);

    public bool HasData => sources.Values.Any(s => s is not null);

    /// <summary>Publishes the slot that was set.</summary>
    public IObservable<int> Changed => changed.AsObservable();

    public void Set(int index, object source)
    {
        sources[index] = source;
        changed.OnNext(index);
    }
}

public class Interactions(ShapeAnimationController animationController)
{
    public Interaction Interaction { get; set; }

    public ShapeAnimationController EnableShapeAnimationInteraction() => animationController;
}
