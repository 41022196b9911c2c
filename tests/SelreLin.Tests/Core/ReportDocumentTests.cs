/*
 * Renders a report of numbered lines through ReportDocument with header details and a signature,
 * then reads the PDF back with pdftotext. It checks that the header and footer text appear on
 * every page, that the last line lands on the last page, and that the last page shows the page
 * count.
 */
using System.Diagnostics;
using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SelreLin.Core.Reporting;

namespace SelreLin.Tests.Core;

public class ReportDocumentTests
{
    private class LinesReport(int lines) : ReportBase
    {
        public override void Compose(IContainer container) => container.Column(c =>
        {
            for (var i = 1; i <= lines; i++) c.Item().Text($"Line {i}");
        });
    }

    [Fact]
    public void ReportWithHeaderAndFooterGeneratesPdf()
    {
        var info = new ReportDetailsInfo
        {
            Title = "Results", DetailsTitle = "Hopprenn", DetailsInfo1 = "Bakken", DetailsInfo2 = "K40",
            DetailsStartTime = new DateTime(2024, 1, 13, 11, 0, 0),
        };
        var file = Path.Combine(Path.GetTempPath(), $"kjump-{Guid.NewGuid():N}.pdf");
        try
        {
            // 120 lines fill more than one page, which the page checks below depend on.
            new ReportDocument(new LinesReport(120), info, signature: true).GeneratePdf(file);
            using var p = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", file, "-"]) { RedirectStandardOutput = true })!;
            // pdftotext ends each page with a form feed, so splitting leaves an empty last piece,
            // which [..^1] drops.
            var pages = p.StandardOutput.ReadToEnd().Split('\f')[..^1];
            p.WaitForExit(10_000);

            Assert.True(pages.Length > 1);
            Assert.All(pages, page => Assert.Contains("Hopprenn", page));
            Assert.All(pages, page => Assert.Contains("K-Jump", page));
            Assert.Contains("Line 120", pages[^1]);
            Assert.Contains("Page " + pages.Length, pages[^1]);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
