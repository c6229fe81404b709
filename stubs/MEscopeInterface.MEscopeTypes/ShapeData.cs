// Stand-in for the external modal-analysis program's data types: a shape table as that program
// hands it out (its DOFs, its shapes and one row of complex values per shape).
namespace MEscopeInterface.MEscopeTypes;

public enum DOFDirection
{
    X,
    Y,
    Z,
    XRot,
    YRot,
    ZRot,
    Time,
    Temperature,
    Pressure,
    None,
    Rot90CCW,
    Rot180CCW,
    Rot270CCW
}

public class ShapeData
{
    public string Label { get; init; }
    public DOF[] DOFList { get; init; }
    public ShapeItem[] ShapeList { get; init; }

    /// <summary>Data[shape][dof]: one row per shape, one value per entry of <see cref="DOFList"/>.</summary>
    public ComplexValue[][] Data { get; init; }
}

public class DOF
{
    public bool IsPower { get; init; }
    public string MeasurementUnits { get; init; }
    public DegreesOfFreedom DegreesOfFreedom { get; init; }
}

public class DegreesOfFreedom
{
    public RovingDOF RovingDOF { get; init; }
}

public class RovingDOF
{
    public int PointNumber { get; init; }
    public DOFDirection Direction { get; init; }
}

public class ShapeItem
{
    public double ShapeDamping { get; init; }

    /// <summary>The shape's frequency.</summary>
    public double ShapeOrdinate { get; init; }
}

public readonly record struct ComplexValue(double Real, double Imaginary);
