/*
 * Turns one imported functionary record into a display name and a role. Style-judge roles are
 * recognised after lower-casing and reduced to a single upper-case letter with Style set. The name
 * gets an organization suffix chosen by the competition type. The parameterless constructor lets
 * the JSON serializer rebuild saved lists.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using static SelreLin.Core.ImportExport.SportsAdmin;

namespace SelreLin.App.ImportExport;

public class ParsedFunctionary
{
    public string? Role { get; set; }
    public string? Name { get; set; }
    public bool Style { get; set; }

    public ParsedFunctionary()
    {
    }

    public ParsedFunctionary(SaFunctionary functionary, string? competitionType)
    {
        Name = FormatName(functionary, competitionType);
        // Example: "Dommer B" is lower-cased to "dommer b", group 1 captures "b", and the result
        // is Role "B" with Style true. "Dommer F" does not match, so Role keeps the raw text and
        // Style stays false.
        var match = StyleRoleRegex.Match(functionary.Role?.ToLower() ?? "");
        if (match is { Success: true, Groups.Count: >= 2})
        {
            Style = true;
            Role = match.Groups[1].Value.FirstOrDefault().ToString().ToUpper();
        }
        else
        {
            Role = functionary.Role;
        }
    }

    private static readonly Regex StyleRoleRegex = new("^(?:(?:dommer|stil|style) ?)?([abcde])$");

    private static string? FormatName(SaFunctionary functionary, string? competitionType)
    {
        if (string.IsNullOrEmpty(functionary.Name))
        {
            return null;
        }
        // A null or unknown competition type falls back to Region, the same as the national series
        // types.
        var organization = competitionType?.ToLower() switch
        {
            "norgescup" or "landsrenn" or "rekruttcup" or "regionsrenn" => functionary.Region,
            "kretsrenn" or "klubbrenn" or "sonerenn" or "karusell" or "karusellrenn" => functionary.Organization,
            "internasjonal" or "internasjonalt" => functionary.CountryCode,
            _ => functionary.Region,
        };
        if (!string.IsNullOrEmpty(organization))
        {
            // A trailing " skikrets" or " skikrins" is cut off in any letter case. For example,
            // "Oslo Skikrets" gives the name "Name, Oslo".
            organization = Regex.Replace(organization, " (skikrets|skikrins)$", "", RegexOptions.IgnoreCase);
            return $"{functionary.Name}, {organization}".Trim();
        }
        return functionary.Name;
    }
}
