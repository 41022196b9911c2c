/*
 * A flat CSV row for one competitor. Its values come from a Competitor, its class and its
 * DataCompetitor when exporting. When importing, CsvHelper creates it through the parameterless
 * constructor and fills it. IntermediateCompetitorMap sets the header names.
 */
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.TypeConverters;
using CsvHelper.Configuration.Attributes;
using SelreLin.App.Data.Entities;

namespace SelreLin.App.ImportExport;

public class IntermediateCompetitor
{
    /// <summary>
    /// The names default to empty strings. They are the only columns the map requires.
    /// </summary>
    public string Firstname { get; set; } = "";

    public string Lastname { get; set; } = "";

    public IntermediateCompetitor() { }

    public IntermediateCompetitor(Competitor competitor)
    {
        DataCompetitor? dataCompetitor = competitor.DataCompetitor;
        // The exported bib is the competitor's DisplayBib string.
        Bib = competitor.DisplayBib;
        Class = competitor.Class?.Name;
        // Hill is null when the competitor has no class or the class has no hill.
        Hill = competitor.Class?.Hill?.Name;
        Combined = competitor.Combined;
        FISCode = dataCompetitor?.FISCode;
        // Without a DataCompetitor, the personal fields become empty names, null values and
        // Gender.None.
        Firstname = dataCompetitor?.Firstname ?? "";
        Lastname = dataCompetitor?.Lastname ?? "";
        Birthdate = dataCompetitor?.Birthdate;
        Gender = dataCompetitor?.Gender ?? Gender.None;
        Club = dataCompetitor?.Club;
        District = dataCompetitor?.District;
        Team = dataCompetitor?.Team;
        Nation = dataCompetitor?.Nation;
    }

    public string? Bib { get; set; }

    public string? Class { get; set; }

    public string? Hill { get; set; }

    public bool Combined { get; set; }

    public int? FISCode { get; set; }

    public DateTime? Birthdate { get; set; }

    public Gender Gender { get; set; }

    public string? Club { get; set; }

    public string? District { get; set; }

    public string? Team { get; set; }

    public string? Nation { get; set; }
}
