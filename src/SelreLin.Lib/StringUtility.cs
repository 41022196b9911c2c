/*
 * Joins values into one space-separated line and splits such a line back into items, using quotes
 * to keep empty items and items that hold spaces intact.
 */
using System.Globalization;
using System.Text;

namespace SelreLin.Lib;

/// <summary>Whitespace-separated lists; items that are empty or hold whitespace, quotes or backslashes are quoted.</summary>
public static class StringUtility
{
    public static string EscapeList(params object?[] items)
        => string.Join(' ', items.Select(x => Escape(Convert.ToString(x, CultureInfo.InvariantCulture) ?? "")));

    /// <summary>
    /// An item is quoted when it is empty or contains whitespace, a quote or a backslash, and inner
    /// backslashes and quotes get a backslash; for example, `a b` becomes `"a b"` and the empty
    /// string becomes `""`.
    /// </summary>
    private static string Escape(string s)
        => s.Length > 0 && !s.Any(c => char.IsWhiteSpace(c) || c is '"' or '\\')
            ? s
            : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    public static string[] UnescapeList(string text)
    {
        var items = new List<string>();
        var current = new StringBuilder();
        bool inItem = false, quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                // Inside quotes, a backslash takes the next character literally; a backslash that
                // ends the text is kept as it is.
                if (c == '\\' && i + 1 < text.Length) current.Append(text[++i]);
                else if (c == '"') quoted = false;
                else current.Append(c);
            }
            else if (char.IsWhiteSpace(c))
            {
                if (inItem) items.Add(current.ToString());
                current.Clear();
                inItem = false;
            }
            else
            {
                // A quote also starts an item, so `""` gives an empty item; `x"y z"` gives the
                // single item `xy z`.
                inItem = true;
                if (c == '"') quoted = true;
                else current.Append(c);
            }
        }
        if (inItem) items.Add(current.ToString());
        return items.ToArray();
    }
}
