/*
 * Null-or-blank checks with nullability hints, and title casing of names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace SelreLin.Lib.Extensions;

public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? data)
        => string.IsNullOrWhiteSpace(data);

    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? data)
        => string.IsNullOrEmpty(data);

    public static string ToTitleCase(this string lastname)
    {
        // Lowercasing first matters because ToTitleCase leaves all-caps words unchanged, so
        // SMITH-JONES becomes Smith-Jones. Null or empty input is returned as it is.
        return string.IsNullOrEmpty(lastname)
            ? lastname
            : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(lastname.ToLower());
    }
}
