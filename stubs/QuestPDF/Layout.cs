// Stands in for the QuestPDF library (not served here): the element tree and its page layout.
// Each element answers Do(..., draw: false) with the space it needs (Wrap: nothing fits, Partial: the
// rest goes on the next page, Full); Do(..., draw: true) draws that part and moves past it.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Elements.Table;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal readonly record struct Plan(float W, float H, int K)
{
    public static readonly Plan Wrap = new(0, 0, 0);
    public bool Full => K == 2;
}

/// <summary>
/// Drawing goes through PdfSharp's XGraphics and PdfPage in this stub, while QuestPDF draws on its
/// own Skia-based canvas.
/// </summary>
internal sealed class Ctx
{
    public const float Eps = 0.01f;
    public XGraphics G = null!;
    public PdfPage Page = null!;
    public int PageNumber;
    public bool Force;

    public static XColor Color(string? c)
    {
        if (string.IsNullOrEmpty(c)) return XColors.Black;
        var v = Convert.ToUInt32(c.TrimStart('#'), 16);
        return c.Length > 7 ? XColor.FromArgb((int)v) : XColor.FromArgb(255, (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
    }
}

internal abstract class Element
{
    protected virtual IEnumerable<Element> Kids => [];
    internal virtual void Prepare(TextStyle style) { foreach (var k in Kids) k.Prepare(style); }
    internal virtual void Reset() { foreach (var k in Kids) k.Reset(); }
    internal abstract Plan Do(Ctx c, float x, float y, float w, float h, bool draw);
    internal Plan Measure(Ctx c, float w, float h) => Do(c, 0, 0, w, h, false);
}

/// <summary>A container holding at most one child; the wrappers below add one effect each.</summary>
internal class Slot : Element, ITableCellContainer
{
    public Element? Child;
    public int Span = 1;
    protected override IEnumerable<Element> Kids => Child == null ? [] : [Child];
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw) =>
        Child?.Do(c, x, y, w, h, draw) ?? new Plan(0, 0, 2);
}

internal sealed class Padding : Slot
{
    public float L, T, R, B;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        if (h - T - B < -Ctx.Eps) return Plan.Wrap;
        var p = base.Do(c, x + L, y + T, Math.Max(0, w - L - R), Math.Max(0, h - T - B), draw);
        return p.K == 0 ? p : new Plan(p.W + L + R, p.H + T + B, p.K);
    }
}

internal sealed class Size : Slot
{
    public float? MinW, MaxW, MinH, MaxH;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        if (MinH > h + Ctx.Eps) return Plan.Wrap;
        float aw = Math.Min(w, MaxW ?? w), ah = Math.Min(h, MaxH ?? h);
        var p = base.Do(c, x, y, aw, ah, draw);
        return p.K == 0 ? p : new Plan(Math.Max(p.W, Math.Min(MinW ?? 0, aw)), Math.Max(p.H, MinH ?? 0), p.K);
    }
}

internal sealed class Align : Slot
{
    public int Horizontal, Vertical; // 0 start, 1 centre, 2 end, -1 not set
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var p = base.Do(c, x, y, w, h, false);
        if (p.K == 0 || !draw) return p;
        float dx = Horizontal == 1 ? (w - p.W) / 2 : Horizontal == 2 ? w - p.W : 0;
        float dy = Vertical == 1 ? (h - p.H) / 2 : Vertical == 2 ? h - p.H : 0;
        return base.Do(c, x + dx, y + dy, Horizontal < 0 ? w : p.W, Vertical < 0 ? h : p.H, true);
    }
}

internal sealed class ExtendHorizontal : Slot
{
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var p = base.Do(c, x, y, w, h, draw);
        return p.K == 0 ? p : p with { W = w };
    }
}

internal sealed class Background(string color) : Slot
{
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var col = Ctx.Color(color);
        if (draw && col.A > 0) c.G.DrawRectangle(new XSolidBrush(col), x, y, w, h);
        return base.Do(c, x, y, w, h, draw);
    }
}

/// <summary>
/// Draws every side in black with no colour setting in this stub, unlike QuestPDF, whose borders
/// take a colour.
/// </summary>
internal sealed class Border : Slot
{
    public float L, T, R, B;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var p = base.Do(c, x, y, w, h, draw);
        if (!draw) return p;
        void Line(float t, float x1, float y1, float x2, float y2)
        {
            if (t > 0) c.G.DrawLine(new XPen(XColors.Black, t), x1, y1, x2, y2);
        }
        Line(L, x, y, x, y + h);
        Line(R, x + w, y, x + w, y + h);
        Line(T, x, y, x + w, y);
        Line(B, x, y + h, x + w, y + h);
        return p;
    }
}

internal sealed class ShowEntire : Slot
{
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var p = base.Do(c, x, y, w, h, false);
        if (p.K == 1 && !c.Force) return Plan.Wrap;
        return draw ? base.Do(c, x, y, w, h, true) : p;
    }
}

internal sealed class ScaleToFit : Slot
{
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        float s = 1;
        var p = base.Do(c, x, y, w, h, false);
        while (!p.Full && s > 0.2f)
        {
            s *= 0.9f;
            p = base.Do(c, x, y, w / s, h / s, false);
        }
        if (draw && p.K > 0)
        {
            var state = c.G.Save();
            c.G.TranslateTransform(x, y);
            c.G.ScaleTransform(s);
            base.Do(c, 0, 0, w / s, h / s, true);
            c.G.Restore(state);
        }
        return new Plan(p.W * s, p.H * s, p.K);
    }
}

internal sealed class Hyperlink(string url) : Slot
{
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var p = base.Do(c, x, y, w, h, draw);
        if (draw && p.K > 0)
            c.Page.AddWebLink(new PdfRectangle(c.G.Transformer.WorldToDefaultPage(new XRect(x, y, w, h))), url);
        return p;
    }
}

internal sealed class DefaultStyle(Func<TextStyle, TextStyle> style) : Slot
{
    internal override void Prepare(TextStyle s) => base.Prepare(style(s));
}

internal sealed class PageBreak : Element
{
    private bool _done;
    internal override void Reset() => _done = false;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        if (_done) return new Plan(0, 0, 2);
        _done = draw;
        return new Plan(0, 0, 1);
    }
}

/// <summary>
/// Draws only a horizontal line across the given width in this stub; QuestPDF also has vertical
/// lines.
/// </summary>
internal sealed class Line(float thickness) : Element, ILine
{
    public string? Color;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        if (thickness > h + Ctx.Eps) return Plan.Wrap;
        if (draw) c.G.DrawLine(new XPen(Ctx.Color(Color), thickness), x, y + thickness / 2, x + w, y + thickness / 2);
        return new Plan(w, thickness, 2);
    }
}

internal sealed class Image(byte[] data) : Element
{
    private XImage? _image;
    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        _image ??= XImage.FromStream(new MemoryStream(data));
        var s = (float)Math.Min(w / _image.PointWidth, h / _image.PointHeight);
        if (s <= 0) return Plan.Wrap;
        float iw = (float)_image.PointWidth * s, ih = (float)_image.PointHeight * s;
        if (draw) c.G.DrawImage(_image, x, y, iw, ih);
        return new Plan(iw, ih, 2);
    }
}

/// <summary>Items stacked top to bottom; the page ends after the first item that does not fit whole.</summary>
internal sealed class Column : Element
{
    public readonly List<Slot> Items = [];
    private int _first;
    protected override IEnumerable<Element> Kids => Items;
    internal override void Reset() { _first = 0; base.Reset(); }

    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        float used = 0, width = 0;
        int start = _first, k = 2;
        for (var i = start; i < Items.Count; i++)
        {
            var p = Items[i].Measure(c, w, h - used);
            if (p.K == 0)
            {
                k = i == start ? 0 : 1;
                break;
            }
            if (draw)
            {
                Items[i].Do(c, x, y + used, w, p.Full ? p.H : h - used, true);
                if (p.Full) _first = i + 1;
            }
            used += p.H;
            width = Math.Max(width, p.W);
            if (!p.Full)
            {
                k = 1;
                break;
            }
        }
        return k == 0 ? Plan.Wrap : new Plan(width, used, k);
    }
}

/// <summary>Items side by side: constant widths, auto widths (their content), relative shares of the rest.</summary>
internal sealed class Row : Element
{
    public readonly List<(int Kind, float Size, Slot Slot)> Items = []; // kind 0 relative, 1 auto, 2 constant
    public float Spacing;
    private bool[] _done = [];
    protected override IEnumerable<Element> Kids => Items.Select(i => i.Slot);
    internal override void Reset() { _done = []; base.Reset(); }

    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        if (_done.Length != Items.Count) _done = new bool[Items.Count];
        var free = w - Spacing * Math.Max(0, Items.Count - 1) - Items.Where(i => i.Kind == 2).Sum(i => i.Size);
        var widths = Items.Select((item, i) => item.Kind == 2 ? item.Size
            : item.Kind == 1 && !_done[i] ? item.Slot.Measure(c, Math.Max(0, free), h).W : 0).ToArray();
        free -= widths.Where((_, i) => Items[i].Kind == 1).Sum();
        var relative = Items.Where(i => i.Kind == 0).Sum(i => i.Size);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == 0) widths[i] = Math.Max(0, free) * Items[i].Size / relative;

        var plans = Items.Select((item, i) => _done[i] ? new Plan(0, 0, 2) : item.Slot.Measure(c, widths[i], h)).ToArray();
        if (plans.Any(p => p.K == 0)) return Plan.Wrap;
        var result = new Plan(widths.Sum() + Spacing * Math.Max(0, Items.Count - 1),
            plans.Max(p => p.H), plans.Min(p => p.K));
        if (draw)
        {
            var ix = x;
            for (var i = 0; i < Items.Count; i++)
            {
                if (!_done[i]) Items[i].Slot.Do(c, ix, y, widths[i], result.Full ? result.H : h, true);
                _done[i] |= plans[i].Full;
                ix += widths[i] + Spacing;
            }
        }
        return result;
    }
}

/// <summary>Cells placed left to right in rows over the defined columns; a row moves to the next page whole.</summary>
internal sealed class Table : Element
{
    /// <summary>
    /// This stub has no header or footer rows, unlike QuestPDF, whose table repeats its header and
    /// footer on each page.
    /// </summary>
    public readonly List<(bool Constant, float Size)> Columns = [];
    public readonly List<Slot> Cells = [];
    private List<List<(Slot Cell, int Col)>>? _rows;
    private readonly HashSet<Slot> _done = [];
    private int _first;
    protected override IEnumerable<Element> Kids => Cells;
    internal override void Reset() { _first = 0; _done.Clear(); base.Reset(); }

    /// <summary>
    /// Places cells in order by column span alone; QuestPDF's table also takes row spans and
    /// explicit row and column positions for a cell, which this stub does not have.
    /// </summary>
    private List<List<(Slot Cell, int Col)>> Rows()
    {
        if (_rows != null) return _rows;
        _rows = [];
        var col = Columns.Count;
        foreach (var cell in Cells)
        {
            if (col + cell.Span > Columns.Count)
            {
                _rows.Add([]);
                col = 0;
            }
            _rows[^1].Add((cell, col));
            col += cell.Span;
        }
        return _rows;
    }

    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var free = w - Columns.Where(i => i.Constant).Sum(i => i.Size);
        var relative = Columns.Where(i => !i.Constant).Sum(i => i.Size);
        var widths = Columns.Select(i => i.Constant ? i.Size : Math.Max(0, free) * i.Size / relative).ToArray();
        var lefts = widths.Select((_, i) => widths.Take(i).Sum()).ToArray();
        float CellWidth(Slot cell, int col) => widths.Skip(col).Take(cell.Span).Sum();

        var rows = Rows();
        float used = 0;
        for (var r = _first; r < rows.Count; r++)
        {
            var plans = rows[r].Select(e => _done.Contains(e.Cell) ? new Plan(0, 0, 2) : e.Cell.Measure(c, CellWidth(e.Cell, e.Col), h - used)).ToList();
            var wrap = plans.Any(p => p.K == 0);
            var full = plans.All(p => p.Full);
            if (wrap || (!full && r > _first))
                return r == _first ? Plan.Wrap : new Plan(w, used, 1);
            var rh = plans.Count == 0 ? 0 : plans.Max(p => p.H);
            if (draw)
            {
                for (var i = 0; i < rows[r].Count; i++)
                {
                    var (cell, col) = rows[r][i];
                    if (!_done.Contains(cell)) cell.Do(c, x + lefts[col], y + used, CellWidth(cell, col), full ? rh : h - used, true);
                    if (plans[i].Full) _done.Add(cell);
                }
                if (full) _first = r + 1;
            }
            used += rh;
            if (!full) return new Plan(w, used, 1);
        }
        return new Plan(w, used, 2);
    }
}

/// <summary>A block (Before) repeated on top of its content on every page the content runs over.</summary>
internal sealed class Decoration : Element
{
    /// <summary>
    /// Only a Before block in this stub; QuestPDF's Decoration also has an After block repeated
    /// below the content on each page.
    /// </summary>
    public readonly Slot Before = new(), Content = new();
    protected override IEnumerable<Element> Kids => [Before, Content];

    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var b = Before.Measure(c, w, h);
        if (!b.Full) return Plan.Wrap;
        var p = Content.Measure(c, w, h - b.H);
        if (p.K == 0) return Plan.Wrap;
        if (draw)
        {
            Before.Do(c, x, y, w, b.H, true);
            Before.Reset();
            Content.Do(c, x, y + b.H, w, p.Full ? p.H : h - b.H, true);
        }
        return new Plan(Math.Max(b.W, p.W), b.H + p.H, p.K);
    }
}
