/*
 * Builds a PDF start list per class for a super-lap round, with one row per heat group holding its
 * two competitors side by side and a shared start time. Compose passes class-grouped laps to
 * CreateTable. CreateTable lays out two bib-and-name slots, a matching two-row header and one
 * trailing start column, enabled only when start/finish lap timing is on.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using static SelreLin.Reporting.TableHelpers;

namespace SelreLin.App.Reporting.Reports;

internal class SuperLapStartlistReport(CompetitionReportContext context) : CompetitionReportBase(context)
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
        var showTimes = Args.Competition.EnableLapTimingStartFinish;
        var b = CreateTableBuilder();
        b.Title(c => c.Text(cls.ConvertToTitle()));
        b.Columns(columns =>
        {
            for (var j = 0; j < 2; j++)
            {
                columns.Const(TableHelpers.CcBibWidth);
                columns.Relative(4).MinWidth(150);
            }
            columns.Const(TableHelpers.CcStartTimeWidth).EnableIf(showTimes);
        });
        b.HeaderTable(header =>
        {
            for (var j = 0; j < 2; j++)
            {
                header.DefaultTextStyle(TopHeaderStyle);
                header.Cell(R.Bib.Get()).AlignCenter().BorderLeft(0.5f);
                header.Cell(R.Name.Get());
            }
            header.Cell(R.Start.Get()).AlignCenter();

            // The bottom header row puts the club label under each name and skips the start
            // column.
            for (var j = 0; j < 2; j++)
            {
                header.DefaultTextStyle(BottomHeaderStyle);
                header.Cell().BorderLeft(0.5f);
                header.Cell(R.Club.Get());
            }
            header.Skip();
        });

        // Laps are sorted by Order and given one row per heat group, using the first two laps
        // only; a missing second lap leaves its cells empty.
        foreach (var lapPair in allLaps.OrderBy(x => x.Order).GroupBy(x => x.Model.HeatGroup))
        {
            LapComputed?[] lapPair2 = [lapPair.ElementAtOrDefault(0), lapPair.ElementAtOrDefault(1)];
            b.ContentTable(content =>
            {
                // The start time comes from the group's first lap, which is never null because
                // every group has at least one element. The second lap's start time is not shown.
                var startTime = lapPair2.FirstOrDefault()?.Model.StartTime;
                foreach (var lap in lapPair2)
                {
                    var competitor = lap?.Model.Competitor;
                    var dataCompetitor = competitor?.DataCompetitor;
                    content.Cell(lap?.Model.Bib).AlignCenter().BorderLeft(0.5f);
                    CellHelpers.NameClub(content, dataCompetitor);
                }
                // The time prints as hours, minutes and seconds, e.g. 10:05:30, and an absent time
                // leaves the cell empty.
                content.Cell(startTime is { } ? startTime.Value.ToString("HH:mm:ss") : null).AlignCenter();
            });
        }
        b.Footer(new AthleteCountComponent(allLaps.Count));
        return b;
    }
}
