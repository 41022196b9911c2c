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
}
