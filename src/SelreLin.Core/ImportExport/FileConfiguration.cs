/*
 * Builds a CsvHelper configuration from a given delimiter and encoding, or by reading the whole
 * file. When reading, it sniffs the encoding from the byte order mark or a strict UTF-8 trial,
 * then picks the delimiter by counting in the first line.
 */
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper.Configuration;

namespace SelreLin.Core.ImportExport;

/// <summary>CsvHelper configuration for one file: delimiter and encoding given, or sniffed from the file.</summary>
public record FileConfiguration : CsvConfiguration
{
    public FileConfiguration(ValueDelimiter delimiter, Encoding encoding) : base(CultureInfo.CurrentCulture)
    {
        ValueDelimiter = delimiter;
        Delimiter = ToDelimiter(delimiter);
        Encoding = encoding;
    }

    public FileConfiguration(string fileName) : this(ValueDelimiter.Comma, Encoding.UTF8)
    {
        var bytes = File.ReadAllBytes(fileName);
        Encoding = SniffEncoding(bytes);
        // Splitting on '\n' leaves a trailing '\r' in CRLF files, but that character matches none
        // of the delimiters.
        var firstLine = Encoding.GetString(bytes).Split('\n')[0];
        var counts = new[] { ValueDelimiter.Tab, ValueDelimiter.Semicolon, ValueDelimiter.Comma }
            .Select(d => (d, n: firstLine.Count(c => c == ToDelimiter(d)[0])));
        // MaxBy keeps the first maximum, so ties go to tab, then semicolon, then comma. For
        // example, "a;b,c" counts 0, 1, 1 and picks semicolon.
        var best = counts.MaxBy(x => x.n);
        // A first line with no delimiter keeps the comma.
        if (best.n > 0)
        {
            ValueDelimiter = best.d;
            Delimiter = ToDelimiter(best.d);
        }
    }

    public ValueDelimiter ValueDelimiter { get; }

    public void SetCulture(CultureInfo culture) => CultureInfo = culture;

    private static string ToDelimiter(ValueDelimiter delimiter) => delimiter switch
    {
        ValueDelimiter.Tab => "\t",
        ValueDelimiter.Semicolon => ";",
        _ => ",",
    };

    private static Encoding SniffEncoding(byte[] bytes)
    {
        if (bytes is [0xEF, 0xBB, 0xBF, ..]) return Encoding.UTF8;
        if (bytes is [0xFF, 0xFE, ..]) return Encoding.Unicode;
        if (bytes is [0xFE, 0xFF, ..]) return Encoding.BigEndianUnicode;
        try
        {
            // throwOnInvalidBytes makes invalid UTF-8 throw instead of being replaced, and such
            // files fall back to Latin-1.
            new UTF8Encoding(false, true).GetString(bytes);
            return Encoding.UTF8;
        }
        catch (DecoderFallbackException)
        {
            return Encoding.Latin1;
        }
    }
}
