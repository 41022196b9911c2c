/*
 * Draws two signature lines side by side, each a 140-wide rule over a localized label from
 * DesignationChiefCompetition and DesignationTD, with mirrored side padding.
 */
using SelreLin.Core.Properties;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.Core.Reporting.Components;

public class SignatureComponent : IComponent
{
    public void Compose(IContainer container)
    {
        // ShowEntire keeps this block from being split across pages; if it does not fit after the
        // 45 top padding, it moves whole to the next page.
        container.PaddingTop(45).ExtendHorizontal().ShowEntire().DefaultTextStyle(x => x.FontSize(10))
            .Row(row =>
            {
                row.RelativeItem().PaddingLeft(40)
                    .Column(column =>
                    {
                        column.Item().ExtendHorizontal().AlignCenter().Width(140)
                            .LineHorizontal(0.5f);
                        column.Item().ExtendHorizontal().AlignCenter().Text(R.DesignationChiefCompetition.Get());
                    });

                row.RelativeItem().PaddingRight(40)
                    .Column(column =>
                    {
                        column.Item().ExtendHorizontal().AlignCenter().Width(140)
                            .LineHorizontal(0.5f);
                        column.Item().ExtendHorizontal().AlignCenter().Text(R.DesignationTD.Get());
                    });
            });
    }
}
