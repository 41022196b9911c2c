// Stands in for the QuestPDF library (not served here): the fluent calls K-Jump's report code makes.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Elements.Table;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

public class ColumnDescriptor
{
    internal readonly Column Element = new();

    public IContainer Item()
    {
        var slot = new Slot();
        Element.Items.Add(slot);
        return slot;
    }
}

public class RowDescriptor
{
    internal readonly Row Element = new();

    private IContainer Add(int kind, float size)
    {
        var slot = new Slot();
        Element.Items.Add((kind, size, slot));
        return slot;
    }

    public IContainer RelativeItem(float size = 1) => Add(0, size);
    public IContainer AutoItem() => Add(1, 0);
    public IContainer ConstantItem(float size) => Add(2, size);
    public void Spacing(float value) => Element.Spacing = value;
}

public class TableColumnsDefinitionDescriptor
{
    internal readonly List<(bool, float)> Columns = [];
    public void ConstantColumn(float width) => Columns.Add((true, width));
    public void RelativeColumn(float width = 1) => Columns.Add((false, width));
}

public class TableDescriptor
{
    internal readonly Table Element = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var d = new TableColumnsDefinitionDescriptor();
        handler(d);
        Element.Columns.AddRange(d.Columns);
    }

    public ITableCellContainer Cell()
    {
        var cell = new Slot();
        Element.Cells.Add(cell);
        return cell;
    }
}

public class DecorationDescriptor
{
    internal readonly Decoration Element = new();
    public void Before(Action<IContainer> handler) => handler(Element.Before);
    public void Content(Action<IContainer> handler) => handler(Element.Content);
}

public class TextDescriptor
{
    internal readonly Layout.Text Element = new();
    public void Span(string? text) => Element.Spans.Add(new Span { Text = text });
    public void CurrentPageNumber() => Element.Spans.Add(new Span { PageNumber = true });
}

public class TextBlockDescriptor
{
    private readonly Span _span;
    internal TextBlockDescriptor(Span span) => _span = span;

    private TextBlockDescriptor Set(Func<TextStyle, TextStyle> f)
    {
        _span.Style = f(_span.Style);
        return this;
    }

    public TextBlockDescriptor Style(TextStyle style) => Set(s => s.Merge(style));
    public TextBlockDescriptor SemiBold() => Set(s => s.SemiBold());
    public TextBlockDescriptor FontSize(float value) => Set(s => s.FontSize(value));
    public TextBlockDescriptor FontColor(string color) => Set(s => s.FontColor(color));
    public TextBlockDescriptor LineHeight(float? factor) => Set(s => s with { LineHeight = factor });
}

public class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float PageMargin;
    internal Func<TextStyle, TextStyle> Style = s => s;
    internal readonly Slot HeaderSlot = new(), FooterSlot = new(), ContentSlot = new();

    public void Margin(float value) => PageMargin = value;
    public void Size(PageSize size) => PageSize = size;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style;
    public IContainer Header() => HeaderSlot;
    public IContainer Footer() => FooterSlot;
    public IContainer Content() => ContentSlot;
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle s, float value) => s with { Size = value };
    /// <summary>
    /// Sets plain bold, the same as Bold; QuestPDF gives SemiBold weight 600 and Bold weight 700.
    /// </summary>
    public static TextStyle SemiBold(this TextStyle s) => s with { Bold = true };
    public static TextStyle Bold(this TextStyle s) => s with { Bold = true };
    public static TextStyle NormalWeight(this TextStyle s) => s with { Bold = false };
    public static TextStyle Italic(this TextStyle s) => s with { Italic = true };
    public static TextStyle FontColor(this TextStyle s, string color) => s with { Color = color };
    /// <summary>
    /// Keeps only the first family; QuestPDF uses the later names as fallbacks.
    /// </summary>
    public static TextStyle FontFamily(this TextStyle s, params string[] family) => s with { Family = family.FirstOrDefault() };
}

public static class ColumnExtensions
{
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var d = new ColumnDescriptor();
        handler(d);
        container.Put(d.Element);
    }
}

public static class ContainerExtensions
{
    internal static T Put<T>(this IContainer container, T element) where T : Element
    {
        ((Slot)container).Child = element;
        return element;
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var d = new RowDescriptor();
        handler(d);
        container.Put(d.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var d = new TableDescriptor();
        handler(d);
        container.Put(d.Element);
    }

    public static void Decoration(this IContainer container, Action<DecorationDescriptor> handler)
    {
        var d = new DecorationDescriptor();
        handler(d);
        container.Put(d.Element);
    }

    public static IContainer ColumnSpan(this ITableCellContainer cell, uint span)
    {
        ((Slot)cell).Span = (int)span;
        return cell;
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var span = new Span { Text = text };
        container.Put(new Layout.Text()).Spans.Add(span);
        return new TextBlockDescriptor(span);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var d = new TextDescriptor();
        handler(d);
        container.Put(d.Element);
    }

    public static void Component<T>(this IContainer container, T component) where T : IComponent =>
        component.Compose(container);

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    /// <summary>
    /// The scaling argument is ignored, and the image is always fitted whole into the space,
    /// keeping its aspect ratio. QuestPDF lays the image out according to the ImageScaling given.
    /// </summary>
    public static void Image(this IContainer container, byte[] data, ImageScaling scaling) => container.Put(new Image(data));
    public static void PageBreak(this IContainer container) => container.Put(new PageBreak());

    public static ILine LineHorizontal(this IContainer container, float thickness) => container.Put(new Line(thickness));

    public static void LineColor(this ILine line, string color) => ((Line)line).Color = color;

    private static IContainer Align(IContainer c, int horizontal, int vertical) =>
        c.Put(new Align { Horizontal = horizontal, Vertical = vertical });

    public static IContainer AlignLeft(this IContainer c) => Align(c, 0, -1);
    public static IContainer AlignCenter(this IContainer c) => Align(c, 1, -1);
    public static IContainer AlignRight(this IContainer c) => Align(c, 2, -1);
    public static IContainer AlignMiddle(this IContainer c) => Align(c, -1, 1);
    public static IContainer AlignBottom(this IContainer c) => Align(c, -1, 2);

    private static IContainer Pad(IContainer c, float l, float t, float r, float b) =>
        c.Put(new Padding { L = l, T = t, R = r, B = b });

    public static IContainer Padding(this IContainer c, float value) => Pad(c, value, value, value, value);
    public static IContainer PaddingLeft(this IContainer c, float value) => Pad(c, value, 0, 0, 0);
    public static IContainer PaddingTop(this IContainer c, float value) => Pad(c, 0, value, 0, 0);
    public static IContainer PaddingRight(this IContainer c, float value) => Pad(c, 0, 0, value, 0);
    public static IContainer PaddingBottom(this IContainer c, float value) => Pad(c, 0, 0, 0, value);
    public static IContainer PaddingHorizontal(this IContainer c, float value) => Pad(c, value, 0, value, 0);
    public static IContainer PaddingVertical(this IContainer c, float value) => Pad(c, 0, value, 0, value);

    private static IContainer Edges(IContainer c, float l, float t, float r, float b) =>
        c.Put(new Border { L = l, T = t, R = r, B = b });

    public static IContainer Border(this IContainer c, float value) => Edges(c, value, value, value, value);
    public static IContainer BorderLeft(this IContainer c, float value) => Edges(c, value, 0, 0, 0);
    public static IContainer BorderTop(this IContainer c, float value) => Edges(c, 0, value, 0, 0);
    public static IContainer BorderRight(this IContainer c, float value) => Edges(c, 0, 0, value, 0);
    public static IContainer BorderBottom(this IContainer c, float value) => Edges(c, 0, 0, 0, value);

    public static IContainer Width(this IContainer c, float value) => c.Put(new Size { MinW = value, MaxW = value });
    /// <summary>
    /// The unit argument is ignored and the value is taken as points; QuestPDF converts it from the
    /// given unit.
    /// </summary>
    public static IContainer Height(this IContainer c, float value, Unit unit = Unit.Point) => c.Put(new Size { MinH = value, MaxH = value });
    public static IContainer MinHeight(this IContainer c, float value) => c.Put(new Size { MinH = value });
    public static IContainer MaxHeight(this IContainer c, float value) => c.Put(new Size { MaxH = value });

    public static IContainer ExtendHorizontal(this IContainer c) => c.Put(new ExtendHorizontal());
    public static IContainer ShowEntire(this IContainer c) => c.Put(new ShowEntire());
    public static IContainer ScaleToFit(this IContainer c) => c.Put(new ScaleToFit());
    public static IContainer Background(this IContainer c, string color) => c.Put(new Background(color));
    public static IContainer Hyperlink(this IContainer c, string url) => c.Put(new Hyperlink(url));

    public static IContainer DefaultTextStyle(this IContainer c, TextStyle style) => c.Put(new DefaultStyle(s => s.Merge(style)));
    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> style) => c.Put(new DefaultStyle(style));
}

public static class DocumentExtensions
{
    private sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = [];
    }

    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }

    /// <summary>Lays the document out on pages and writes it as a PDF file.</summary>
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        var container = new DocumentContainer();
        document.Compose(container);
        using var pdf = new PdfDocument();
        var c = new Ctx();
        foreach (var page in container.Pages)
        {
            foreach (var slot in new[] { page.HeaderSlot, page.FooterSlot, page.ContentSlot })
                slot.Prepare(page.Style(TextStyle.Default));
            Plan content;
            do
            {
                // Throws InvalidOperationException here; QuestPDF throws DocumentLayoutException
                // when layout passes this threshold.
                if (++c.PageNumber > Settings.DocumentLayoutExceptionThreshold)
                    throw new InvalidOperationException($"The document exceeds {Settings.DocumentLayoutExceptionThreshold} pages.");
                c.Page = pdf.AddPage();
                c.Page.Width = XUnit.FromPoint(page.PageSize.Width);
                c.Page.Height = XUnit.FromPoint(page.PageSize.Height);
                using var g = XGraphics.FromPdfPage(c.Page);
                c.G = g;
                float m = page.PageMargin, w = page.PageSize.Width - 2 * m, top = m, bottom = page.PageSize.Height - m;
                var header = page.HeaderSlot.Measure(c, w, bottom - top);
                if (header.Full) page.HeaderSlot.Do(c, m, top, w, header.H, true);
                page.HeaderSlot.Reset();
                top += header.H;
                var footer = page.FooterSlot.Measure(c, w, bottom - top);
                if (footer.Full) page.FooterSlot.Do(c, m, bottom - footer.H, w, footer.H, true);
                page.FooterSlot.Reset();
                bottom -= footer.H;
                content = page.ContentSlot.Measure(c, w, bottom - top);
                c.Force = content.K == 0;
                if (c.Force) content = page.ContentSlot.Measure(c, w, bottom - top);
                if (content.K == 0) throw new InvalidOperationException($"Content does not fit on page {c.PageNumber}.");
                page.ContentSlot.Do(c, m, top, w, bottom - top, true);
                c.Force = false;
            } while (!content.Full);
        }
        pdf.Save(filePath);
    }
}
