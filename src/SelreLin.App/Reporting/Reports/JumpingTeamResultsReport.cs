/*
 * Prints team results for each team class. It uses the qualified competitors with the actual round
 * applied, and groups them by their jumping team. Teams are ordered by the team's SelectedRank,
 * with unranked teams last. Each team gets its own table: a bold team row with rank, bib, name and
 * team points, then one row per member with jumps and points. The flags legend follows all the
 * teams of a class.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Team results: per team class the teams in rank order, each with its members' jumps.</summary>
internal class JumpingTeamResultsReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    public override void Compose(IContainer container)
    {
        // Here applyActualRound is true, unlike the start list.
        DataHelpers.TeamClassGroupingColumn(false, Context.GetQualifiedCompetitorsJumping(applyActualRound: true), container,
            (column, _, classCompetitors) =>
            {
                var competitors = classCompetitors.ToList();
                // The null-forgiving operator means every competitor here is expected to have a
                // JumpingTeam. Teams are ranked by their own computed SelectedRank, not by any
                // member's.
                foreach (var team in competitors.GroupBy(x => x.Model.JumpingTeam!)
                                                .OrderByNullLast(x => Compute[x.Key].SelectedRank))
                {
                    column.Item().Component(CreateTable(team.Key, team.ToList()));
                }

                // The legend is added once per team class, after all its team tables, and is built
                // from every competitor of that class.
                column.AddFlagsComponent(new JumpingFlagsComponent(Context, competitors));
            });
    }

    private TableBuilder CreateTable(JumpingTeam team, List<CompetitorComputed> competitors)
    {
        // The team's computed values are looked up once and used for its rank and points.
        var computed = Compute[team];
        var t = TableHelpers.CreateTableBuilder();
        t.ShowEntireContent = true;
        CellHelpers.TeamTitle(t, team);
        t.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth);
            columns.Const(TableHelpers.BibWidth);
            columns.Relative(1).MinWidth(120);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            CellHelpers.JumpColumns(Context, columns, competitors);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.Rank.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.DefaultTextStyle(TextStyle.Default.SemiBold().FontSize(8f));
            CellHelpers.JumpHeadersTop(header);
            header.Cell(R.Total.Get()).AlignCenter();

            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Cell(R.BirthDate.Get()).AlignRight();
            header.DefaultTextStyle(TextStyle.Default.FontSize(7f));
            CellHelpers.JumpHeadersBottom(header);
            header.Skip();
        });

        t.ContentTable(content =>
        {
            // The team row sets the height of the team line.
            content.Cell(computed.SelectedRank).AlignCenter().SemiBold().Height(TableHelpers.TeamRowHeight);
            content.Cell(team.Bib).AlignCenter();
            // The team row has 22 cells: rank, bib, 19 spanned cells and points. The name span
            // must cover the member rows' name, district and jump cells. Otherwise the team points
            // shift out of the Total column.
            content.Span(19).Cell(team.Name).SemiBold();
            // F1 prints one decimal place, so 245.25 shows as 245.3 under the current culture.
            content.Cell($"{computed.SelectedPoints:F1}").AlignCenter().SemiBold();
        });

        // Members are listed by their bib within the team, then by start order.
        foreach (var competitor in competitors.OrderBy(x => x.Model.GroupBib).ThenBy(x => x.SelectedOrder))
        {
            t.ContentTable(content =>
            {
                // The rank cell stays empty for members; only the team is ranked here.
                content.Skip();
                content.Cell(competitor.Model.DisplayBib).AlignCenter().FontSize(8f);
                content.NameClub(competitor.Model.DataCompetitor);
                CellHelpers.DistrictOrNationBirthdateRight(Context, content, competitor.Model.DataCompetitor);
                CellHelpers.JumpCells(Context, content, competitor.Model);
                // The last cell shows the member's points with one decimal place, or a jump flag
                // instead, as ValueOrSingleLastJumpFlag decides.
                CellHelpers.ValueOrSingleLastJumpFlag(Context, content, competitor.Model, $"{competitor.SelectedPoints:F1}")
                    .AlignCenter().FontSize(8f);
            });
        }

        return t;
    }
}
