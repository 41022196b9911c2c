/*
 * Composes the repeating page footer as a column: a thin bordered row with the processing time on
 * the left, a centred hyperlinked label, and a localized page counter on the right, then an
 * optional footer logo beneath it. The landscape flag only changes how tall that logo may get.
 */
using System;
using SelreLin.Core.Properties;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting.Components;

public class FooterComponent : IComponent
{
    private readonly ReportDetailsInfo _info;
    private readonly bool _landscape;

    public FooterComponent(ReportDetailsInfo info, bool landscape)
    {
        _info = info;
        _landscape = landscape;
    }

    public void Compose(IContainer container)
    {
        // Logo height cap: about 53.15 in landscape, about 70.87 in portrait.
        var logoSize = _landscape ? 15 * 3.5433075f : 20 * 3.5433075f;

        var infoStyle = TextStyle.Default.FontSize(9);
        var linkStyle = TextStyle.Default.FontSize(10).SemiBold();
        
        container.DefaultTextStyle(infoStyle).Column(column =>
        {
            column.Item().PaddingVertical(4)
                .Border(0.5f)
                .Row(row =>
                {
                    row.RelativeItem().PaddingLeft(4).Text($"{_info.ProcessingTime:f}")
                        .Style(infoStyle);
                    
                    row.AutoItem().AlignCenter()
                        .Hyperlink("https://www.product-site.example").Text("K-Jump").Style(linkStyle);
                    
                    row.RelativeItem().PaddingRight(4).AlignRight().Text(x =>
                    {
                        // Localized word for page plus a space, followed by the number QuestPDF
                        // fills in for each rendered page.
                        x.Span(R.Page.Get() + " ");
                        x.CurrentPageNumber();
                    });
                });
            
            // Do logo on last, since it determines the size and we otherwise
            // must have maxHeight set under. Unknown spacing with this solution, but
            // it is working.
            
            if (_info.DetailsLogoFooter != null)
            {
                // MaxHeight caps the logo, while FitArea scales it down to fit without distorting
                // it.
                column.Item().MaxHeight(logoSize).Image(_info.DetailsLogoFooter, ImageScaling.FitArea);
            }
        });
    }
}
