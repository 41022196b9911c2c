/*
 * Lists jumping competitors by club, with each club after a page break in its own table and an
 * athlete-count footer. Competitors are sorted by club, then by their computed SelectedOrder, both
 * with nulls last. They are then grouped by club, so each group keeps that order and competitors
 * without a club form the last group. Rows show bib, name with team or full name, district or
 * nation with birth date, and a license warning driven by two report options.
 */
using CommunityToolkit.Diagnostics;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class ClubReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // The sort must come before GroupBy: GroupBy keeps element order inside each group and
            // orders groups by first occurrence, so clubs come out in sorted order.
            var competitors = Context.GetCompetitorsJumping().OrderByNullLast(x => x.DataCompetitor?.Club)
                                     .ThenByNullLast(x => Compute[x].SelectedOrder);

            foreach (var club in competitors.GroupBy(x => x.DataCompetitor?.Club))
            {
                // The page break is added before every club, including the first.
                column.PageBreak();

                column.Item().Component(CreateTable(club.Key, club.ToList()));
            }
        });
    }

    /// <summary>
    /// groupName is the club, or null for competitors without one, and it becomes the table title.
    /// </summary>
    private TableBuilder CreateTable(string? groupName, List<Competitor> competitors)
    {
        
        // Unset options count as off, and both are passed to LicenseWarning.
        var licenseOption = Context.Args.GetOption(ReportOption.License) ?? false;
        var licenseAgeOption = Context.Args.GetOption(ReportOption.LicenseAge) ?? false;

        

        var showTeam = !Properties.Settings.Default.HideTeams;

        var t = TableHelpers.CreateTableBuilder();

        t.Title(c =>
        {
            c.Text(groupName);
        });

        // There are four columns: bib, name, district or nation, and license. The team has no
        // column of its own and shares the name cell when shown.
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.BibWidth);
            columns.Relative(1);
            columns.Relative(1);
            columns.Const(TableHelpers.LicenseWidth);
        });

        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header);
            header.Skip();

            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Skip();
            // When teams are hidden, the label is an empty string, so the bottom header row still
            // has four cells.
            header.Cell(showTeam ? R.Team.Get() : "");
            header.Cell(R.BirthDate.Get());
            header.Skip();
        });

        foreach (var competitor in competitors)
        {
            t.ContentTable(content =>
            {
                CellHelpers.Bib(content, competitor);

                if (showTeam)
                    CellHelpers.NameTeam(content, competitor.DataCompetitor);
                else
                    content.Cell(competitor.DataCompetitor?.Fullname);

                CellHelpers.DistrictOrNationBirthdate(Context, content, competitor.DataCompetitor);

                CellHelpers.LicenseWarning(content, competitor, licenseOption, licenseAgeOption);
            });
        }

        // The footer counts the club's competitors, including those in the final no-club group.
        t.Footer(new AthleteCountComponent(competitors.Count));

        return t;
    }
}
