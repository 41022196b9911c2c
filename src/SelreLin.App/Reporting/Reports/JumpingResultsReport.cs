/*
 * Renders the jumping results list for the actual round, one section per class. Compose groups
 * qualified competitors either by CC class or by hill class. ClassHandler builds each section from
 * a results table, a flags component, and optional weather and statistics blocks. CreateTable lays
 * out a two-line header, sorts competitors by SelectedRank or SelectedOrder, writes one row block
 * per competitor and ends with an athlete count.
 */
using SelreLin.App.Properties;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.App.Reporting.Reports;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class JumpingResultsReport : CompetitionReportBase
{
    public JumpingResultsReport(CompetitionReportContext context) : base(context)
    {
    }

    public override void Compose(IContainer container)
    {
        // Only an option value equal to true picks CC class grouping, which also applies the CC
        // classes filter. Anything else groups by hill class without that filter.
        if (Args.GetOption(ReportOption.ModeCcClasses) == true)
        {
            DataHelpers.CcClassGroupingColumn(Context.GetQualifiedCompetitorsJumping(applyActualRound: true, applyCcClassesFilter: true), container, ClassHandler);
        }
        else
        {
            DataHelpers.HillClassGroupingColumn(false, Context.GetQualifiedCompetitorsJumping(applyActualRound: true, applyCcClassesFilter: false), container, ClassHandler);
        }
    }

    /// <summary>
    /// Both groupings share this handler, so a class section has the same layout in either mode.
    /// </summary>
    private void ClassHandler(ColumnDescriptorWrapper column, Class cls, IEnumerable<CompetitorComputed> classCompetitors)
    {
        var competitors = classCompetitors.ToList();  // Ensure competitors are enumerated only once

        column.Item().Component(CreateTable(cls, competitors));
        // The flags component gets the same list as the table, so both cover the same competitors.
        column.AddFlagsComponent(new JumpingFlagsComponent(Context, competitors));

        // Weather and statistics follow each class table only when their options equal true.
        if (Args.GetOption(ReportOption.Weather) == true)
        {
            column.Item().Component(new JumpingWeatherComponent(Context));
        }

        if (Args.GetOption(ReportOption.Statistics) == true)
        {
            column.Item().Component(new JumpingStatisticsComponent(Context, cls));
        }
    }

    private TableBuilder CreateTable(Class cls, List<CompetitorComputed> competitors)
    {
        var table = TableHelpers.CreateTableBuilder(rowEvenColor: TableHelpers.HeaderColor);

        table.Title(container =>
        {
            container.Text(cls.ConvertToTitle());
        });

        var unrankedOrderOption = Args.GetOption(ReportOption.UnrankedOrder) == true;
        var showTeam = !Settings.Default.HideTeams;

        // The rank column appears only for classes with ActualRanked, and the team column is
        // dropped when the HideTeams setting is on. The jump columns depend on the competitors, so
        // CellHelpers.JumpColumns receives the list.
        table.Columns(columns =>
        {
            columns.Const(TableHelpers.RankWidth)
                .EnableIf(cls.ActualRanked);

            columns.Const(20f);

            columns.Relative(1)
                .MinWidth(120);

            columns.Const(100f)
                .Priority(1)
                .EnableIf(showTeam);

            columns.Const(TableHelpers.DistrictBirthdateRightWidth)
                .Priority(2);

            CellHelpers.JumpColumns(Context, columns, competitors);
        });

        // The top header line holds rank, bib, athlete, team, district or nation, the upper jump
        // captions and total. The lower line has two skips under rank and bib, then club, a skip
        // under team, birthdate, the lower jump captions and a final skip, so both lines span the
        // same columns.
        table.HeaderTable(header =>
        {
            var headerStyle = TextStyle.Default.SemiBold().FontSize(9f);
            var headerStyleLevel2 = TextStyle.Default.SemiBold().FontSize(8f);

            var defaultTextStyle = TextStyle.Default.FontSize(8f);
            var infoStyle = TextStyle.Default.FontSize(7f);

            header.DefaultTextStyle(headerStyle);
            header.Cell(R.RANK.Get())
                .AlignCenter();
            header.Cell(R.ORDERINGNR.Get())
                .AlignCenter();
            header.Cell(R.ATHLETE.Get());
            header.Cell(R.TEAM.Get());
            CellHelpers.DistrictOrNationHeader(Context, header)
                .AlignRight()
                .BorderRight(0.5f);

            header.DefaultTextStyle(headerStyleLevel2);
            CellHelpers.JumpHeadersTop(header);

            header.DefaultTextStyle(headerStyle);
            header.Cell(R.TOTAL.Get())
                .AlignCenter();

            header.DefaultTextStyle(defaultTextStyle);
            header.Span(2).Skip();
            header.Cell(R.CLUB.Get());
            header.Skip();
            header.Cell(R.BIRTHDATE.Get())
                .AlignRight()
                .BorderRight(0.5f);

            header.DefaultTextStyle(infoStyle);
            CellHelpers.JumpHeadersBottom(header);

            header.Skip();
        });

        // With UnrankedOrder the rows sort by SelectedOrder, otherwise by SelectedRank. ThenBy
        // SelectedOrder breaks ties, e.g. two competitors both ranked 3 appear in SelectedOrder
        // sequence.
        var orderExpr = unrankedOrderOption
            ? new Func<CompetitorComputed, int?>(x => x.SelectedOrder)
            : x => x.SelectedRank;

        foreach (var competitor in competitors.OrderByNullLast(orderExpr).ThenBy(x => x.SelectedOrder))
        {
            var dataCompetitor = competitor.Model.DataCompetitor;

            table.ContentTable(content =>
            {
                var pointsStyle = TextStyle.Default.FontSize(8f).SemiBold();
                var infoStyle = TextStyle.Default.FontSize(7f);

                // The rank goes through the same helper as the total at the end of the row, with
                // the competitor model passed alongside the value.
                CellHelpers.ValueOrSingleLastJumpFlag(Context, content, competitor.Model, competitor.SelectedRank)
                    .AlignCenter()
                    .BorderRight(0.5f)
                    .SemiBold();

                content.Cell(competitor.Model.DisplayBib)
                    .AlignCenter()
                    .FontSize(8f);

                // Name and club share one cell in two styles, matching the athlete-over-club
                // header. District or nation and birthdate are stacked the same way.
                CellHelpers.NameClub(content, dataCompetitor, pointsStyle, infoStyle);

                content.Cell(dataCompetitor?.Team)
                    .FontSize(8f);

                CellHelpers.DistrictOrNationBirthdateRight(Context, content, dataCompetitor, pointsStyle, infoStyle);

                CellHelpers.JumpCells(Context, content, competitor.Model);

                CellHelpers.ValueOrSingleLastJumpFlag(Context, content, competitor.Model, $"{competitor.SelectedPoints:F1}")
                    .AlignCenter()
                    .FontSize(8f)
                    .SemiBold();
            });
        }

        // The count is the size of the whole list handed in for the class, whether or not a
        // competitor has a rank.
        table.Footer(new AthleteCountComponent(competitors.Count));

        return table;
    }
}
