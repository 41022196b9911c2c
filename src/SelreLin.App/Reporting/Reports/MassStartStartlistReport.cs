/*
 * Builds the mass-start start lists. Competitors are grouped by starting class and course, with
 * one table per group and no flags component. Rows run in CcOrder and show bib, an optional tag,
 * name with club, team, district or nation with birth date, and a start time. ShowTags adds the
 * tag column.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Mass-start start list: per starting class the athletes in start order and the class's start time.</summary>
internal class MassStartStartlistReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        DataHelpers.CcStartingClassCourseColumn(Compute, Context.GetCompetitorsCc(), container, (column, key, classCompetitors) =>
        {
            column.Item().Component(CreateTable(key, classCompetitors.ToList()));
        });
    }

    private TableBuilder CreateTable(object? key, List<CompetitorComputed> competitors)
    {
        // Only an explicit true shows the tag column; an unset option hides it.
        var tags = Args.GetOption(ReportOption.ShowTags) == true;
        var t = TableHelpers.CreateTableBuilder();
        t.CcTitle(key);
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.CcBibWidth);
            columns.Const(TableHelpers.CcTagWidth).EnableIf(tags);
            columns.Relative(1).MinWidth(150);
            // The team column has the same relative weight as the name column, so both share the
            // width left over by the fixed columns.
            columns.Relative(1).Priority(1);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(TableHelpers.CcStartTimeWidth);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            // The tag header is written even when the tag column is disabled, matching the CcTag
            // cell that each row writes.
            header.Cell(R.Tag.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.Team.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.Cell(R.StartTimeShort.Get()).AlignCenter();
        });

        foreach (var competitor in competitors.OrderBy(x => x.CcOrder))
        {
            var model = competitor.Model;
            t.ContentTable(content =>
            {
                CellHelpers.CcBib(content, model);
                CellHelpers.CcTag(content, model);
                content.NameClub(model.DataCompetitor);
                content.Cell(model.DataCompetitor?.Team);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, model.DataCompetitor);
                // The athlete's own start time is used when set; otherwise the class start time is
                // used. If both are null the interpolation yields an empty string.
                CellHelpers.ValueOrCombinedFlag(content, model, $"{model.CombinedStartTime ?? model.ClassStartTime:HH:mm:ss}");
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
