/*
 * Small math helpers, whose nullable versions return null for null input.
 */
namespace SelreLin.Lib.Extensions;

public static class MathExtensions
{
    public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
    {
        return val.CompareTo(min) < 0
            ? min
            : val.CompareTo(max) > 0
            ? max
            : val;
    }

    public static decimal? Round(this decimal? value, int decimals)
    {
        // AwayFromZero rounds midpoints outward: 2.345 to two decimals gives 2.35, not the
        // banker's 2.34.
        return value == null ? null : Math.Round(value.Value, decimals, MidpointRounding.AwayFromZero);
    }

    public static double? Abs(this double? value)
    {
        return value == null ? null : Math.Abs((double)value);
    }
}
