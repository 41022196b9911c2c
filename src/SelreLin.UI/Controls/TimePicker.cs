/*
 * Time-of-day up/down controls: TimePicker reads typed text against FormatString with looser
 * fallbacks and steps by Interval; MinuteTimePicker only changes those two defaults to "mm:ss" and
 * one second.
 */
using System.Globalization;
using System.Windows;

namespace SelreLin.UI.Controls;

/// <summary>
/// Up/down control for a time of day; spinning steps by Interval.
/// </summary>
public class TimePicker : ValueUpDown<TimeOnly>
{
    public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(nameof(Interval),
        typeof(TimeSpan), typeof(TimePicker), new PropertyMetadata(TimeSpan.FromMinutes(1)));

    static TimePicker()
    {
        FormatStringProperty.OverrideMetadata(typeof(TimePicker), new PropertyMetadata("HH:mm:ss"));
    }

    public TimeSpan Interval
    {
        get => (TimeSpan)GetValue(IntervalProperty);
        set => SetValue(IntervalProperty, value);
    }

    protected override TimeOnly? FromText(string text)
    {
        // The second try drops the minute padding, so with "HH:mm:ss" the text "12:5:00" still
        // parses; the last try falls back to any culture time format, and null means none matched.
        if (TimeOnly.TryParseExact(text, FormatString, CultureInfo.CurrentCulture, DateTimeStyles.None, out var time)
            || TimeOnly.TryParseExact(text, FormatString?.Replace("mm", "m"), CultureInfo.CurrentCulture, DateTimeStyles.None, out time)
            || TimeOnly.TryParse(text, CultureInfo.CurrentCulture, out time))
            return time;
        return null;
    }

    /// <summary>
    /// TimeOnly.Add wraps past midnight, so 23:59:30 plus one minute gives 00:00:30; an empty value
    /// starts from 00:00.
    /// </summary>
    protected override TimeOnly? DoIncrement(TimeOnly? value) => (value ?? TimeOnly.MinValue).Add(Interval);

    /// <summary>
    /// Stepping back from 00:00:00 by one minute wraps to 23:59:00.
    /// </summary>
    protected override TimeOnly? DoDecrement(TimeOnly? value) => (value ?? TimeOnly.MinValue).Add(-Interval);
}

/// <summary>
/// Time picker for minutes and seconds ("mm:ss"), stepping by seconds.
/// </summary>
public class MinuteTimePicker : TimePicker
{
    static MinuteTimePicker()
    {
        FormatStringProperty.OverrideMetadata(typeof(MinuteTimePicker), new PropertyMetadata("mm:ss"));
        IntervalProperty.OverrideMetadata(typeof(MinuteTimePicker), new PropertyMetadata(TimeSpan.FromSeconds(1)));
    }
}
