/*
 * Builds a PDF results table per class for a super-lap round, with the two laps of a heat group
 * side by side in one row. Compose hands each class's laps to CreateTable. CreateTable declares
 * two identical column slots, a matching two-row header and one content row per heat group. Each
 * slot's time column is enabled only when lap timing is on.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using static SelreLin.Reporting.TableHelpers;

namespace SelreLin.App.Reporting.Reports;

internal class SuperLapResultsReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        Context.GetLaps().LapClassGroupingColumn(container, (column, cls, laps) =>
        {
            column.Item().Component(CreateTable(cls, laps.ToList()));
        });
    }

    private TableBuilder CreateTable(Class cls, List<LapComputed> allLaps)
    {
        var showTimes = Args.Competition.EnableLapTiming;
        var b = CreateTableBuilder();
        b.Title(c => c.Text(cls.ConvertToTitle()));
        b.Columns(columns =>
        {
            // Each pass declares one competitor slot of rank, bib, qualified mark, name and time,
            // so a row holds one lap on the left and one on the right.
            for (var j = 0; j < 2; j++)
            {
                columns.Const(TableHelpers.RankWidth);
                columns.Const(TableHelpers.CcBibWidth);
                columns.Const(TableHelpers.QualifiedMarkWidth);
                columns.Relative(4);
                columns.Const(TableHelpers.CcTimeWidth).EnableIf(showTimes);
            }
        });
        b.HeaderTable(header =>
        {
            for (var j = 0; j < 2; j++)
            {
                header.DefaultTextStyle(TopHeaderStyle);
                header.Cell(R.Rnk.Get()).AlignCenter().BorderLeft(0.5f);
                header.Cell(R.Bib.Get()).AlignCenter();
                header.Cell();
                header.Cell(R.Name.Get());
                header.Cell(R.Time.Get()).AlignCenter().SemiBold();
            }
            // The second header row of each slot has a bordered blank under rank, skipped bib and
            // mark cells, the club label under the name and a blank under time.
            for (var j = 0; j < 2; j++)
            {
                header.DefaultTextStyle(BottomHeaderStyle);
                header.Cell().BorderLeft(0.5f);
                header.Span(2).Skip();
                header.Cell(R.Club.Get());
                header.Cell();
            }
        });

        // Sorting by Order before grouping keeps each group's laps in that order and emits groups
        // in the order of their first lap, so a heat with Orders 7 and 8 shows lap 7 on the left.
        foreach (var lapPair in allLaps.OrderBy(x => x.Order).GroupBy(x => x.Model.HeatGroup))
        {
            // Only the first two laps of a group are placed. A heat with a single lap gets null
            // for the right slot, and the null-conditional accesses below turn that into empty
            // cells.
            LapComputed?[] lapPair2 = [lapPair.ElementAtOrDefault(0), lapPair.ElementAtOrDefault(1)];
            b.ContentTable(content =>
            {
                foreach (var lap in lapPair2)
                {
                    var competitor = lap?.Model.Competitor;
                    var dataCompetitor = competitor?.DataCompetitor;
                    content.Cell(lap?.Rank).AlignCenter().BorderLeft(0.5f).SemiBold();
                    content.Cell(lap?.Model.Bib).AlignCenter().BorderLeft(0.5f);
                    CellHelpers.LapQualifiedNextMark(content, lap);
                    CellHelpers.NameClub(content, dataCompetitor);
                    content.Cell(lap?.RunTime?.ToShortString()).AlignCenter();
                }
            });
        }
        // This counts laps, not rows: three heats of two laps give 6.
        b.Footer(new AthleteCountComponent(allLaps.Count));
        return b;
    }
}
