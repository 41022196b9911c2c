/*
 * Text helpers that replace null, empty or whitespace-only text with a single non-breaking space
 * before emitting it.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.Reporting;

public static class ReportExtensions
{
    public static TextBlockDescriptor TextNbsp(this IContainer container) 
        => container.TextNbsp(null);
    public static TextBlockDescriptor TextNbsp(this IContainer container, string text)
        => container.Text(string.IsNullOrWhiteSpace(text) ? "\u00A0" : text);
}
