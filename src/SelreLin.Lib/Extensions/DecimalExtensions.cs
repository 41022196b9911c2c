namespace SelreLin.Lib.Extensions;

public static class DecimalExtensions
{
    /// <summary>Cuts the value to the given number of decimals (toward zero).</summary>
    public static decimal? Truncate(this decimal? value, int decimals)
    {
        if (value == null) return null;
        var factor = (decimal)Math.Pow(10, decimals);
        return decimal.Truncate(value.Value * factor) / factor;
    }
}
