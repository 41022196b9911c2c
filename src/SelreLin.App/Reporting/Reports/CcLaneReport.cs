/*
 * Builds the lane lists for the cross-country start. DataHelpers groups the computed competitors
 * by lane, and each group becomes one table in the page column, titled with the lane number. Rows
 * keep the order the grouping hands over. Each row shows bib, name, district or nation, the
 * start's gap to the class start and the clock start time, and the table ends with an athlete
 * count. The Big option widens the bib and both time columns and enlarges the row text.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Lane list for the start of the cross-country: per start lane (gate) the athletes in start order with their start times.</summary>
internal class CcLaneReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        // Compute is indexed with the competitor list before grouping, so each lane group holds
        // CompetitorComputed entries with their Model.
        DataHelpers.CcLaneGroupingColumn(Compute[Context.GetCompetitorsCc()], container, (column, lane, laneCompetitors) =>
        {
            column.Item().Component(CreateTable(lane, laneCompetitors.ToList()));
        });
    }

    private TableBuilder CreateTable(int lane, List<CompetitorComputed> competitors)
    {
        // The option is compared with true, so an unset option keeps the normal layout.
        var big = Args.GetOption(ReportOption.Big) == true;
        var t = TableHelpers.CreateTableBuilder();
        t.Title(c => c.Text($"{R.Lane.Get()} {lane}"));
        t.Columns(columns =>
        {
            // The five columns must stay in step with the five header cells and the five content
            // cells written per row, in this order.
            columns.Const(big ? 50 : TableHelpers.CcBibWidth);
            columns.Relative(1).MinWidth(150);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(big ? 90 : TableHelpers.CcTimeWidth);
            columns.Const(big ? 90 : TableHelpers.CcStartTimeWidth);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.Cell(R.Diff.Get()).AlignCenter();
            header.Cell(R.StartTimeShort.Get()).AlignCenter();
        });

        foreach (var competitor in competitors)
        {
            var model = competitor.Model;
            t.ContentTable(content =>
            {
                if (big)
                    content.DefaultTextStyle(TextStyle.Default.FontSize(16).SemiBold());
                content.Cell(model.CombinedDisplayBib).AlignCenter();
                content.Cell(model.DataCompetitor?.Fullname);
                CellHelpers.DistrictOrNation(Context, content, model.DataCompetitor).AlignRight();
                // The gap is the athlete's start time minus the class start time. For a start at
                // 10:01:30 in a class starting at 10:00:00 the gap is 90 seconds. A null gap
                // leaves the cell empty.
                content.Cell(model.CombinedStartTime.SubtractNormalized(model.ClassStartTime)?.ToShortString()).AlignCenter();
                // A null start time interpolates to an empty string, so the cell is blank rather
                // than failing.
                content.Cell($"{model.CombinedStartTime:HH:mm:ss}").AlignCenter();
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
