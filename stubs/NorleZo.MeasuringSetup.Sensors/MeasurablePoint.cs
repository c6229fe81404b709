// Library replacement: a measurable point with its number and optional position (real behaviour).
using System.Windows.Media.Media3D;

namespace NorleZo.MeasuringSetup.Sensors;

public class MeasurablePoint(int number, Vector3D? position)
{
    public bool HasPosition() => position.HasValue;

    public int GetNumber() => number;

    /// <summary>Throws an InvalidOperationException when the point has no position.</summary>
    public Vector3D GetPosition() => position.Value;
}
