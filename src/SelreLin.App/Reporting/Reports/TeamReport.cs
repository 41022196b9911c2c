/*
 * Prints one page per team or club, listing its jumping competitors. Compose sorts competitors so
 * those with a team come before those without, groups them by team (or by club where the team is
 * empty), and starts each group on a new page. CreateTable then shows bib, name, a secondary
 * affiliation, district or nation with birthdate, and license warnings controlled by report
 * options.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using static SelreLin.Reporting.TableHelpers;

namespace SelreLin.App.Reporting.Reports;

using DataSettings = Properties.Settings;

internal class TeamReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        StandardColumn(container, column =>
        {
            // Competitors without a team sort last, and team, club and selected order then put
            // nulls last. This fixes the order in which groups, and so pages, appear.
            foreach (var teamGroup in Context.GetCompetitorsJumping()
                .OrderBy(x => string.IsNullOrEmpty(x.DataCompetitor?.Team))
                .ThenByNullLast(x => x.DataCompetitor?.Team)
                .ThenByNullLast(x => x.DataCompetitor?.Club)
                .ThenByNullLast(x => Compute[x].SelectedOrder)
                .GroupBy(x => string.IsNullOrEmpty(x.DataCompetitor?.Team) ? x.DataCompetitor?.Club : x.DataCompetitor?.Team))
            {
                column.PageBreak();
                // Inside a group the rows are re-sorted by selected order alone.
                column.Item().Component(CreateTable(teamGroup.Key, [.. teamGroup.OrderBy(x => Compute[x].SelectedOrder)]));
            }
        });
    }

    private TableBuilder CreateTable(string? groupName, List<Competitor> competitors)
    {
        // When the first competitor has a team, the title already names the team, so the second
        // line shows the club. For a club-keyed group the team is shown instead, unless the
        // HideTeams setting forces the club. First never sees an empty list, because each group
        // has at least one member.
        var showClub = !string.IsNullOrEmpty(competitors.First().DataCompetitor?.Team) || DataSettings.Default.HideTeams;
        // An option that is not set counts as false.
        var licenseOption = Context.Args.GetOption(ReportOption.License) ?? false;
        var licenseAgeOption = Context.Args.GetOption(ReportOption.LicenseAge) ?? false;
        var b = CreateTableBuilder();
        b.Title(c => c.Text(groupName));
        b.Columns(columns =>
        {
            columns.Const(TableHelpers.BibWidth);
            columns.Relative();
            columns.Relative();
            columns.Const(TableHelpers.LicenseWidth);
        });
        b.HeaderTable(header =>
        {
            header.DefaultTextStyle(TopHeaderStyle);
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header);
            header.Skip();
            header.DefaultTextStyle(BottomHeaderStyle);
            header.Skip();
            header.Cell(showClub ? R.Club.Get() : R.Team.Get());
            header.Cell(R.License.Get());
            header.Skip();
        });
        foreach (var competitor in competitors)
        {
            b.ContentTable(content =>
            {
                content.Bib(competitor);
                if (showClub)
                {
                    content.NameClub(competitor.DataCompetitor);
                }
                else
                {
                    content.NameTeam(competitor.DataCompetitor);
                }
                CellHelpers.DistrictOrNationBirthdate(Context, content, competitor.DataCompetitor);
                content.LicenseWarning(competitor, licenseOption, licenseAgeOption);
            });

        }
        b.Footer(new AthleteCountComponent(competitors.Count));
        return b;
    }
}
