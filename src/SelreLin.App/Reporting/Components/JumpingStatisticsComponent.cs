/*
 * Builds a PDF statistics table for the given rounds of one class or team class, with one row for
 * each gate used in a round. Compose takes the rounds from the report arguments and asks the
 * context's compute helpers for the valid jumps of this class's competitors. It groups those jumps
 * by gate and fills each row with the gate, the jump count, and the minimum, maximum and average
 * distance and speed. GetStats supplies the minimum, maximum and average, and CountNations
 * supplies the competitor and country counts that appear once per round.
 */
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Reporting.Components;

internal class JumpingStatisticsComponent : IComponent
{
    private readonly CompetitionReportContext _context;
    /// <summary>
    /// Competitors whose jumps are counted; both public constructors copy them into a new list with
    /// a collection spread.
    /// </summary>
    private readonly List<Competitor> _classCompetitors;

    public JumpingStatisticsComponent(CompetitionReportContext context, Class cls)
        : this(context, [.. cls.Competitors])
    {
    }

    public JumpingStatisticsComponent(CompetitionReportContext context, TeamClass cls)
        : this(context, [.. cls.Competitors])
    {
    }

    private JumpingStatisticsComponent(CompetitionReportContext context, List<Competitor> classCompetitors)
    {
        _context = context;
        _classCompetitors = classCompetitors;
    }

    public void Compose(IContainer container)
    {
        // Rounds must be set in the report arguments; if they are null, this throws before any
        // table is built.
        Round[] rounds = _context.Args.Rounds ?? throw new InvalidOperationException();

        var b = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor);
        b.HeaderBackground = TableHelpers.DetailsBackgroundColor;

        b.Title(c => c.Text(R.Statistics.Get()).SemiBold().FontSize(9).FontColor(TableHelpers.DetailsHeaderColor));

        // The table has 13 columns, so each header row and each content row below must fill
        // exactly 13 cells, counting spans.
        b.Columns(columns =>
        {
            columns.Relative();
            columns.Const(52); // start-end
            columns.Const(32); // gate
            columns.Const(40); // qual
            columns.Const(32); // distance min
            columns.Const(32); // distance max
            columns.Const(32); // distance avg
            columns.Const(33); // speed min
            columns.Const(33); // speed max
            columns.Const(33); // speed avg
            columns.Const(33); // start list
            columns.Const(33); // judged list
            columns.Const(33); // qual list
        });

        b.HeaderTable(header =>
        {
            TextStyle headerStyle = TextStyle.Default.SemiBold().FontSize(8);
            TextStyle subHeaderStyle = TextStyle.Default.FontSize(7);

            header.DefaultTextStyle(headerStyle);
            header.Cell(R.Round.Get()).AlignLeft(3);
            header.Cell(R.StatisticsShort.Get()).AlignRight(3).BorderRight(0.5f);
            header.Cell(R.Gate.Get()).AlignCenter();
            header.Cell(R.Quatlification.Get()).AlignCenter();
            header.Span(3).Cell(R.Distance.Get() + " [m]").AlignCenter();
            header.Span(3).Cell(R.Speed.Get() + " [" + R.KmH.Get() + "]").AlignCenter();
            header.Span(3).Cell(R.Points.Get()).AlignCenter().BorderLeft(0.5f);

            header.DefaultTextStyle(subHeaderStyle);
            // Round HEADERS:
            header.Span(2).Cell().BorderRight(0.5f);
            // Leaves the gate and qualification columns empty in the sub-header row, because their
            // captions are only in the first header row.
            header.Span(2).Skip();

            // Round specific header:
            header.Cell(R.Min.Get()).AlignCenter();
            header.Cell(R.Max.Get()).AlignCenter();
            header.Cell(R.Average.Get()).AlignCenter();
            header.Cell(R.Min.Get()).AlignCenter();
            header.Cell(R.Max.Get()).AlignCenter();
            header.Cell(R.Average.Get()).AlignCenter();
            header.Cell(R.Started.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Judged.Get()).AlignCenter();
            header.Cell(R.Overall.Get()).AlignCenter();
        });

        // Gives every content cell a minimum height, and adds a top border only to the first row
        // of a round so that rounds are visibly separated; isFirst is read here but never changed.
        CellBuilder stylizeCell(CellBuilder c, ref bool isFirst)
        {
            c = c.MinHeight(13);
            if (isFirst)
            {
                c = c.BorderTop(0.5f);
            }
            return c;
        }

        b.ContentTable(content =>
        {
            content.DefaultTextStyle(TextStyle.Default.FontSize(8));

            foreach (var round in rounds)
            {
                // Reset for each round, so only the first gate row of a round shows the round
                // name, time and counts.
                bool isFirst = true;

                var jumps = _context.Compute.Helpers.ValidJumps(round, _classCompetitors)
                    .ToList();

                // Competitors statistics
                (int totalCompetitors, int totalCountries) = CountNations(jumps);
                (int judgedCompetitors, int judgedCountries) = CountNations(jumps
                    .Where(x => !x.Status.IsDnsNps() && x.HasJumped())
                    .ToList());
                (int qualCompetitors, int qualCountires) = CountNations(jumps
                    .Where(x => !x.HasFlag() && x.HasFinished(true))
                    .ToList());

                // Jumps without a gate and DNS/NPS jumps are dropped, and the rest are grouped
                // into one row per gate in ascending gate order; a round with no such jumps adds
                // no rows at all, not even its counts.
                var gates = jumps
                    .Where(x => x.Gate != null && !x.Status.IsDnsNps())
                    .GroupBy(x => x.Gate)
                    .OrderBy(x => x.Key);

                foreach (var g in gates)
                {
                    int? gateId = g.Key;
                    var groupJumps = g.ToList();

                    var distanceStats = GetStats(groupJumps, x => x.Distance);
                    var speedStats = GetStats(groupJumps, x => x.Speed);

                    // The first row names the round and its start-end time; later rows of the same
                    // round span those two columns with an empty cell.
                    if (isFirst)
                    { 
                        stylizeCell(content.Cell(round.Name).AlignLeft(3), ref isFirst);
                        stylizeCell(content.Cell(DataHelpers.FormatRoundStartEndTime(round)), ref isFirst).AlignRight(3);
                    }
                    else
                    {
                        stylizeCell(content.Span(2).Cell(), ref isFirst);
                    }

                    stylizeCell(content.Cell(gateId).AlignCenter().BorderVertical(0.5f), ref isFirst);
                    // Placed under the qualification header, this shows how many grouped jumps
                    // used this gate.
                    stylizeCell(content.Cell(groupJumps.Count).AlignCenter().BorderVertical(0.5f), ref isFirst);

                    // Distance Statistics
                    stylizeCell(content.Cell($"{distanceStats.Min:F1}").AlignCenter().BorderLeft(0.5f), ref isFirst);
                    stylizeCell(content.Cell($"{distanceStats.Max:F1}").AlignCenter(), ref isFirst);
                    stylizeCell(content.Cell($"{distanceStats.Avg:F1}").AlignCenter().BorderRight(0.5f), ref isFirst);

                    // Speed Statistics
                    stylizeCell(content.Cell($"{speedStats.Min:F1}").AlignCenter().BorderLeft(0.5f), ref isFirst);
                    stylizeCell(content.Cell($"{speedStats.Max:F1}").AlignCenter(), ref isFirst);
                    stylizeCell(content.Cell($"{speedStats.Avg:F1}").AlignCenter().BorderRight(0.5f), ref isFirst);

                    // The three per-round counts print as "competitors/countries" only on the
                    // first gate row, for example "50/12".
                    if (isFirst)
                    {
                        stylizeCell(content.Cell($"{totalCompetitors}/{totalCountries}").AlignCenter(), ref isFirst); // start list
                        stylizeCell(content.Cell($"{judgedCompetitors}/{judgedCountries}").AlignCenter(), ref isFirst); // judged list
                        stylizeCell(content.Cell($"{qualCompetitors}/{qualCountires}").AlignCenter(), ref isFirst); // qual list
                    }
                    else
                    {
                        // One empty cell spanning three columns keeps the row at 13 cells.
                        stylizeCell(content.Span(3).Cell(), ref isFirst); // empty counts for each following row
                    }

                    // Cleared after the first row so that later gate rows of this round get blank
                    // spans and no top border.
                    isFirst = false;
                }
            }
        });

        container.Component(b);
    }

    /// <summary>
    /// Min, Max and Average on nullable decimals ignore null values and return null for an empty or
    /// all-null list, which the F1 format then prints as empty text; for example, distances 120.6,
    /// null and 118.0 give 118.0, 120.6 and 119.3.
    /// </summary>
    private (decimal? Min, decimal? Max, decimal? Avg) GetStats(IEnumerable<Jump> jumps, Func<Jump, decimal?> valueFunc)
    {
        var values = jumps.Select(valueFunc).ToList();
        decimal? min = values.Min();
        decimal? max = values.Max();
        decimal? avg = values.Average();
        return (min, max, avg);
    }

    private (int Competitors, int Countries) CountNations(List<Jump> jumps)
    {
        // Counts distinct nations, with all jumps whose competitor has no nation counted together
        // as one value; the competitor count is simply the number of jumps passed in.
        int countries = jumps.DistinctBy(x => x.Competitor.DataCompetitor?.Nation).Count();
        return (jumps.Count, countries);
    }
}
