/*
 * Builds the cross-country team results PDF. For each class from the grouping helper, it adds one
 * table per jumping team, ordered by the team's CC rank with unranked teams last. After the tables
 * come a flags component and, when the statistics option is on, a statistics component. Each table
 * has a team summary row with the team's points, ranks and times, then one row per member that
 * carries only that member's points and rank. Results come from the Compute lookup, which is
 * indexed both by the competitor list and by single teams.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class CcTeamResultsReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.TeamClassGroupingColumn(
            true,
            Compute[Context.GetCompetitorsCc()],
            container,
            (column, teamClass, classCompetitors) =>
            {
                // The list is materialized once because it is enumerated twice: by the team
                // grouping and by the flags component.
                var competitors = classCompetitors.ToList();

                // OrderByNullLast sorts by the team's computed CcRank, so teams whose rank comes
                // back null are placed after all ranked ones.
                foreach (var team in competitors.GroupBy(x => x.Model.JumpingTeam)
                                                 .OrderByNullLast(x => Compute.GetNull(x.Key)?.CcRank))
                {
                    // Competitors without a jumping team form a null-key group and appear in no
                    // table.
                    if (team.Key is null) continue;
                    column.Item().Component(CreateTable(team.Key, team));
                }

                DataHelpers.AddFlagsComponent(column, new CcFlagsComponent(competitors));

                // An unset option counts as off.
                if (Args.GetOption(ReportOption.Statistics) ?? false)
                {
                    column.Item().Component(new CcStatisticsComponent(Context, teamClass));
                }
            });
    }

    /// <summary>
    /// Returns one table for a team: a summary row followed by member rows sorted by
    /// CombinedGroupBib.
    /// </summary>
    private TableBuilder CreateTable(JumpingTeam team, IEnumerable<CompetitorComputed> competitors)
    {
        var computed = Compute[team];

        var showTeam = !Properties.Settings.Default.HideTeams;

        var t = TableHelpers.CreateTableBuilder();
        t.ShowEntireContent = true;

        CellHelpers.CcTitle(t, team);

        // There are ten columns: rank, bib, name, team (dropped when teams are hidden), then
        // points, rank and start difference, then run time, time rank and time behind. The header
        // and content rows below each supply one cell per column in this order, so a new column
        // needs a cell in every row.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcTeamBibWidth);
            columns.Relative(4).MinWidth(150);
            columns.Relative(3).MinWidth(100).Priority(1).EnableIf(showTeam);

            columns.Const(TableHelpers.PointsWidth);
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcTimeWidth);

            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcTimeWidth);
        });

        // There are two header rows. The top row labels the fault and time groups with three-wide
        // spanning cells. The bottom row puts Club under the name and gives the per-column labels,
        // with Skip leaving the rank, bib and team positions blank.
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Rank.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.Team.Get());

            header.Span(3).Cell(R.Fault.Get()).AlignCenter().BorderLeft(0.5f);
            header.Span(3).Cell(R.Time.Get()).AlignCenter().BorderLeft(0.5f);

            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Skip();
            header.Cell(R.CcTime.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.Rank.Get()).AlignCenter().SemiBold();
            header.Cell(R.CcTimeShort.Get()).AlignCenter().SemiBold();
            header.Cell(R.CcTimeDifferenceShort.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.Rank.Get()).AlignCenter().SemiBold();
            header.Cell(R.CcBackShort.Get()).AlignCenter().SemiBold();
        });

        t.ContentTable(content =>
        {
            // The team row's Skip leaves the team column empty, since the team name already sits
            // in the name cell.
            content.Cell(computed.CcRank).AlignCenter().BorderRight(0.5f).SemiBold().Height(TableHelpers.TeamRowHeight);
            content.Cell(team.CombinedBib).AlignCenter();
            content.Cell(team.Name).SemiBold();
            content.Skip();
            // Points are shown with one decimal; for example, 12.34 becomes 12.3.
            content.Cell($"{computed.SelectedPoints:F1}").AlignCenter().BorderLeft(0.5f);
            content.Cell(computed.SelectedRank).AlignCenter();
            content.Cell(computed.ComputedStartDiff?.ToShortString())
                   .AlignCenter();

            // RunTime and TimeBehind are nullable, so a missing value passes null to the cell
            // instead of a string.
            content.Cell(computed.RunTime?.ToShortString(true))
                   .AlignCenter().BorderLeft(0.5f);
            content.Cell(computed.CcTimeRank)
                   .AlignCenter();
            content.Cell(computed.TimeBehind?.ToShortString(true))
                   .AlignCenter();
        });

        // Member rows show only individual points and rank; the start-difference cell and the
        // whole time group stay blank, as times appear only on the team row.
        foreach (var competitor in competitors.OrderBy(x => x.Model.CombinedGroupBib))
        {
            var model = competitor.Model;
            var dataCompetitor = model.DataCompetitor;

            t.ContentTable(content =>
            {
                // Borders are switched off for member rows and added back per cell, giving a
                // horizontal rule around each member cell and a right border on the empty rank
                // cell.
                content.DisableBorders();

                content.Cell().BorderRight(0.5f);
                CellHelpers.CcBibSmall(content, competitor.Model).BorderHorizontal(0.5f);
                CellHelpers.NameClub(content, dataCompetitor).BorderHorizontal(0.5f);
                content.Cell(dataCompetitor?.Team).BorderHorizontal(0.5f);
                content.Cell($"{competitor.SelectedPoints:F1}").AlignCenter()
                       .BorderLeft(0.5f).BorderHorizontal(0.5f);
                content.Cell(competitor.SelectedRank).AlignCenter().BorderHorizontal(0.5f);
                content.Cell().AlignCenter().BorderHorizontal(0.5f);

                // One bordered empty cell spans all three time columns.
                content.Span(3).Cell().Border(0.5f);
            });
        }

        return t;
    }
}
