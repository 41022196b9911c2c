// Stands in for the QuestPDF library (not served here): text wrapping and fonts (DejaVu Sans on Linux, Segoe UI on Windows).
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal sealed class Span
{
    public string? Text;
    public bool PageNumber;
    public TextStyle Style = TextStyle.Default, Resolved = TextStyle.Default;
}

internal sealed class Text : Element
{
    private sealed record Run(float X, string S, XFont Font, XBrush Brush);
    private sealed class TextLine(float h, float ascent)
    {
        public readonly List<Run> Runs = [];
        public float W, H = h, Ascent = ascent;
    }

    public readonly List<Span> Spans = [];
    private int _first;
    private (float W, int Page, List<TextLine> Lines)? _cache;

    internal override void Prepare(TextStyle style)
    {
        foreach (var s in Spans) s.Resolved = style.Merge(s.Style);
    }

    internal override void Reset() => _first = 0;

    private List<TextLine> Layout(Ctx c, float w)
    {
        if (Settings.EnableCaching && _cache is { } k && k.W == w && k.Page == c.PageNumber) return k.Lines;
        var lines = new List<TextLine>();
        TextLine? line = null;
        float x = 0;
        foreach (var span in Spans)
        {
            var st = span.Resolved;
            var font = Fonts.Get(st);
            var brush = new XSolidBrush(Ctx.Color(st.Color));
            var fh = (float)font.GetHeight();
            var lh = fh * (st.LineHeight ?? 1);
            var ascent = (float)(font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm) + (lh - fh) / 2;
            void NewLine()
            {
                lines.Add(line = new TextLine(lh, ascent));
                x = 0;
            }
            var parts = (span.PageNumber ? c.PageNumber.ToString() : span.Text ?? "").Split('\n');
            for (var i = 0; i < parts.Length; i++)
            {
                if (i > 0) NewLine();
                foreach (var word in Regex.Split(parts[i], "(?<= )"))
                {
                    if (word.Length == 0) continue;
                    var ww = (float)c.G.MeasureString(word.TrimEnd(), font).Width;
                    if (line == null || (x + ww > w + Ctx.Eps && line.Runs.Count > 0)) NewLine();
                    line!.Runs.Add(new Run(x, word, font, brush));
                    line.W = x + ww;
                    line.H = Math.Max(line.H, lh);
                    line.Ascent = Math.Max(line.Ascent, ascent);
                    x += (float)c.G.MeasureString(word, font).Width;
                }
            }
        }
        _cache = (w, c.PageNumber, lines);
        return lines;
    }

    internal override Plan Do(Ctx c, float x, float y, float w, float h, bool draw)
    {
        var lines = Layout(c, w);
        float used = 0, width = 0;
        var i = _first;
        for (; i < lines.Count && used + lines[i].H <= h + Ctx.Eps; i++)
        {
            if (draw)
                foreach (var r in lines[i].Runs)
                    c.G.DrawString(r.S, r.Font, r.Brush, x + r.X, y + used + lines[i].Ascent);
            used += lines[i].H;
            width = Math.Max(width, lines[i].W);
        }
        if (i == _first && i < lines.Count) return Plan.Wrap;
        if (draw) _first = i;
        return new Plan(width, used, i == lines.Count ? 2 : 1);
    }
}

internal static class Fonts
{
    private static readonly Dictionary<(float, bool, bool), XFont> Cache = [];

    internal static XFont Get(TextStyle s)
    {
        lock (Cache)
        {
            GlobalFontSettings.FontResolver ??= new FontResolver();
            // The font is keyed only on size, bold and italic, and is always the family named
            // Sans, which the resolver below reads from fixed system font files. QuestPDF instead
            // uses the font family set in the text style.
            var key = (s.Size ?? 12, s.Bold == true, s.Italic == true);
            if (!Cache.TryGetValue(key, out var font))
                Cache[key] = font = new XFont("Sans", key.Item1,
                    (key.Item2 ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (key.Item3 ? XFontStyleEx.Italic : XFontStyleEx.Regular));
            return font;
        }
    }

    private sealed class FontResolver : IFontResolver
    {
        private static readonly string[] Files = OperatingSystem.IsWindows()
            ? [.. new[] { "segoeui.ttf", "segoeuib.ttf", "segoeuii.ttf", "segoeuiz.ttf" }
                .Select(f => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), f))]
            : [.. new[] { "DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf" }
                .Select(f => Path.Combine("/usr/share/fonts/truetype/dejavu", f))];

        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new($"sans{(isBold ? 1 : 0) + (isItalic ? 2 : 0)}");

        public byte[]? GetFont(string faceName) => File.ReadAllBytes(Files[faceName[^1] - '0']);
    }
}
