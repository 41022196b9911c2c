/*
 * Builds a PDF report that ranks competitors within each class by their points summed over several
 * competitions. GetEntries goes through the chosen competitions in start-time order. For each one
 * it loads the data into a shared entity layer, recomputes it, and ranks every class group within
 * that competition. It then totals and ranks each class across all competitions. Compose opens one
 * entity layer for the whole pass and puts each class, in key order, on its own page as a table
 * built by CreateTable.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.Linq.Expressions;

namespace SelreLin.App.Reporting.Reports;

/// <summary>
/// Implements a tournament report.<br/>
/// Competitors are grouped by class and ranked by the sum of their points over all competitions.
/// </summary>
internal class TournamentReport(TournamentReportContext context) : TournamentReportBase(context)
{
    /// <summary>
    /// Collects one competitor's results within one class across competitions; Points and Rank stay
    /// null until the totals pass at the end of GetEntries.
    /// </summary>
    private class CompetitorEntry(DataCompetitor dataCompetitor)
    {
        public DataCompetitor DataCompetitor { get; } = dataCompetitor;

        public decimal? Points { get; set; }

        public int? Rank { get; set; }

        public List<CompetitionEntry> CompetitionEntries { get; } = [];
    }

    /// <summary>
    /// One competition's result for a competitor, with points and a rank relative to the same class
    /// group in that competition only.
    /// </summary>
    private class CompetitionEntry(Competitor competitor, decimal? points, int? rank)
    {
        public Competitor Competitor { get; } = competitor;

        public decimal? Points { get; } = points;

        public int? Rank { get; } = rank;
    }

    public override void Compose(IContainer container)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // GetEntries unloads and reloads competition data into this single layer for each
            // competition, so it must live for the whole loop.
            using var entityLayer = new Business.EntityLayer(true);

            foreach (var pair in GetEntries(entityLayer).OrderBy(x => x.Key))
            {
                // The break comes before each table, so every class, the first included, starts on
                // a fresh page.
                column.PageBreak();
                column.Item().Component(CreateTable(pair.Key, pair.Value.Values));
            }
        });
    }

    private TableBuilder CreateTable(string groupName, IEnumerable<CompetitorEntry> entries)
    {
        var builder = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor, false);

        builder.Title(c => c.Text(groupName));

        builder.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth); // Rank
            columns.Relative(5); // Name, Club
            columns.Relative(4); // District, Birthdate
            columns.Const(TableHelpers.RankWidth); // Competition rank
            columns.Const(TableHelpers.PointsWidth); // Points
        });

        builder.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);

            header.Cell(R.Rank.Get()).AlignCenter();
            header.Cell(R.Competitor.Get());
            // Competition spans the district and competition-rank columns, matching the
            // competition rows, which put the competition name across those two columns.
            header.Span(2).Cell(R.Competition.Get());
            header.Cell(R.Points.Get());

            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);

            header.Skip();
            header.Cell(R.Class.Get());
            header.Cell(R.Splits.Get());
            header.Cell(R.Category.Get());
            header.Cell(R.Rank.Get());
        });

        // Competitors with no rank come after ranked ones; equal ranks are ordered by first name.
        foreach (var entry in entries.OrderByNullLast(x => x.Rank).ThenBy(x => x.DataCompetitor.Firstname))
        {
            builder.ContentTable(content =>
            {
                content.DisableBorders();

                content.Cell(entry.Rank).AlignCenter().SemiBold().BorderHorizontal(0.5F).BorderLeft(0.5F);

                CellHelpers.NameClub(content, entry.DataCompetitor).BorderHorizontal(0.5F);
                CellHelpers.DistrictBirthdate(content.Span(2), entry.DataCompetitor).BorderHorizontal(0.5F);

                // F1 prints one decimal place; a null total interpolates as empty text.
                content.Cell($"{entry.Points:F1}").AlignCenter().SemiBold().BorderHorizontal(0.5F).BorderRight(0.5F);

                foreach (var competitionEntry in entry.CompetitionEntries)
                {
                    // Each competition row leaves the rank column blank, then fills the other four
                    // columns, keeping the five-column grid aligned.
                    content.Cell().BorderRight(0.5F);

                    content.Span(2).Cell(competitionEntry.Competitor.Competition.Name!).BorderHorizontal(0.5F);
                    content.Cell(competitionEntry.Rank).AlignRight().BorderHorizontal(0.5F);
                    content.Cell($"{competitionEntry.Points:F1}").AlignCenter().BorderHorizontal(0.5F).BorderRight(0.5F);
                }

                // Empty spacer row across all five columns separates one competitor's block from
                // the next.
                content.Span(5).Cell().Height(6);
            });
        }

        return builder;
    }

    private Dictionary<string, Dictionary<DataCompetitor, CompetitorEntry>> GetEntries(Business.EntityLayer entityLayer)
    {
        // Case-insensitive keys let class names that differ only in case share one table.
        var entries = new Dictionary<string, Dictionary<DataCompetitor, CompetitorEntry>>(StringComparer.OrdinalIgnoreCase);

        // Start-time order fixes the order of each competitor's CompetitionEntries and so of the
        // rows printed under them.
        foreach (var competition in Context.Args.Competitions.OrderBy(x => x.StartTime))
        {
            if (entityLayer.FindItem(competition) is not { } competitionData)
            {
                continue;
            }

            // Unloading first keeps earlier competitions' data from being mixed into this one.
            entityLayer.UnloadCompetitionData();
            entityLayer.LoadCompetitionData(competitionData);

            var computeContext = new ComputeContext(competitionData);
            computeContext.Recompute(ComputeMode.All);

            // Grouping by the lowercased, trimmed name puts "Open " and "open" in one group;
            // competitors lacking a class or DataCompetitor are left out.
            foreach (var competitorGroup in competitionData.Competitors
                .Where(x => x.Class is not null && x.DataCompetitor is not null)
                .GroupBy(x => x.Class?.Name?.ToLower().Trim() ?? string.Empty))
            {
                // The stored name is trimmed, so it matches the grouping key apart from case,
                // which the dictionary comparer ignores.
                var className = competitorGroup.First().Class?.Name?.Trim() ?? string.Empty;
                if (!entries.TryGetValue(className, out var competitorEntries))
                {
                    competitorEntries = [];
                    entries[className] = competitorEntries;
                }

                var competitionPoints = new Dictionary<Competitor, decimal?>();
                var competitionRanks = new Dictionary<Competitor, int?>();

                foreach (var competitor in competitorGroup)
                {
                    if (competitor.DataCompetitor is null)
                    {
                        throw new InvalidOperationException();
                    }

                    var competitorComputed = computeContext[competitor];
                    // Trial rounds are dropped unless IncludeTrial is set;
                    // EnableCombinedTrialRounds decides which round flag marks a trial.
                    var points = computeContext[competitor.Jumps]
                        .Where(x => Context.Args.IncludeTrial || !(competitionData.EnableCombinedTrialRounds ? x.Model.Round.CombinedTrial : x.Model.Round.Trial))
                        .Sum(x => x.Points);
                    if (competitionData.CrossCountryStart && competitorComputed.StartPoints is not null)
                    {
                        // GetValueOrDefault turns a null jump sum into 0 before adding, so null
                        // jumps plus 3.5 start points gives 3.5 rather than null.
                        points = points.GetValueOrDefault() + competitorComputed.StartPoints;
                    }
                    competitionPoints[competitor] = points;
                    // Seeding every competitor with null gives SetRankBy a slot to fill for each
                    // one.
                    competitionRanks[competitor] = null;
                }

                // Ranks competitors against their class group in this competition only, using the
                // points just computed.
                CalculationExtensions.SetRankBy(competitionRanks, x => competitionPoints[x.Key]!, true);

                foreach (var competitor in competitorGroup)
                {
                    if (competitor.DataCompetitor is null)
                    {
                        continue;
                    }

                    // Keying by DataCompetitor joins the same person's results from different
                    // competitions into one entry.
                    if (!competitorEntries.TryGetValue(competitor.DataCompetitor, out var entry))
                    {
                        entry = new CompetitorEntry(competitor.DataCompetitor);
                        competitorEntries[competitor.DataCompetitor] = entry;
                    }

                    entry.CompetitionEntries.Add(new CompetitionEntry(competitor, competitionPoints[competitor], competitionRanks[competitor]));
                }
            }
        }

        foreach (var groupEntry in entries)
        {
            var competitorEntries = groupEntry.Value;
            foreach (var competitorEntry in competitorEntries)
            {
                var entry = competitorEntry.Value;
                // Sum skips nulls, so competition points 10.5 and null total 10.5, and all-null
                // results total 0.
                entry.Points = entry.CompetitionEntries.Sum(x => x.Points);
            }

            // Final ranks are set per class from the totals, independently of the other classes.
            CalculationExtensions.SetRankBy(competitorEntries.Values, x => x.Points!, x => x.Rank, true);
        }

        return entries;
    }
}
