/*
 * Builds a PDF protocol of every judge's marks per competitor. One table is made per class of
 * qualified jumping competitors. For each competitor there is a line of personal data, then one
 * row per jump holding the distance and the flight, landing, outrun and style marks from judges A
 * to E, then a thin spacer row. All rows are counted to exactly 22 cells so that columns stay
 * aligned.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class JudgeProtocolReport : CompetitionReportBase
{
    public JudgeProtocolReport(CompetitionReportContext context)
        : base(context)
    {
    }

    public override void Compose(IContainer container)
    {
        // The helper calls back once per class with that class's competitors, and each callback
        // adds one table.
        DataHelpers.HillClassGroupingColumn(combined: false, Context.GetQualifiedCompetitorsJumping(), container, delegate (ColumnDescriptorWrapper column, Class cls, IEnumerable<CompetitorComputed> classCompetitors)
        {
            column.Item().Component(CreateTable(cls, classCompetitors.ToList()));
        });
    }

    private TableBuilder CreateTable(Class cls, List<CompetitorComputed> competitors)
    {
        TableBuilder tableBuilder = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor, drawRows: false);
        tableBuilder.Title(c => c.Text(DataHelpers.ConvertToTitle(cls)));
        // 22 columns: bib, a 33pt distance column, and twenty equal columns for 5 judges × 4
        // marks.
        tableBuilder.Columns(columns =>
       {
           columns.Const(TableHelpers.BibWidth);
           columns.Const(33f);
           for (int i = 0; i < 20; i++)
           {
               columns.Relative(1f);
           }
       });
        tableBuilder.HeaderTable(delegate (TableEntryBuilder header)
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle.FontSize(8f));
            // First header row: 1 + 6 + 5 + 5 + 5 = 22 cells.
            header.Cell(R.Bib.Get()).AlignCenter();
            header.Span(6).Cell(R.Name.Get());
            header.Span(5).Cell(R.Club.Get());
            header.Span(5).Cell(R.Team.Get());
            CellHelpers.DistrictOrNationHeader(Context, header.Span(5));
            header.DefaultTextStyle(TableHelpers.BottomHeaderStyle);
            // Second header row: a skipped bib column, distance, then five judge headers of span 4
            // each, 1 + 1 + 20 = 22.
            header.Skip();
            header.Cell(R.Distance.Get()).AlignCenter()
                .BorderTop(0.5f)
                .BorderVertical(0.5f);
            // The letters match the A–E suffixes of the Jump mark properties read below. Each
            // judge's four columns sit under his header.
            var judgeNames = new[] { "A", "B", "C", "D", "E" };
            foreach (string judgeName in judgeNames)
            {
                header.Span(4).Cell(delegate (IContainer c)
                {
                    c.Row(delegate (RowDescriptor r)
                    {
                        r.AutoItem().PaddingRight(2f).Text(judgeName)
                            .SemiBold();
                        r.RelativeItem().ExtendHorizontal().AlignCenter()
                            .Text(R.Judge.Get());
                    });
                }).BorderTop(0.5f)
                    .BorderVertical(0.5f);
            }
        });
        foreach (CompetitorComputed competitor in competitors)
        {
            DataCompetitor dataCompetitor = competitor.Model.DataCompetitor;
            tableBuilder.ContentTable(delegate (TableEntryBuilder content)
            {
                // Default borders are turned off, so the competitor block is outlined only by the
                // explicit borders set below.
                content.DisableBorders();
                content.DefaultTextStyle(TextStyle.Default.FontSize(8f));
                content.Bib(competitor.Model).BorderHorizontal(0.5f)
                    .BorderLeft(0.5f);
                content.Span(6).Cell(dataCompetitor?.Fullname).BorderHorizontal(0.5f);
                content.Span(5).Cell(dataCompetitor?.Club).BorderHorizontal(0.5f);
                content.Span(5).Cell(dataCompetitor?.Team).BorderHorizontal(0.5f);
                CellHelpers.DistrictOrNation(Context, content.Span(5), dataCompetitor).BorderHorizontal(0.5f)
                    .BorderRight(0.5f);
                // One row per jump, earliest round first. Each row is 1 + 1 + 20 = 22 cells, so a
                // competitor with two jumps gets two mark rows under the data line.
                foreach (Jump item in Context.GetCompetitorJumps(competitor.Model).OrderBy(x => x.Round.OrderIndex))
                {
                    // Empty cell under the bib column.
                    content.Cell().BorderRight(0.5f);
                    // The distance is formatted to one decimal, e.g. 98.46 prints as "98.5".
                    CellHelpers.ValueOrJumpFlag(content, item, $"{item.Distance:F1}", true).BorderVertical(0.5f)
                        .AlignRight(8f);
                    // Each judge's group is flight, landing, outrun, style. The right border after
                    // style separates one judge from the next.
                    ScoreCell(item.FlightA);
                    ScoreCell(item.LandingA);
                    ScoreCell(item.OutrunA);
                    ScoreCell(item.StyleA).BorderRight(0.5f);
                    ScoreCell(item.FlightB);
                    ScoreCell(item.LandingB);
                    ScoreCell(item.OutrunB);
                    ScoreCell(item.StyleB).BorderRight(0.5f);
                    ScoreCell(item.FlightC);
                    ScoreCell(item.LandingC);
                    ScoreCell(item.OutrunC);
                    ScoreCell(item.StyleC).BorderRight(0.5f);
                    ScoreCell(item.FlightD);
                    ScoreCell(item.LandingD);
                    ScoreCell(item.OutrunD);
                    ScoreCell(item.StyleD).BorderRight(0.5f);
                    ScoreCell(item.FlightE);
                    ScoreCell(item.LandingE);
                    ScoreCell(item.OutrunE);
                    ScoreCell(item.StyleE).BorderRight(0.5f);
                }
                // Spacer row: 1 skipped + 21 spanned = 22 cells, 6pt high. Its top border closes
                // the competitor's block.
                content.Skip();
                content.Span(21).Cell().Height(6f)
                    .BorderTop(0.5f);

                // A null mark prints as an empty cell, because a null interpolates as an empty
                // string. 17.5 prints "17.5", right-aligned with 5pt padding.
                CellBuilder ScoreCell(decimal? value)
                {
                    return content.Cell($"{value:F1}").AlignRight(5f);
                }
            });
        }
        return tableBuilder;
    }
}
