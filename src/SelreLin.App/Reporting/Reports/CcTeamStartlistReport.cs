/*
 * Builds the cross-country team start list PDF. For each class, it first works out which
 * start-gate lane columns are needed, using members for which SubtractNormalized yields a start
 * difference against the class start time. It then renders one table per jumping team. Each table
 * has a team row with points, points behind, start time and the team's start difference placed in
 * its gate lane, followed by member rows sorted by CombinedGroupBib. The tag, team and lane
 * columns are enabled or disabled per report.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.App.Reporting.Reports;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class CcTeamStartlistReport(CompetitionReportContext context)
    : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.TeamClassGroupingColumn(
            true,
            Compute[Context.GetCompetitorsCc()],
            container,
            (column, _, classCompetitors) =>
            {
                var competitors = classCompetitors.ToList();

                // Pairs each model with its start-difference text, which is null when
                // SubtractNormalized returns null; such members do not help enable a lane.
                var competitorVms = competitors.Select(x => (x.Model, ActualStartDiffString: x.Model.CombinedStartTime.SubtractNormalized(x.Model.ClassStartTime, 1)?.ToShortString())).ToList();

                // Lane flags are cumulative: a gate-3 start enables lanes 1 to 3, and a gate-2
                // start enables lanes 1 and 2. For example, if the only member with a difference
                // is in gate 2, starts2 and starts1 are true and starts3 is false, so lanes 1 and
                // 2 are shown.
                var starts3 = competitorVms.Any(x => x.Model.CombinedGate == 3 && x.ActualStartDiffString != null);
                var starts2 = starts3 || competitorVms.Any(
                    x => x.Model.CombinedGate == 2 && x.ActualStartDiffString != null);
                var starts1 = starts2 || competitorVms.Any(
                    x => x.Model.CombinedGate == 1 && x.ActualStartDiffString != null);


                // Teams appear in the order of their first member in the class list, because
                // GroupBy keeps first-occurrence order and nothing sorts by rank here. Members
                // without a team are skipped.
                foreach (var team in competitors.GroupBy(x => x.Model.JumpingTeam))
                {
                    if (team.Key is null) continue;
                    column.Item().Component(CreateTable(team.Key, team.ToList(), starts1, starts2, starts3));
                }
            });
    }

    /// <summary>
    /// The lane flags are the per-class values from Compose, so every team table in a class gets
    /// the same lane columns.
    /// </summary>
    private TableBuilder CreateTable(
        JumpingTeam team,
        List<CompetitorComputed> competitors,
        bool lane1, bool lane2, bool lane3)
    {
        // An unset tag option counts as off.
        var tagsOption = Args.GetOption(ReportOption.ShowTags) ?? false;

        var computed = Compute[team];
        var showTeam = !Properties.Settings.Default.HideTeams;

        var t = TableHelpers.CreateTableBuilder();
        t.ShowEntireContent = true;

        CellHelpers.CcTitle(t, team);

        // There are ten columns: bib, tag (optional), name, team (optional), points, a fixed
        // 40-wide gate-difference column, start time and three lane columns switched by the flags.
        // Every header and content row below supplies one cell per column in this order.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.CcTeamBibWidth);
            columns.Const(TableHelpers.CcTagWidth).EnableIf(tagsOption);
            columns.Relative(4).MinWidth(150);
            columns.Relative(3).MinWidth(100).Priority(1).EnableIf(showTeam);

            columns.Const(TableHelpers.PointsWidth);
            columns.Const(40);
            columns.Const(TableHelpers.CcStartTimeWidth);
            columns.Const(TableHelpers.LaneWidth).EnableIf(lane1);
            columns.Const(TableHelpers.LaneWidth).EnableIf(lane2);
            columns.Const(TableHelpers.LaneWidth).EnableIf(lane3);
        });

        // The top header row groups the three lanes under one spanning label, and the bottom row
        // numbers them 1, 2 and 3.
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Tag.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.Team.Get());


            header.Cell(R.CcFault.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.CcGateDifferenceShort.Get()).AlignCenter();
            header.Cell(R.StartTimeShort.Get()).AlignCenter();

            header.Span(3).Cell(R.DividedGateTimes.Get()).AlignCenter();

            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Skip();
            header.Cell(R.CcTime.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.CcGateShort.Get()).AlignCenter().SemiBold();
            header.Skip();
            header.Cell("1").AlignCenter().SemiBold();
            header.Cell("2").AlignCenter().SemiBold();
            header.Cell("3").AlignCenter().SemiBold();
        });

        t.ContentTable(content =>
        {
            // The team's start difference goes into exactly one lane, chosen by CcGate. With
            // CcGate 2, only the middle lane gets the text, and a gate outside 1 to 3 leaves all
            // three lanes empty.
            var gate = computed.CcGate;
            var startDiff = computed.ActualStartDiff?.ToShortString();

            content.Cell(team.CombinedBib).AlignCenter().SemiBold().Height(TableHelpers.TeamRowHeight);
            content.Skip();
            // The team name spans the name and team columns; the Skip before it leaves the tag
            // cell empty.
            content.Span(2).Cell(team.Name).SemiBold();
            content.Cell($"{computed.SelectedPoints:F1}").AlignCenter().BorderLeft(0.5f);
            content.Cell($"{computed.SelectedPointsBehind:F1}").AlignCenter();
            // HH:mm:ss gives a 24-hour clock time, for example 14:05:00.
            content.Cell($"{computed.StartTime:HH:mm:ss}").AlignCenter();
            content.Cell(gate == 1 ? startDiff : null).AlignCenter().BorderVertical(0.5f);
            content.Cell(gate == 2 ? startDiff : null).AlignCenter().BorderVertical(0.5f);
            content.Cell(gate == 3 ? startDiff : null).AlignCenter().BorderVertical(0.5f);
        });

        foreach (var competitor in competitors.OrderBy(x => x.Model.CombinedGroupBib))
        {
            var model = competitor.Model;
            var dataCompetitor = model.DataCompetitor;

            t.ContentTable(content =>
            {
                // CcTag is emitted even when the tag column is disabled, which keeps the cell
                // order the same as the full column list.
                CellHelpers.CcBib(content, competitor.Model);
                CellHelpers.CcTag(content, competitor.Model);
                CellHelpers.NameClub(content, dataCompetitor);
                content.Cell(dataCompetitor?.Team);
                content.Cell($"{competitor.SelectedPoints:F1}").AlignCenter().BorderLeft(0.5f);
                // Member rows leave the points-behind and start-time cells empty, and the three
                // lanes form one empty bordered span, as gate and start values are given only for
                // the team.
                content.Span(2).Skip();

                content.Span(3).Cell()
                       .BorderVertical(0.5f);
            });
        }

        return t;
    }
}
