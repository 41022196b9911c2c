/*
 * Builds the results of a mass-start cross-country run. Competitors are grouped by ranking class
 * and course, and each group gets a results table and a flags component from the same list. Rows
 * are ordered by total-time rank with unranked athletes last and CcOrder breaking ties, and even
 * rows are shaded. Every row shows rank, bib, name with club, district or nation with birth date,
 * and the total time and time behind. The constructor's kombiSprint flag decides the last block: a
 * start-points column without it, or Kombi time and Kombi time behind with it.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>
/// Results of a cross-country run that comes first (mass start): the athletes in finish order with time and time behind,
/// and the start points it gives for the jumping; for the Kombisprint the Kombi time instead.
/// </summary>
internal class MassStartResultsReport(CompetitionReportContext context, bool kombiSprint) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.CcRankingClassCourseColumn(Compute, Context.GetCompetitorsCc(), container, (column, key, classCompetitors) =>
        {
            var competitors = classCompetitors.ToList();
            column.Item().Component(CreateTable(key, competitors));
            column.AddFlagsComponent(new CcFlagsComponent(competitors));
        });
    }

    private TableBuilder CreateTable(object? key, List<CompetitorComputed> competitors)
    {
        var t = TableHelpers.CreateTableBuilder(rowEvenColor: TableHelpers.HeaderColor);
        t.CcTitle(key);
        // Nine columns are defined, but EnableIf leaves either the one points column or the two
        // Kombi columns. The header and each row still write a cell for all nine.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.CcBibWidth);
            columns.Relative(1).MinWidth(150);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.CcTimeWidth);
            // The points column and the two Kombi columns use opposite conditions, so exactly one
            // of the two blocks is enabled for any kombiSprint value.
            columns.Const(TableHelpers.PointsWidth).EnableIf(!kombiSprint);
            columns.Const(TableHelpers.CcTimeWidth).EnableIf(kombiSprint);
            columns.Const(TableHelpers.CcTimeWidth).EnableIf(kombiSprint);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Rnk.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.Cell(R.Time.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Behind.Get()).AlignCenter();
            header.Cell(R.Pts.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Time.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Behind.Get()).AlignCenter();
        });

        // For example, total-time ranks 3, null, 1 come out as 1, 3, null. Athletes with the same
        // rank follow CcOrder.
        foreach (var competitor in competitors.OrderByNullLast(x => x.CcTotalTimeRank).ThenBy(x => x.CcOrder))
        {
            var model = competitor.Model;
            t.ContentTable(content =>
            {
                // The rank text comes from FormatPhotoFinishRank, which receives both the
                // competitor and its total-time rank, before it goes to ValueOrCombinedFlag.
                CellHelpers.ValueOrCombinedFlag(content, model, DataHelpers.FormatPhotoFinishRank(competitor, competitor.CcTotalTimeRank))
                    .SemiBold().BorderRight(0.5f);
                CellHelpers.CcBibSmall(content, model);
                content.NameClub(model.DataCompetitor);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, model.DataCompetitor);
                content.Cell(competitor.TotalTime?.ToShortString(true)).AlignCenter().BorderLeft(0.5f);
                content.Cell(competitor.TotalTimeBehind?.ToShortString(true)).AlignCenter();
                // Start points are printed with one decimal, for example 120 becomes 120.0.
                content.Cell($"{competitor.StartPoints:F1}").AlignCenter().SemiBold().BorderLeft(0.5f);
                content.Cell(competitor.KombiTime?.ToShortString(true)).AlignCenter().SemiBold().BorderLeft(0.5f);
                content.Cell(competitor.KombiTimeBehind?.ToShortString(true)).AlignCenter();
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
