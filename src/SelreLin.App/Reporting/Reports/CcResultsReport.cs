/*
 * Builds the cross-country results. DataHelpers groups the computed competitors by ranking class
 * and course. For each group the report adds a results table, then a flags component built from
 * the same list. It adds a statistics block only when the Statistics option is on and the group
 * key is a Class. The table header has two rows: the top row spans the jumping and cross blocks
 * over three columns each, and the bottom row labels club, birth date and the values inside each
 * block. Even rows are shaded with the header colour.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Cross-country results: per ranking class the athletes in final order with jumping, start difference, run time and time behind.</summary>
internal class CcResultsReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.CcRankingClassCourseColumn(Compute, Context.GetCompetitorsCc(), container, (column, key, classCompetitors) =>
        {
            var competitors = classCompetitors.ToList();
            column.Item().Component(CreateTable(key, competitors));
            column.AddFlagsComponent(new CcFlagsComponent(competitors));

            // The group key is an object and need not be a Class, so a key of another type gets no
            // statistics even with the option on.
            if (Args.GetOption(ReportOption.Statistics) == true && key is Class cls)
            {
                column.Item().Component(new CcStatisticsComponent(Context, cls));
            }
        });
    }

    private TableBuilder CreateTable(object? key, List<CompetitorComputed> competitors)
    {
        var t = TableHelpers.CreateTableBuilder(rowEvenColor: TableHelpers.HeaderColor);
        t.CcTitle(key);
        // There are ten columns: rank, bib, name, district or birth date, then jumping points,
        // rank and start difference, then cross time, rank and time behind. The header spans and
        // the cells of each row must add up to this layout.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcBibWidth);
            columns.Relative(1).MinWidth(150);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(TableHelpers.PointsWidth);
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcTimeWidth);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Rnk.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            // Each span covers three of the ten columns, so the top row fills all ten: four single
            // cells plus two spans of three.
            header.Span(3).Cell(R.Jumping.Get()).AlignCenter().BorderVertical(0.5f);
            header.Span(3).Cell(R.Cross.Get()).AlignCenter().BorderVertical(0.5f);
            // The second header row starts here. Skipping two cells leaves rank and bib blank,
            // which places Club under Name and BirthDate under the district or nation header.
            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Cell(R.BirthDate.Get()).AlignRight();
            header.Cell(R.Pts.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Rnk.Get()).AlignCenter();
            header.Cell(R.Diff.Get()).AlignCenter();
            header.Cell(R.Time.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Rnk.Get()).AlignCenter();
            header.Cell(R.Behind.Get()).AlignCenter();
        });

        // Competitors without a conditional rank go after every ranked one, and CcOrder breaks
        // ties among equal ranks and among the unranked. For example, ranks 2, null, 1 come out as
        // 1, 2, null.
        foreach (var competitor in competitors.OrderByNullLast(x => x.ConditionalRank).ThenBy(x => x.CcOrder))
        {
            var model = competitor.Model;
            t.ContentTable(content =>
            {
                // The rank goes through ValueOrCombinedFlag together with the model, not straight
                // into a plain cell.
                CellHelpers.ValueOrCombinedFlag(content, model, competitor.ConditionalRank).SemiBold().BorderRight(0.5f);
                CellHelpers.CcBibSmall(content, model);
                content.NameClub(model.DataCompetitor);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, model.DataCompetitor);
                // Points are printed with one decimal, so 118 shows as 118.0.
                content.Cell($"{competitor.JumpingOnlyPoints:F1}").AlignCenter().BorderLeft(0.5f);
                content.Cell(competitor.JumpingOnlyRank).AlignCenter();
                // The computed start difference is taken from the competitor here, not from the
                // start times as the start lists do.
                content.Cell(competitor.ComputedStartDiff?.ToShortString()).AlignCenter();
                content.Cell(competitor.RunTime?.ToShortString(true)).AlignCenter().BorderLeft(0.5f);
                content.Cell(competitor.CcTimeRank).AlignCenter();
                // The time behind is the bold, final column of the cross block.
                content.Cell(competitor.TotalTimeBehind?.ToShortString(true)).AlignCenter().SemiBold();
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
