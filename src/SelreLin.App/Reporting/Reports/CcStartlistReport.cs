/*
 * Builds the cross-country start lists. Competitors are grouped by starting class and course, and
 * each group gets a start table followed by a flags component from the same list. Rows run in
 * CcOrder. Each row shows bib, an optional tag, name with club, district or nation with birth
 * date, the selected points, the gap to the class start and the clock start time. ShowTags adds
 * the tag column. The StartTime option keeps the start-time column unless it is explicitly set to
 * false.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Cross-country start list (Gundersen): per starting class the athletes in start order with their jumping points, start difference and start time.</summary>
internal class CcStartlistReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.CcStartingClassCourseColumn(Compute, Context.GetCompetitorsCc(), container, (column, key, classCompetitors) =>
        {
            var competitors = classCompetitors.ToList();
            column.Item().Component(CreateTable(key, competitors));
            column.AddFlagsComponent(new CcFlagsComponent(competitors));
        });
    }

    private TableBuilder CreateTable(object? key, List<CompetitorComputed> competitors)
    {
        // Tags need an explicit true, while the start time on the next line needs only "not
        // false". An unset option therefore hides tags but shows start times.
        var tags = Args.GetOption(ReportOption.ShowTags) == true;
        var startTime = Args.GetOption(ReportOption.StartTime) != false;

        var t = TableHelpers.CreateTableBuilder();
        t.CcTitle(key);
        // Seven columns are defined, two of them switched by EnableIf. The header and every row
        // still write one cell per defined column, so the cell order must follow this list.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.CcBibWidth);
            columns.Const(TableHelpers.CcTagWidth).EnableIf(tags);
            columns.Relative(1).MinWidth(150);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(TableHelpers.PointsWidth);
            columns.Const(TableHelpers.CcTimeWidth);
            columns.Const(TableHelpers.CcStartTimeWidth).EnableIf(startTime);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Tag.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.Cell(R.Pts.Get()).AlignCenter().BorderLeft(0.5f);
            header.Cell(R.Diff.Get()).AlignCenter();
            header.Cell(R.StartTimeShort.Get()).AlignCenter();
            // In the bottom header row, Span(2).Skip covers bib and tag, putting Club under Name
            // and BirthDate under the district or nation header. The final Span(3).Skip blanks
            // points, difference and start time.
            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Cell(R.BirthDate.Get()).AlignRight();
            header.Span(3).Skip();
        });

        // OrderBy is stable, so competitors with the same CcOrder keep the order the grouping
        // delivered.
        foreach (var competitor in competitors.OrderBy(x => x.CcOrder))
        {
            var model = competitor.Model;
            t.ContentTable(content =>
            {
                CellHelpers.CcBib(content, model);
                CellHelpers.CcTag(content, model);
                content.NameClub(model.DataCompetitor);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, model.DataCompetitor);
                // The selected points are formatted with one decimal (118 becomes 118.0) before
                // ValueOrCombinedFlag receives them as text.
                CellHelpers.ValueOrCombinedFlag(content, model, $"{competitor.SelectedPoints:F1}").BorderLeft(0.5f);
                // The gap to the class start is computed from the two start times. A start at
                // 10:01:30 in a class starting at 10:00:00 gives 90 seconds. A null result leaves
                // the cell empty.
                content.Cell(model.CombinedStartTime.SubtractNormalized(model.ClassStartTime)?.ToShortString()).AlignCenter();
                content.Cell($"{model.CombinedStartTime:HH:mm:ss}").AlignCenter();
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
