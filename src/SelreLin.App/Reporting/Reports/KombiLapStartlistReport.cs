/*
 * Prints a Kombisprint lap start list. LapClassHeatGroupingColumn splits the laps by class and
 * heat, and CreateTable makes one table for each pair. Its rows are in lap Order and show bib,
 * name and club, district or nation with birth date, team and start time. The team column is shown
 * unless the HideTeams user setting is on, and the start time column only when lap timing with
 * start and finish is enabled.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Start list of a Kombisprint lap: per class and heat the athletes in start order.</summary>
internal class KombiLapStartlistReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.LapClassHeatGroupingColumn(Context.GetLaps(), container,
            (column, cls, heat, laps) => column.Item().Component(CreateTable(cls, heat, laps.ToList())));
    }

    private TableBuilder CreateTable(Class cls, int heat, List<LapComputed> laps)
    {
        var showTimes = Args.Competition.EnableLapTimingStartFinish;
        // This reads the user setting, not a competition value, so the same competition prints
        // differently on machines with different settings.
        var showTeam = !Properties.Settings.Default.HideTeams;
        var t = TableHelpers.CreateTableBuilder();
        t.ShowEntireContent = true;
        t.Title(c => c.Text(DataHelpers.ConvertToTitle(cls, heat)));
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.CcBibWidth);
            columns.Relative(4).MinWidth(150);
            // The district column has a higher Priority value than the team column.
            columns.Relative(3).MinWidth(100).Priority(2);
            columns.Relative(3).MinWidth(100).Priority(1).EnableIf(showTeam);
            columns.Const(TableHelpers.CcStartTimeWidth).EnableIf(showTimes);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header);
            header.Cell(R.Team.Get());
            // The header always writes five cells; the optional team and start cells are written
            // even when their columns are turned off.
            header.Cell(R.Start.Get()).AlignCenter();
        });

        // Rows follow the lap's Order, not the bib.
        foreach (var lap in laps.OrderBy(x => x.Order))
        {
            var dataCompetitor = lap.Model.Competitor.DataCompetitor;
            t.ContentTable(content =>
            {
                content.Cell(lap.Model.Bib).AlignCenter();
                content.NameClub(dataCompetitor);
                CellHelpers.DistrictOrNationBirthdate(Context, content, dataCompetitor);
                content.Cell(dataCompetitor?.Team);
                // The start time is printed as hours, minutes and seconds on a 24-hour clock, for
                // example 14:05:30.
                content.Cell($"{lap.Model.StartTime:HH:mm:ss}").AlignCenter();
            });
        }

        // The count is the number of laps in this class and heat.
        t.Footer(new AthleteCountComponent(laps.Count));
        return t;
    }
}
