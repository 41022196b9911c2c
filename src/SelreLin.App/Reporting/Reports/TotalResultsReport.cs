/*
 * Renders combined total results per class, joining the cross-country part with the jumping part.
 * Compose takes the computed cross-country competitors and splits them by class through
 * HillClassGroupingColumn. For each class it adds the table from CreateTable, then a flags
 * component for the same competitors. CreateTable declares thirteen columns, some switched by
 * whether the class is ranked and whether the format is KombiSprint. It adds a two-row header
 * grouping them under cross, jumping and common, and one row per competitor ordered by rank.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using static SelreLin.Reporting.TableHelpers;

namespace SelreLin.App.Reporting.Reports;

internal class TotalResultsReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.HillClassGroupingColumn(true, Compute[Context.GetCompetitorsCc()], container, (column, cls, classCompetitors) =>
        {
            var competitors = classCompetitors.ToList();
            column.Item().Component(CreateTable(cls, competitors));
            column.AddFlagsComponent(new CcFlagsComponent(competitors));
        });
    }

    private TableBuilder CreateTable(Class cls, List<CompetitorComputed> competitors)
    {
        var kombiSprint = Args.Competition.CombinedFormat == CombinedFormat.KombiSprint;
        var b = CreateTableBuilder();
        b.CcTitle(cls);
        b.Columns(columns =>
        {
            // Column order matches the row cells: rank, bib, name, district/birthdate, cross time,
            // cross rank (hidden for KombiSprint), time behind, bonus (KombiSprint only), start
            // points, jumping points, jumping rank, total points, and finally points behind in the
            // fixed-width last column.
            columns.Const(TableHelpers.RankWidth).EnableIf(cls.ActualRanked);
            columns.Const(TableHelpers.CcBibWidth);
            columns.Relative().MinWidth(150);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth).Priority(1);
            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.RankWidth).EnableIf(cls.ActualRanked && !kombiSprint);
            columns.Const(TableHelpers.CcTimeWidth).EnableIf(cls.ActualRanked);
            columns.Const(TableHelpers.PointsWidth).EnableIf(kombiSprint);
            columns.Const(TableHelpers.PointsWidth);
            columns.Const(TableHelpers.PointsWidth);
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.PointsWidth);
            columns.Const(35);
        });
        b.HeaderTable(header =>
        {
            header.DefaultTextStyle(TopHeaderStyle);
            header.Cell(R.Rnk.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight(3);
            // The spans cover five cross columns (time, rank, behind, bonus, start points), two
            // jumping columns (points, rank) and two common columns (total, difference).
            header.Span(5).Cell(R.Cross.Get()).AlignCenter().BorderVertical(0.5f);
            header.Span(2).Cell(R.Jumping.Get()).AlignCenter().BorderVertical(0.5f);
            header.Span(2).Cell(R.Common.Get()).AlignCenter().BorderVertical(0.5f);
            header.DefaultTextStyle(BottomHeaderStyle);
            // The bottom row skips rank and bib, then labels the club under the name and the
            // license under the district cell.
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Cell(R.License.Get()).AlignRight(3);
            header.Cell(R.Time.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.Rnk.Get()).AlignCenter().SemiBold();
            header.Cell(R.Diff.Get()).AlignCenter().SemiBold();
            header.Cell(R.Bns.Get()).AlignCenter().SemiBold();
            header.Cell(R.Pts.Get()).AlignCenter().SemiBold();
            header.Cell(R.Pts.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.Rnk.Get()).AlignCenter().SemiBold();
            header.Cell(R.Pts.Get()).AlignCenter().BorderLeft(0.5f).SemiBold();
            header.Cell(R.Diff.Get()).AlignCenter().SemiBold();
        });
        // Competitors without a selected rank go to the bottom.
        foreach (var competitor in competitors.OrderByNullLast(x => x.SelectedRank))
        {
            // Every competitor here is expected to carry its data record, since the name, club and
            // district cells read from it.
            var dataCompetitor = competitor.Model.DataCompetitor!;
            b.ContentTable(content =>
            {
                content.Cell(competitor.SelectedRank).AlignCenter().SemiBold().BorderRight(0.5f);
                content.CcBibSmall(competitor.Model);
                content.NameClub(dataCompetitor);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, dataCompetitor);
                content.Cell(competitor.RunTime?.ToShortString()).AlignCenter().BorderLeft(0.5f);
                content.Cell(competitor.CcTimeRank).AlignCenter();
                content.Cell(competitor.TotalTimeBehind?.ToShortString()).AlignCenter();
                // A zero bonus prints as an empty cell rather than 0.
                content.Cell(competitor.BonusSeconds == 0 ? "" : competitor.BonusSeconds).AlignCenter();
                // Points print with one decimal, e.g. 52.04 as 52.0.
                content.Cell($"{competitor.StartPoints:F1}").AlignCenter();
                content.Cell($"{competitor.JumpingOnlyPoints:F1}").AlignCenter().BorderLeft(0.5f);
                content.Cell(competitor.JumpingOnlyRank).AlignCenter();
                content.Cell($"{competitor.SelectedPoints:F1}").AlignCenter().BorderLeft(0.5f);
                content.Cell($"{competitor.SelectedPointsBehind:F1}").AlignCenter();
            });
        }
        b.Footer(new AthleteCountComponent(competitors.Count));
        return b;
    }
}
