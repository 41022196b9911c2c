/*
 * Prints the jumping competitors grouped by nation, with a page break before each nation's table.
 * Each table has bib, name with club, and district with birth date. Sorting by nation first, with
 * empty nations last, keeps each nation's competitors together. Within a nation the rows follow
 * SelectedOrder.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>The athletes grouped by nation, in start order.</summary>
internal class NationReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // Competitors without a nation sort after all named nations. Competitors without a
            // SelectedOrder come last within their nation.
            var competitors = Context.GetCompetitorsJumping().OrderByNullLast(x => x.DataCompetitor?.Nation)
                                     .ThenByNullLast(x => Compute[x].SelectedOrder);

            // GroupBy keeps groups in the order their keys first appear and keeps the sorted order
            // inside each group. The nations therefore print in the sorted order, with the null
            // nation as the last group.
            foreach (var nation in competitors.GroupBy(x => x.DataCompetitor?.Nation))
            {
                column.PageBreak();
                column.Item().Component(CreateTable(nation.Key, nation.ToList()));
            }
        });
    }

    private TableBuilder CreateTable(string? nation, List<Competitor> competitors)
    {
        var t = TableHelpers.CreateTableBuilder();
        // For the group without a nation the title text is null.
        t.Title(c => c.Text(nation));
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.BibWidth);
            columns.Relative(1);
            columns.Relative(1);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.District.Get());
            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Skip();
            header.Cell(R.Club.Get());
            header.Cell(R.BirthDate.Get());
        });

        foreach (var competitor in competitors)
        {
            t.ContentTable(content =>
            {
                content.Bib(competitor);
                content.NameClub(competitor.DataCompetitor);
                // This table shows the district even in setups where the start lists show the
                // nation.
                CellHelpers.DistrictBirthdate(content, competitor.DataCompetitor);
            });
        }

        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}
