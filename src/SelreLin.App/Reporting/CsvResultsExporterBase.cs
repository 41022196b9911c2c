/*
 * Collects ranked competitors as CSV rows and writes them out. Build sets the result round,
 * recomputes and then lets the subclass's OnBuild add rows through TryAddCompetitor. Export comes
 * afterwards and sorts and writes what was collected. Rows build up in one list, so each Build
 * adds to the rows from earlier calls.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Diagnostics;
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ImportExport;

namespace SelreLin.App.Reporting;

public abstract class CsvResultsExporterBase : ICsvExporter
{
    protected abstract void OnBuild(CsvResultsOptions options, ComputeContext compute, List<Class> classes, Round? round);

    /// <summary>
    /// One output row: rank and class come from the caller, names and club from the data
    /// competitor, and the event fields are copied from the options.
    /// </summary>
    private class CsvCompetitor
    {
        public CsvCompetitor(CsvResultsOptions options, Competitor competitor, int rank, string className)
        {
            var competition = competitor.Competition;
            var dataCompetitor = competitor.DataCompetitor!;
            Rank = rank;
            Firstname = dataCompetitor?.Firstname;
            Lastname = dataCompetitor?.Lastname;
            Club = dataCompetitor?.Club;
            Class = className;
            Exercise = options.Exercise;
            Year = options.Year;
            Date = options.Date;
            EventName = options.EventName;
            EventOrganizer = options.EventOrganizer;

            // Team name is filled only when teams are enabled and otherwise stays null.
            if (competition.EnableTeams)
            {
                var team = competitor.JumpingTeam;
                TeamName = team?.Name;
            }
        }

        public int Rank { get; }
        public string? Firstname { get; }
        public string? Lastname { get; }
        public string? Club { get; }
        public string? TeamName { get; }
        public string? Class { get; }
        public string? Exercise { get; }
        public string? Year { get; }
        public string? Date { get; }
        public string? EventName { get; }
        public string? EventOrganizer { get; }
    }

    private readonly List<CsvCompetitor> _csvCompetitors = [];

    private sealed class CsvCompetitorMap : ClassMap<CsvCompetitor>
    {
        public CsvCompetitorMap()
        {
            // Sets each column's header text; Optional lets a column be absent when reading.
            Map(m => m.Rank).Name("Rank").Optional();
            Map(m => m.Firstname).Name("First name").Optional();
            Map(m => m.Lastname).Name("Last name").Optional();
            Map(m => m.Club).Name("Club").Optional();
            Map(m => m.TeamName).Name("Team name").Optional();
            Map(m => m.Class).Name("Class").Optional();
            Map(m => m.Exercise).Name("Exercise").Optional();
            Map(m => m.Year).Name("Year").Optional();
            Map(m => m.Date).Name("Date").Optional();
            Map(m => m.EventName).Name("Event").Optional();
            Map(m => m.EventOrganizer).Name("Organizer").Optional();
        }
    }

    public void Export(CsvWriter writer)
    {
        // Sorting by class name and then by rank groups each class's results in ascending rank.
        var csvCompetitors = _csvCompetitors
            .OrderBy(x => x.Class)
            .ThenBy(x => x.Rank);

        writer.Context.RegisterClassMap<CsvCompetitorMap>();
        writer.WriteRecords(csvCompetitors);
    }

    public void Build(CsvResultsOptions options, ComputeContext compute, List<Class> classes, Round? round)
    {
        // Without a given round, results run to the last ordered round; Recompute has to precede
        // OnBuild, which reads the ranks.
        compute.SetResultRound(round ?? compute.Competition.RoundsOrdered.LastOrDefault(), false);
        compute.Recompute(ComputeMode.All);
        OnBuild(options, compute, classes, round);
    }

    protected void TryAddCompetitor(CsvResultsOptions options, int? maxRank, int? rank, string className, Competitor competitor)
    {
        // Unranked competitors are skipped, as are ranks above maxRank; a null maxRank means no
        // limit, and a maxRank of 3 keeps ranks 1 to 3.
        if (rank is null || maxRank is not null && rank > maxRank)
            return;
        _csvCompetitors.Add(new CsvCompetitor(options, competitor, rank.Value, className));
    }
}
