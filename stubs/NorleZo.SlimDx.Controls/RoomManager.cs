// Stand-in for the host suite's 3-D room control: holds the view size and the camera
// (rotation, zoom, pan) and publishes camera changes; nothing is rendered.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media.Media3D;

namespace NorleZo.SlimDx.Controls;

public interface IRoomManagerProvider
{
    RoomManager RoomManager { get; }
}

public record RoomCamera(Quaternion Rotation, double Zoom, Vector Pan)
{
    public static RoomCamera Default { get; } = new(Quaternion.Identity, 1, new Vector());
}

public class RoomManager
{
    private readonly BehaviorSubject<RoomCamera> camera = new(RoomCamera.Default);

    /// <summary>The size of the view on screen, set by the control that shows it.</summary>
    public Size View { get; set; }

    /// <summary>Setting a different camera publishes it on <see cref="CameraState"/>.</summary>
    public RoomCamera Camera
    {
        get => camera.Value;
        set
        {
            if (camera.Value != value)
            {
                camera.OnNext(value);
            }
        }
    }

    public IObservable<RoomCamera> CameraState => camera.AsObservable();

    /// <summary>Returns the chosen parts of the camera to their defaults.</summary>
    public void Reset(bool rotation, bool zoom, bool pan)
    {
        var current = Camera;
        Camera = new RoomCamera(rotation ? RoomCamera.Default.Rotation : current.Rotation,
                            zoom ? RoomCamera.Default.Zoom : current.Zoom,
                            pan ? RoomCamera.Default.Pan : current.Pan);
    }
}
