using System.Diagnostics;
using System.Text.RegularExpressions;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SelreLin.Reporting;

namespace SelreLin.Tests.Reporting;

public class TableBuilderPdfTests
{
    /// <summary>
    /// Every page gets the same title header and "Page n" footer around the given content.
    /// </summary>
    private sealed class TestDocument(Action<ColumnDescriptor> content) : IDocument
    {
        public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

        public void Compose(IDocumentContainer container) => container.Page(page =>
        {
            page.Margin(TableHelpers.PageMargin);
            page.Header().PaddingBottom(5).Text("K-Jump results").FontSize(14).SemiBold();
            page.Footer().AlignRight().Text(t =>
            {
                t.Span("Page ");
                t.CurrentPageNumber();
            });
            page.Content().Column(content);
        });
    }

    /// <summary>Generates the document and returns the text of each page (pdftotext).</summary>
    private static string[] Render(Action<ColumnDescriptor> content)
    {
        // A unique temp name keeps parallel runs apart, and the file is deleted even when a step
        // throws.
        var file = Path.Combine(Path.GetTempPath(), $"kjump-{Guid.NewGuid():N}.pdf");
        try
        {
            new TestDocument(content).GeneratePdf(file);
            // Needs pdftotext on PATH. -layout keeps a table row on one line so the regexes can
            // match across cells, and "-" writes to stdout.
            using var p = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", file, "-"]) { RedirectStandardOutput = true })!;
            // Output is read to the end before waiting, so a full pipe cannot block the process.
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit(10_000);
            // Every page ends with a form feed, which leaves an empty last piece that is dropped.
            return text.Split('\f')[..^1];
        }
        finally
        {
            File.Delete(file);
        }
    }

    private static TableBuilder Table(int rows)
    {
        var table = TableHelpers.CreateTableBuilder();
        table.Columns(c =>
        {
            // Fixed rank column; the name column is twice as wide as the club column.
            c.Const(TableHelpers.RankWidth);
            c.Relative(2);
            c.Relative();
        });
        table.Title(c => c.Text("Men HS 140"));
        table.HeaderTable(e =>
        {
            e.Cell("Rank");
            e.Cell("Name");
            e.Cell("Club").AlignRight();
        });
        for (var i = 1; i <= rows; i++)
        {
            var n = i;
            table.ContentTable(e =>
            {
                e.Cell(n);
                e.Cell($"Athlete {n:D3}");
                e.Cell($"Club {n:D3}").AlignRight();
                // Each entry is two rows: the Skip cells leave rank and club empty in the second
                // row, so Coach sits under the name.
                e.Skip();
                e.Cell($"Coach {n:D3}");
                e.Skip();
            });
        }
        return table;
    }

    [Fact]
    public void TableAndTextBlock_ShowHeaderAndEveryRowInOrder()
    {
        var pages = Render(column =>
        {
            column.Item().Text("Jury decisions: the competition was held in one round because of strong wind.");
            column.Item().Component(Table(8));
        });

        var text = Assert.Single(pages);
        Assert.Contains("K-Jump results", text);
        Assert.Contains("Page 1", text);
        var positions = new[] { "because of strong wind", "Men HS 140", "Rank", "Name", "Club" }
            .Concat(Enumerable.Range(1, 8).Select(i => $"Athlete {i:D3}"))
            .Select(s => text.IndexOf(s, StringComparison.Ordinal)).ToList();
        Assert.DoesNotContain(-1, positions);
        // Indices must increase: text block, title, header, then rows 1 to 8.
        Assert.Equal(positions.OrderBy(x => x), positions);
        // Rank, name and club of one row share a line.
        Assert.Matches(@"1\s+Athlete 001\s+Club 001", text);
    }

    [Fact]
    public void LongTable_ContinuesOnNextPageWithHeaderRepeatedAndEntriesKeptWhole()
    {
        var pages = Render(column =>
        {
            column.Item().PaddingTop(7).Text("Jury");
            column.Item().Component(Table(80));
        });

        // 80 two-line entries cannot fit on one page.
        Assert.True(pages.Length >= 2);
        var rows = new List<int>();
        for (var p = 0; p < pages.Length; p++)
        {
            Assert.Contains("Men HS 140", pages[p]);
            Assert.Matches(@"Rank\s+Name\s+Club", pages[p]);
            Assert.Contains($"Page {p + 1}", pages[p]);
            var onPage = Regex.Matches(pages[p], @"Athlete (\d{3})").Select(m => m.Groups[1].Value).ToList();
            // Athlete and Coach numbers match on every page, so no entry is split across pages.
            Assert.Equal(onPage, Regex.Matches(pages[p], @"Coach (\d{3})").Select(m => m.Groups[1].Value));
            rows.AddRange(onPage.Select(int.Parse));
        }
        // Every row appears exactly once and in order across the pages.
        Assert.Equal(Enumerable.Range(1, 80), rows);
        Assert.Contains("Athlete 080", pages[^1]);
        Assert.DoesNotContain("Athlete 080", pages[0]);
    }

    [Fact]
    public void ColumnsNotFitting_DropLowestPriorityColumn()
    {
        // 120 + 60 + 40 = 220 exceeds 200, so the Priority(1) column is dropped, leaving 60 plus
        // the relative column.
        var table = new TableBuilder(200);
        table.Columns(c =>
        {
            c.Const(120).Priority(1);
            c.Const(60).Priority(2);
            c.Relative().MinWidth(40);
        });
        table.ContentTable(e =>
        {
            e.Cell("Dropped");
            e.Cell("Kept");
            e.Cell("Name");
        });

        var text = Assert.Single(Render(column => column.Item().Component(table)));

        Assert.DoesNotContain("Dropped", text);
        Assert.Matches(@"Kept\s+Name", text);
    }
}
