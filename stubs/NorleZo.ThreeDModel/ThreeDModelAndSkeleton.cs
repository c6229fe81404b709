// Library replacement: the 3-D model and skeleton of a measurement point library, each holding
// the library's positioned points (minimal: no geometry beyond the points).
using System.Collections.Generic;
using NorleZo.MeasuringSetup.Sensors;

namespace NorleZo.ThreeDModel;

public class ThreeDModel(IEnumerable<MeasurablePoint> measurablePoints)
{
    public IEnumerable<MeasurablePoint> MeasurablePoints { get; } = measurablePoints;
}

public class ThreeDSkeleton(IEnumerable<MeasurablePoint> measurablePoints)
{
    public IEnumerable<MeasurablePoint> MeasurablePoints { get; } = measurablePoints;
}
