// Library replacement: a complex number of two doubles (real behaviour).
using System;

namespace NorleZo.Fundamentals.Data;

public struct ComplexDouble : IEquatable<ComplexDouble>
{
    public ComplexDouble(double real, double imaginary)
    {
        Real = real;
        Imag = imaginary;
    }

    public static ComplexDouble Zero => default;

    public double Real { get; private set; }

    public double Imag { get; private set; }

    /// <summary>The phase angle in radians; setting it keeps the magnitude.</summary>
    public double PhaseRad
    {
        get => Math.Atan2(Imag, Real);
        set
        {
            var magnitude = double.Hypot(Real, Imag);
            Real = magnitude * Math.Cos(value);
            Imag = magnitude * Math.Sin(value);
        }
    }

    public static implicit operator ComplexDouble(double real) => new(real, 0);

    public static bool operator ==(ComplexDouble a, ComplexDouble b) => a.Equals(b);

    public static bool operator !=(ComplexDouble a, ComplexDouble b) => !a.Equals(b);

    public bool Equals(ComplexDouble other) => Real.Equals(other.Real) && Imag.Equals(other.Imag);

    public override bool Equals(object obj) => obj is ComplexDouble other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Real, Imag);
}
