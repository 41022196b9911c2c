/*
 * Lookups on the CupGroup and StatusFlag enums: a fixed display order of cup groups, the
 * development level of each group, and text, sort rank and tests for status flags.
 */
namespace SelreLin.Core.Data;

public static class TypeExtensions
{
    #region CupGroup Extensions
    /// <summary>
    /// Lists all nine groups: None first, then WC, COC, FIS and Elite, then A to D.
    /// </summary>
    public static readonly Array OrderedCupGroups = new[] { CupGroup.None, CupGroup.WC, CupGroup.COC, CupGroup.FIS, CupGroup.Elite, CupGroup.A, CupGroup.B, CupGroup.C, CupGroup.D };
    public static CupDevelopmentLevel ToLevel(this CupGroup group)
    {
        // WC, COC, FIS and Elite all map to the Elite level, A to D map to the level of the same
        // name, and anything else gives None.
        return group switch
        {
            CupGroup.WC => CupDevelopmentLevel.Elite,
            CupGroup.COC => CupDevelopmentLevel.Elite,
            CupGroup.FIS => CupDevelopmentLevel.Elite,
            CupGroup.Elite => CupDevelopmentLevel.Elite,
            CupGroup.A => CupDevelopmentLevel.A,
            CupGroup.B => CupDevelopmentLevel.B,
            CupGroup.C => CupDevelopmentLevel.C,
            CupGroup.D => CupDevelopmentLevel.D,
            _ => CupDevelopmentLevel.None
        };
    }
    #endregion
    #region StatusFlag Extensions
    public static string ToFlagString(this StatusFlag status)
    {
        // Only the four result flags have text; None, OK, Warning, Advice and any other value give
        // an empty string.
        return status switch
        {
            StatusFlag.DNS => "DNS",
            StatusFlag.DNF => "DNF",
            StatusFlag.DSQ => "DSQ",
            StatusFlag.NPS => "NPS",
            _ => "",
        };
    }
    public static int ToRankingOrder(this StatusFlag status)
    {
        // An ascending sort puts unflagged entries (0) first, then DSQ, DNF, DNS and NPS.
        return status switch
        {
            StatusFlag.DSQ => 1,
            StatusFlag.DNF => 2,
            StatusFlag.DNS => 3,
            StatusFlag.NPS => 4,
            _ => 0,
        };
    }
    /// <summary>
    /// True for every value except None, including OK, Warning and Advice; use IsAnyFlag to test
    /// only for DSQ, DNF, DNS or NPS.
    /// </summary>
    public static bool IsAny(this StatusFlag status) => !status.IsNone();
    public static bool IsNone(this StatusFlag status) => status == StatusFlag.None;
    public static bool IsDns(this StatusFlag status) => status == StatusFlag.DNS;
    public static bool IsDnf(this StatusFlag status) => status == StatusFlag.DNF;
    public static bool IsDsq(this StatusFlag status) => status == StatusFlag.DSQ;
    public static bool IsNps(this StatusFlag status) => status == StatusFlag.NPS;
    public static bool IsAdvice(this StatusFlag status) => status == StatusFlag.Advice;
    public static bool IsOk(this StatusFlag status) => status == StatusFlag.OK;
    public static bool IsWarning(this StatusFlag status) => status == StatusFlag.Warning;
    public static bool IsDnsNps(this StatusFlag status) => status == StatusFlag.DNS || status == StatusFlag.NPS;
    public static bool IsAnyFlag(this StatusFlag status) => status is StatusFlag.DSQ or StatusFlag.DNF or StatusFlag.DNS or StatusFlag.NPS;
    #endregion
}
