// Library replacement: the value range a colour band maps onto its colours (plain value with
// equality).
namespace NorleZo.Fundamentals.Graphics;

public sealed record ColorBand(double Min, double Max);
