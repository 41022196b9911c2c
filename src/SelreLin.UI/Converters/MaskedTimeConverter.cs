/*
 * Shows a TimeSpan as invariant hh:mm:ss text, with one tenths digit when it has milliseconds, and
 * parses such text back. A mask with no digits typed gives null. A mask still holding a
 * Placeholder, or one failing both formats, gives Binding.DoNothing, which leaves the source
 * unchanged.
 */
using System.Globalization;
using System.Windows.Data;
using SelreLin.UI.Controls;

namespace SelreLin.UI.Converters;

/// <summary>
/// Converts a time (TimeSpan or its text) to the masked text "hh:mm:ss[.f]" and back; an incomplete mask gives null.
/// </summary>
public class MaskedTimeConverter : IValueConverter
{
    private static readonly string[] Formats = [@"hh\:mm\:ss\.f", @"hh\:mm\:ss"];

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        TimeSpan time => time.ToString(time.Milliseconds != 0 ? Formats[0] : Formats[1], CultureInfo.InvariantCulture),
        _ => value?.ToString()
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = (value as string)?.Trim() ?? "";
        if (text.All(c => c == MaskedTextBox.Placeholder || !char.IsDigit(c)))
            return null;
        if (text.Contains(MaskedTextBox.Placeholder)
            || !TimeSpan.TryParseExact(text, Formats, CultureInfo.InvariantCulture, out var time))
            return Binding.DoNothing;

        // A string target gets the trimmed text back instead of the TimeSpan.
        return targetType == typeof(string) ? text : time;
    }
}
