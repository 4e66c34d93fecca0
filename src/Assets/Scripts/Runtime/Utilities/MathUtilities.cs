/// <summary>
/// Rounds a decimal to the nearest 0.05 by scaling by 20, rounding to a whole number and dividing
/// back (1.23 gives 24.6, then 25, then 1.25). Math.Round on a decimal rounds midpoints to even, so
/// 1.225 gives 24.5, then 24, then 1.20.
/// </summary>
public static class MathUtilities
{
    public static decimal RoundToFiveCents(decimal input)
    {
        return System.Math.Round(input * 20) / 20;
    }
}
