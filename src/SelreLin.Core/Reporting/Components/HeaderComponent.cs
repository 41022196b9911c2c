/*
 * Composes the page header as a row: an optional left logo, a middle block and an optional right
 * logo. The middle block starts with a coloured title and rule. With details on, it adds two info
 * lines and a start date with an optional time range from ReportHelpers, and the report title goes
 * on its own line below the row. Otherwise the report title is centred inside the row, with
 * padding standing in for missing logos.
 */
using SelreLin.Core.Properties;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting.Components;

public class HeaderComponent : IComponent
{
    private readonly ReportDetailsInfo _info;
    private readonly bool _showTime;
    private readonly bool _landscape;

    public HeaderComponent(ReportDetailsInfo info, bool showTime, bool landscape)
    {
        _info = info;
        _showTime = showTime;
        _landscape = landscape;
    }

    public void Compose(IContainer container)
    {
        // Same logo size rule as the footer: about 53.15 in landscape and about 70.87 in portrait.
        // It also drives the padding around the title below.
        var logoSize = _landscape ? 15 * 3.5433075f : 20 * 3.5433075f;
        
        var mainTitleStyle = TextStyle.Default.FontSize(14).SemiBold();
        var topTitleStyle = TextStyle.Default.FontSize(14).SemiBold().FontColor("#4169aa");
        var detailsStyle = TextStyle.Default.FontSize(12).SemiBold();
        var startDateStyle = TextStyle.Default.FontSize(12).SemiBold();
        var startTimeStyle = TextStyle.Default.FontSize(12);

        // Gap between row cells, also added to the padding that replaces a missing logo.
        const int spacing = 5;
        
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.Spacing(spacing);
                
                if (_info.DetailsLogo1 != null)
                {
                    row.ConstantItem(logoSize)
                        .Height(logoSize).Width(logoSize)
                        .AlignCenter()
                        .Image(_info.DetailsLogo1, ImageScaling.FitArea);
                }

                row.RelativeItem().Column(c1 =>
                {
                    
                    c1.Item().Text(_info.DetailsTitle).Style(topTitleStyle);
                    c1.Item().LineHorizontal(1).LineColor("#4169aa");

                    if (_info.ShowDetails)
                    {
                        c1.Item().Row(r =>
                        {
                            r.RelativeItem().Column(c =>
                            {
                                c.Item().Text(_info.DetailsInfo1).Style(detailsStyle);
                                c.Item().Text(_info.DetailsInfo2).Style(detailsStyle)
                                    .LineHeight(0.8f);
                            });

                            r.AutoItem().Column(c =>
                            {
                                c.Item().AlignRight()
                                    .Text($"{_info.DetailsStartTime:ddd dd MMM yyy}")
                                    .Style(startDateStyle);

                                if (_showTime)
                                {
                                    // Gives an empty string when there is no start time, so this
                                    // second line can render blank.
                                    var time = ReportHelpers.FormatStartEndTime(_info.DetailsStartTime, _info.DetailsEndTime);
                                    
                                    c.Item().AlignRight()
                                        .Text(time)
                                        .Style(startTimeStyle)
                                        .LineHeight(0.8f);
                                }

                            });
                        });
                    }
                    else
                    {
                        // Each missing logo is replaced by padding of its width plus the row
                        // spacing on that side, so the title stays centred relative to the full
                        // row; for example, without the left logo in portrait the left padding is
                        // about 75.87.
                        IContainer padW = c1.Item(); 
                        if (_info.DetailsLogo1 == null)
                        {
                            padW = padW.PaddingLeft(logoSize + spacing);
                        }
                        if (_info.DetailsLogo2 == null)
                        {
                            padW = padW.PaddingRight(logoSize + spacing);                            
                        }
                       
                        // Top padding is the logo size minus 43: about 10.15 in landscape and
                        // about 27.87 in portrait.
                        padW.PaddingTop(logoSize - 43).PaddingBottom(5).AlignCenter()
                            .Text(_info.Title)
                            .Style(mainTitleStyle);
                    }
                });
                
                if (_info.DetailsLogo2 != null)
                {
                    row.ConstantItem(logoSize)
                        .Height(logoSize).Width(logoSize)
                        .AlignCenter()
                        .Image(_info.DetailsLogo2, ImageScaling.FitArea);
                }
            });

            // With details shown, the middle block is filled by info lines, so the title moves to
            // its own centred line under the whole row.
            if (_info.ShowDetails)
            {
                column.Item().PaddingBottom(5).AlignCenter().Text(_info.Title).Style(mainTitleStyle);
            }
        });
    }
}
