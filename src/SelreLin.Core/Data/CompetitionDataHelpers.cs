/*
 * Extension lookups for competition data: a point factor for each combined format, and a landing
 * description text for each landing value.
 */
using SelreLin.Core.Properties;

namespace SelreLin.Core.Data;

public static class CompetitionDataHelpers
{
    /// <summary>
    /// Individual, SuperSprint and KombiSprint share 15; MassStart gives 20, TeamSprint 30 and Team
    /// 45; any other format yields null, so callers must handle a missing factor.
    /// </summary>
    public static decimal? GetPointFactor(this CombinedFormat combinedFormat)
    {
        int INDIVIDUAL_FEI_CWC = 15;
        int MASS_START_FEI_CWC = 20;
        int TEAM_FEI_CWC = 45;
        int TEAM_SPRINT_FEI_CWC = 30;
        return combinedFormat switch
        {
            CombinedFormat.Individual => INDIVIDUAL_FEI_CWC,
            CombinedFormat.SuperSprint => INDIVIDUAL_FEI_CWC,
            CombinedFormat.KombiSprint => INDIVIDUAL_FEI_CWC,
            CombinedFormat.MassStart => MASS_START_FEI_CWC,
            CombinedFormat.Team => TEAM_FEI_CWC,
            CombinedFormat.TeamSprint => TEAM_SPRINT_FEI_CWC,
            _ => null
        };
    }

    /// <summary>
    /// Uses the same 1 to 6 mapping as LandingDescriptionConverter, but out-of-range values return
    /// null instead of an empty string.
    /// </summary>
    public static string? GetLandingDescription(this int landing)
    {
        return landing switch
        {
            1 => R.LandingDescription1.Get(),
            2 => R.LandingDescription2.Get(),
            3 => R.LandingDescription3.Get(),
            4 => R.LandingDescription4.Get(),
            5 => R.LandingDescription5.Get(),
            6 => R.LandingDescription6.Get(),
            _ => null
        };
    }
}
