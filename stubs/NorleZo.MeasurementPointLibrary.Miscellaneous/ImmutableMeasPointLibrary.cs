// Library replacement: a read-only measurement point library whose skeleton and model hold its
// positioned points (real behaviour).
using System.Collections.Generic;
using System.Linq;
using NorleZo.MeasurementPointLibrary.Models;
using NorleZo.MeasuringSetup.Sensors;
using NorleZo.ThreeDModel;

namespace NorleZo.MeasurementPointLibrary.Miscellaneous;

public sealed class ImmutableMeasPointLibrary : IMeasPointLibrary
{
    public ImmutableMeasPointLibrary(IReadOnlyList<MeasurablePoint> measurablePoints)
    {
        MeasurablePoints = measurablePoints;
        var positioned = measurablePoints.Where(p => p.HasPosition()).ToList();
        ThreeDSkeletonModel = new ThreeDSkeleton(positioned);
        ThreeDModel = new NorleZo.ThreeDModel.ThreeDModel(positioned);
    }

    public IEnumerable<MeasurablePoint> MeasurablePoints { get; }

    public ThreeDSkeleton ThreeDSkeletonModel { get; }

    public NorleZo.ThreeDModel.ThreeDModel ThreeDModel { get; }
}
