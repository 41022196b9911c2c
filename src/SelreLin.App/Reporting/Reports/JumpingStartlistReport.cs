/*
 * Builds the start list as one table per class, or per team class when teams are enabled. Compose
 * gets the qualified competitors and groups them, and CreateTable builds each table. The column
 * set depends on the team, seeding and FIS switches plus the subclass's ExtraColumns. Only class
 * tables, where cls is not null, get rows for bibs that no competitor uses.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;

namespace SelreLin.App.Reporting.Reports;

/// <summary>Start list of the selected round: the qualified athletes in start order, per class (per team class in team events).</summary>
internal class JumpingStartlistReport(CompetitionReportContext context) : CompetitionReportBase(context)
{
    /// <summary>Columns the equipment lists add after the athlete.</summary>
    protected virtual (R Header, Func<Competitor, object?> Value)[] ExtraColumns => [];

    public override void Compose(IContainer container)
    {
        var competitors = Context.GetQualifiedCompetitorsJumping();
        // For team classes cls stays null, so CreateTable lists only the competitors and adds no
        // unused-bib rows.
        if (Args.Competition.EnableTeams)
        {
            DataHelpers.TeamClassGroupingColumn(false, competitors, container,
                (column, teamClass, teamCompetitors) => column.Item().Component(CreateTable(teamClass.Name, null, teamCompetitors.ToList())));
        }
        else
        {
            DataHelpers.HillClassGroupingColumn(false, competitors, container,
                (column, cls, classCompetitors) => column.Item().Component(CreateTable(cls.ConvertToTitle(), cls, classCompetitors.ToList())));
        }
    }

    private TableBuilder CreateTable(string? title, Class? cls, List<CompetitorComputed> competitors)
    {
        var teams = Args.Competition.EnableTeams;
        // The option is compared with true, so only an explicit true adds the seed column; the
        // same holds for FIS below.
        var seeding = Args.GetOption(ReportOption.Seeding) == true;
        var fis = Args.GetOption(ReportOption.ShowFis) == true;
        var extra = ExtraColumns;

        var t = TableHelpers.CreateTableBuilder();
        t.Title(c => c.Text(title));
        // The header and every row write one cell per declared column, including the optional
        // team, seed and FIS cells. That is 7 cells plus one per extra column. Adding a column
        // means adding a cell to the header, the bottom header, Row and the unused-bib row.
        t.Columns(columns =>
        {
            columns.Const(25);
            columns.Const(TableHelpers.BibWidth);
            columns.Relative(1).MinWidth(120);
            columns.Relative(1).EnableIf(teams);
            columns.Const(TableHelpers.DistrictBirthdateRightWidth);
            columns.Const(TableHelpers.SeedWidth).EnableIf(seeding);
            columns.Const(TableHelpers.FisWidth).EnableIf(fis);
            foreach (var _ in extra)
                columns.Const(TableHelpers.MeasurementWidth);
        });
        t.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);
            header.Cell(R.ORDERINGNR.Get()).AlignCenter();
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Cell(R.Name.Get());
            header.Cell(R.Team.Get());
            CellHelpers.DistrictOrNationHeader(Context, header).AlignRight();
            header.Cell(R.Seed.Get()).AlignCenter();
            header.Cell(R.FisCode.Get()).AlignCenter();
            foreach (var column in extra)
                header.Cell(column.Header.Get()).AlignCenter();

            // The second header line must also fill 7 + extra cells: skip 2, club, skip 1, birth
            // date, then skip 2 + extra. With the four measurement columns that last span is 6.
            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            header.Span(2).Skip();
            header.Cell(R.Club.Get());
            header.Skip();
            header.Cell(R.BirthDate.Get()).AlignRight();
            header.Span(2 + extra.Length).Skip();
        });

        // A local function, so InsertUnusedBibs can call the same row writer that the team path
        // uses.
        void Row(CompetitorComputed competitor) => t.ContentTable(content =>
        {
            var dataCompetitor = competitor.Model.DataCompetitor;
            content.Cell(competitor.SelectedOrder).AlignCenter();
            content.Bib(competitor.Model);
            content.NameClub(dataCompetitor);
            content.Cell(competitor.Model.JumpingTeam?.Name);
            CellHelpers.DistrictOrNationBirthdateRight(Context, content, dataCompetitor);
            CellHelpers.Seed(content, competitor.Model);
            CellHelpers.FisCode(content, competitor.Model);
            foreach (var column in extra)
                content.Cell(column.Value(competitor.Model)).AlignCenter();
        });

        // The list is sorted by SelectedOrder before the unused bibs are slotted in, so the
        // printed order is the start order.
        var ordered = competitors.OrderBy(x => x.SelectedOrder).ToList();
        if (cls is null)
            ordered.ForEach(Row);
        else
            Context.InsertUnusedBibs(cls, ordered, false, bib => t.ContentTable(content =>
            {
                content.Skip();
                content.Cell(bib).AlignCenter();
                // An unused bib row is an empty order cell, the bib, then a span of 5 + extra.
                // That totals 7 + extra cells, so for the crotch list (one extra) the span is 6.
                content.Span(5 + extra.Length).Skip();
            }), Row);

        // The count covers only real competitors, not the unused-bib rows.
        t.Footer(new AthleteCountComponent(competitors.Count));
        return t;
    }
}

/// <summary>Start list with the athletes' crotch height for the equipment control.</summary>
internal class JumpingStartlistCrotchReport(CompetitionReportContext context) : JumpingStartlistReport(context)
{
    protected override (R Header, Func<Competitor, object?> Value)[] ExtraColumns =>
        [(R.Crotch, x => x.DataCompetitor?.MeasCrotch)];
}

/// <summary>Start list with the athletes' body and ski measurements for the equipment control.</summary>
internal class JumpingStartlistMeasurementsReport(CompetitionReportContext context) : JumpingStartlistReport(context)
{
    protected override (R Header, Func<Competitor, object?> Value)[] ExtraColumns =>
        [(R.Height, x => x.DataCompetitor?.MeasHeight), (R.Crotch, x => x.DataCompetitor?.MeasCrotch),
         (R.Arm, x => x.DataCompetitor?.MeasArm), (R.Skis, x => x.DataCompetitor?.MeasSkis)];
}
