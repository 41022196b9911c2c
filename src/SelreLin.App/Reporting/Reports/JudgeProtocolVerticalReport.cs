/*
 * Builds a vertical score sheet for each jump: qualified competitors of the actual round are
 * grouped by hill class, and each class gets one table. Every competitor takes a name row, then a
 * row of four jump captions, then five rows lettered A to E. Each of those rows splits into four
 * jump blocks of five cells. GetJumpHandlers supplies a flat list of 25 renderers, and CreateTable
 * picks one by row and cell position, so the list order and the loop shape must stay in step. Up
 * to four jumps are shown, and a missing jump leaves blank cells that still carry the grid
 * borders.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Reports;

internal class JudgeProtocolVerticalReport : CompetitionReportBase
{
    public JudgeProtocolVerticalReport(CompetitionReportContext context) : base(context)
    {
    }

    public override void Compose(IContainer container)
    {
        // Competitors are limited to the actual round without the CC class filter, and the
        // callback runs once per hill class.
        DataHelpers.HillClassGroupingColumn(false, Context.GetQualifiedCompetitorsJumping(applyActualRound: true, applyCcClassesFilter: false), container, (column, cls, classCompetitors) =>
        {
            // The collection expression copies the class's competitors into the List that
            // CreateTable takes.
            column.Item().Component(CreateTable(cls, [..classCompetitors]));
        });
    }

    /// <summary>
    /// Adds one ContentTable block per competitor in the order given; the list is not re-sorted
    /// here.
    /// </summary>
    private TableBuilder CreateTable(Class cls, List<CompetitorComputed> competitors)
    {
        var table = TableHelpers.CreateTableBuilder(rowEvenColor: TableHelpers.HeaderColor);

        table.Title(container =>
        {
            container.Text(cls.ConvertToTitle());
        });

        // There are 22 columns: bib, the narrow letter column, then four jump blocks, each one
        // fixed 40-wide cell plus four equal relative cells. Every row below must add up to 22
        // cells, e.g. the header is 1+6+5+5+5.
        table.Columns(columns =>
        {
            columns.Const(TableHelpers.BibWidth);
            columns.Const(15f);

            for (int i = 0; i < 4; i++)
            {
                columns.Const(40f);
                columns.Relative(1);
                columns.Relative(1);
                columns.Relative(1);
                columns.Relative(1);
            }
        });

        table.HeaderTable(header =>
        {
            header.DefaultTextStyle(TableHelpers.TopHeaderStyle);

            header.Cell(R.ORDERINGNR.Get()).AlignCenter();
            header.Span(6).Cell(R.ATHLETE.Get());
            header.Span(5).Cell(R.CLUB.Get());
            header.Span(5).Cell(R.TEAM.Get());
            CellHelpers.DistrictOrNationHeader(Context, header.Span(5));
        });

        var jumpHandlers = GetJumpHandlers();

        foreach (var competitor in competitors)
        {
            var dataCompetitor = competitor.Model.DataCompetitor;

            table.ContentTable(content =>
            {
                content.DisableBorders();

                content.DefaultTextStyle(TextStyle.Default.FontSize(8f));

                CellHelpers.Bib(content, competitor.Model)
                    .BorderHorizontal(0.5f)
                    .BorderLeft(0.5f);

                content.Span(6).Cell(dataCompetitor?.Fullname)
                    .BorderHorizontal(0.5f);

                content.Span(5).Cell(dataCompetitor?.Club)
                    .BorderHorizontal(0.5f);

                content.Span(5).Cell(dataCompetitor?.Team)
                    .BorderHorizontal(0.5f);

                CellHelpers.DistrictOrNation(Context, content.Span(5), dataCompetitor)
                    .BorderHorizontal(0.5f)
                    .BorderRight(0.5f);

                // The second row is an empty bib cell and a shaded corner over the letter column.
                // Each jump block then gets a shaded cell over the fixed column and a JUMP caption
                // spanning its four relative columns, so 1+1+4×(1+4)=22.
                content.Cell();
                content.Cell()
                    .BorderLeft(0.5f)
                    .BorderTop(0.5f)
                    .Background(TableHelpers.HeaderColor);

                for (int i = 0; i < 4; i++)
                {
                    content.Cell()
                        .BorderHorizontal(0.5f)
                        .Background(TableHelpers.HeaderColor);

                    content.Span(4).Cell(R.JUMP.Get())
                        .AlignCenter()
                        .BorderHorizontal(0.5f).BorderRight(0.5f)
                        .SemiBold()
                        .Background(TableHelpers.HeaderColor);
                }

                // Only the first four jumps fit the four blocks. Padding with null keeps four
                // blocks in every lettered row, so each row still has 22 cells.
                var jumps = Context.GetCompetitorJumps(competitor.Model)
                    .Take(4)
                    .ToList();

                while (jumps.Count < 4)
                {
                    jumps.Add(null);
                }

                // Each i is one lettered row: row A reads the properties ending in A, row B those
                // ending in B, and so on through E.
                for (var i = 0; i < 5; i++)
                {
                    var letter = (char)('A' + i);

                    content.Cell();

                    var headerCell = content.Cell(letter)
                        .AlignCenter()
                        .BorderVertical(0.5f)
                        .SemiBold()
                        .Background(TableHelpers.HeaderColor);

                    // The last lettered row closes the letter column at the bottom.
                    if (i == 4)
                    {
                        headerCell.BorderBottom(0.5f);
                    }

                    foreach (var jump in jumps)
                    {
                        for (var j = 0; j < 5; j++)
                        {
                            CellBuilder cell;

                            // A missing jump gives an empty cell. It gets no alignment and no
                            // right border at j 0, but it still gets the edge borders set below.
                            if (jump == null)
                            {
                                cell = content.Cell();
                            }
                            else
                            {
                                // The index i*5+j maps row and cell onto GetJumpHandlers' order.
                                // For i=1, j=0 it is 5, the distance handler; for i=2, j=3 it is
                                // 13, OutrunC.
                                var handler = jumpHandlers[(i * 5) + j];

                                cell = content.Cell(c => handler(c, jump));

                                // Right borders after the fixed leading cell and after the fifth
                                // cell frame each jump block.
                                if (j is 0 or 4)
                                {
                                    cell.BorderRight(0.5f);
                                }

                                if (j == 0)
                                {
                                    cell.AlignCenter();
                                }
                                else
                                {
                                    cell.AlignRight(4).PaddingLeft(0f);
                                }
                            }

                            // This repeats the j 4 border so that blank blocks for missing jumps
                            // still close on the right.
                            if (j == 4)
                            {
                                cell.BorderRight(0.5f);
                            }

                            // Row A bounds the lettered grid above, and row E below.
                            if (i == 0)
                            {
                                cell.BorderTop(0.5f);
                            }

                            if (i == 4)
                            {
                                cell.BorderBottom(0.5f);
                            }
                        }
                    }
                }
            });
        }

        return table;
    }

    /// <summary>
    /// Returns 25 renderers in row order, five per lettered row. Each row starts with a leading
    /// cell: style points or a flag for A, distance for B, wind for C, nothing for D and E. The
    /// flight, landing, outrun and style values of that letter follow. Adding or removing one entry
    /// shifts every later index used in CreateTable.
    /// </summary>
    private List<Action<IContainer, Jump>> GetJumpHandlers()
    {
        var handlers = new List<Action<IContainer, Jump>>();

        void AddHandler(Action<IContainer, Jump> handler)
        {
            handlers.Add(handler);
        }

        // Wraps a string formatter as a right-aligned text renderer, so each value line needs only
        // its format.
        void AddHandlerSimple(Func<Jump, string> handler)
        {
            AddHandler((c, jump) => c.AlignRight().Text(handler(jump)?.ToString()));
        }

        AddHandler((c, jump) =>
        {
            // The computed entry is looked up before the flag check, so it is fetched for every
            // jump shown, flagged or not.
            var computed = Context.Compute[jump];

            // A flagged jump shows its status flag in semibold in place of the style points.
            if (jump.HasFlag())
            {
                c.AlignRight().Text(jump.Status.ToFlagString()).SemiBold();
            }
            else
            {
                // Null style points leave the cell blank; otherwise the value gets one decimal and
                // a p suffix, e.g. 54.5 p.
                c.AlignRight().Text(computed.PointsStyle == null ? "" : $"{computed.PointsStyle:F1} p");
            }
        });

        AddHandlerSimple(jump => $"{jump.FlightA:F1}");
        AddHandlerSimple(jump => $"{jump.LandingA:F1}");
        AddHandlerSimple(jump => $"{jump.OutrunA:F1}");
        AddHandlerSimple(jump => $"{jump.StyleA:F1}");
        // Distance and wind check HasValue so that a missing value stays blank instead of showing
        // a bare unit.
        AddHandlerSimple(jump => jump.Distance.HasValue ? $"{jump.Distance:F1} m" : "");
        AddHandlerSimple(jump => $"{jump.FlightB:F1}");
        AddHandlerSimple(jump => $"{jump.LandingB:F1}");
        AddHandlerSimple(jump => $"{jump.OutrunB:F1}");
        AddHandlerSimple(jump => $"{jump.StyleB:F1}");
        AddHandlerSimple(jump => jump.Wind.HasValue ? $"{jump.Wind:F2} m/s" : "");
        AddHandlerSimple(jump => $"{jump.FlightC:F1}");
        AddHandlerSimple(jump => $"{jump.LandingC:F1}");
        AddHandlerSimple(jump => $"{jump.OutrunC:F1}");
        AddHandlerSimple(jump => $"{jump.StyleC:F1}");
        // Rows D and E have no leading value. These null entries hold their slots so that indices
        // 15 and 20 still line up with the loop.
        AddHandlerSimple(_ => null);
        AddHandlerSimple(jump => $"{jump.FlightD:F1}");
        AddHandlerSimple(jump => $"{jump.LandingD:F1}");
        AddHandlerSimple(jump => $"{jump.OutrunD:F1}");
        AddHandlerSimple(jump => $"{jump.StyleD:F1}");
        AddHandlerSimple(_ => null);
        AddHandlerSimple(jump => $"{jump.FlightE:F1}");
        AddHandlerSimple(jump => $"{jump.LandingE:F1}");
        AddHandlerSimple(jump => $"{jump.OutrunE:F1}");
        AddHandlerSimple(jump => $"{jump.StyleE:F1}");

        return handlers;
    }
}
