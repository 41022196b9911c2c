namespace SelreLin.Lib;

/// <summary>
/// Ski-jumping data rules.
/// </summary>
public static class DataHelpers
{
    /// <summary>A bib is a positive number, or a team bib "team-member" (or "team member") of two positive numbers.</summary>
    public static bool IsValidBib(string? bib)
    {
        var parts = bib?.Trim().Split('-', ' ') ?? [];
        return parts.Length is 1 or 2 && parts.All(x => int.TryParse(x, out var n) && n > 0);
    }

    /// <summary>Style marks go from 0 to 20 in half points.</summary>
    public static decimal? SanitizeStyle(decimal? style) =>
        style == null ? null : Math.Clamp(decimal.Floor(style.Value * 2) / 2, 0m, 20m);

    /// <summary>Distances are measured in half meters, cut toward zero.</summary>
    public static decimal? SanitizeDistance(decimal? distance) =>
        distance == null ? null : decimal.Truncate(distance.Value * 2) / 2;

    /// <summary>Points for a jump to the K-point: 120 on ski-flying hills (K 170 and up), else 60.</summary>
    public static decimal GetKpointPoints(int kPoint) => kPoint >= 170 ? 120m : 60m;

    /// <summary>Points per meter by K-point (FIS table).</summary>
    public static decimal GetMeterValue(int kPoint) => kPoint switch
    {
        < 25 => 4.8m,
        < 30 => 4.4m,
        < 35 => 4.0m,
        < 40 => 3.6m,
        < 50 => 3.2m,
        < 60 => 2.8m,
        < 70 => 2.4m,
        < 80 => 2.2m,
        < 100 => 2.0m,
        < 170 => 1.8m,
        _ => 1.2m,
    };

    /// <summary>A number from a timing device as team bib: the last digit is the member ("32" gives "3-2").</summary>
    public static string? NumberToTeamBib(this string? bib) =>
        bib != null && bib.Length > 1 && bib.All(char.IsDigit) ? bib[..^1] + "-" + bib[^1] : bib;

    public static string? FormatTeamBib(int? teamBib, int? groupBib) =>
        teamBib == null ? null : groupBib == null ? teamBib.ToString() : $"{teamBib}-{groupBib}";

    /// <summary>
    /// Lowest weight (kg) allowed for a body height (cm) and ski length (cm): skis of 145% of the height need BMI 21,
    /// each 2% shorter 0.5 less.
    /// </summary>
    public static decimal? GetMinimumWeight(decimal? height, decimal? skis)
    {
        if (height is not > 0 || skis == null) return null;
        var bmi = 21m - (145m - skis.Value / height.Value * 100m) / 4m;
        var meters = height.Value / 100m;
        return Math.Round(bmi * meters * meters, 1);
    }
}
