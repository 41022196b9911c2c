/*
 * Counts for each KombiMode: the quarter count is 25, 20 or 16 (0 for an unmatched mode); the semi
 * count is 10 for Mode25_10 and Mode20_10 and 8 otherwise; the semi heat size is 5 or 4 on the
 * same split, so semi count divided by heat size is 2 in every mode.
 */
namespace SelreLin.Core.Data;
public static class KombiModeExtensions
{
    public static int GetQuarterCount(this KombiMode mode)
    {
        return mode switch
        {
            KombiMode.Mode25_10 => 25,
            KombiMode.Mode20_10 or KombiMode.Mode20_8 => 20,
            KombiMode.Mode16_8 => 16,
            _ => 0
        };
    }
    public static int GetSemiCount(this KombiMode mode)
    {
        return mode switch
        {
            KombiMode.Mode25_10 or KombiMode.Mode20_10 => 10,
            _ => 8
        };
    }
    public static int GetSemiHeatSize(this KombiMode mode)
    {
        return mode switch
        {
            KombiMode.Mode25_10 or KombiMode.Mode20_10 => 5,
            _ => 4
        };
    }
}
