/*
 * Assembles a full QuestPDF document from a report body: page size and margins, the default or
 * report-supplied header and footer, and a content column with an optional signature block placed
 * after the report.
 */
using SelreLin.Core.Properties;
using SelreLin.Core.Reporting.Components;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting;

public class ReportDocument(ReportBase report, ReportDetailsInfo detailsInfo, bool signature = false, bool showTime = false)
    : IDocument
{
    private readonly ReportBase _report = report;
    private readonly ReportDetailsInfo _detailsInfo = detailsInfo;
    private readonly bool _signature = signature;
    private readonly bool _showTime = showTime;

    /// <summary>
    /// Runs once before the first ReportDocument is used and changes process-wide QuestPDF
    /// settings, so they also apply to other documents generated afterwards.
    /// </summary>
    static ReportDocument()
    {
        QuestPDF.Settings.DocumentLayoutExceptionThreshold = 1000;
        QuestPDF.Settings.EnableCaching = true;
        QuestPDF.Settings.CheckIfAllTextGlyphsAreAvailable = false;
    }

    public DocumentMetadata GetMetadata() => DocumentMetadata.Default;

    public void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            // Margin of about 28.35 on every side.
            page.Margin(10 * 2.8346457f);
            page.DefaultTextStyle(x => x.FontFamily("Segoe UI"));

            if (_report.Landscape)
            {
                page.Size(PageSizes.A4.Landscape());
            }

            if (_report.HasHeader)
            {
                // A report's own header takes precedence over the default one; the default
                // receives the landscape flag so its logos shrink.
                var header = _report.CustomHeader ?? new HeaderComponent(_detailsInfo, _showTime, _report.Landscape);
                page.Header().Component(header);
            }

            if (_report.HasFooter)
            {
                var footer = _report.CustomFooter ?? new FooterComponent(_detailsInfo, _report.Landscape);
                page.Footer().Component(footer);
            }

            page.Content().Column(column =>
            {
                column.Item().Component(_report);

                if (_signature)
                {
                    var signatureComponent = new SignatureComponent();
                    column.Item().Component(signatureComponent);                    
                }
            });
        });
    }

}
