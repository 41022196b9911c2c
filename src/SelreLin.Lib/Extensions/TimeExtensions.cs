/*
 * Conversions between DateTime, TimeSpan and TimeOnly, null-passing arithmetic, compact time text
 * for display, and age in whole years.
 */
using System.Globalization;

namespace SelreLin.Lib.Extensions;

public static class TimeExtensions
{
    public static TimeOnly ToTimeOnly(this DateTime time)
    {
        return TimeOnly.FromDateTime(time);
    }

    public static TimeOnly ToTimeOnly(this TimeSpan time)
    {
        // Only the time of day survives: 25 hours becomes 01:00.
        return new DateTime(time.Ticks).ToTimeOnly();
    }

    public static TimeOnly? AddNull(this TimeOnly time, TimeSpan? timeSpan)
    {
        return timeSpan == null ? null : time.Add(timeSpan.Value);
    }

    public static DateTime? SetTime(this DateTime date, TimeOnly? time)
    {
        return SetTime(date, time?.ToTimeSpan());
    }

    public static DateTime? SetTime(this DateTime date, TimeSpan? time)
    {
        // The date's own time of day is dropped before the span is added.
        var dateTime = date.Date;
        return time == null ? null : dateTime + time.Value;
    }

    public static string ToShortString(
        this TimeSpan time,
        bool useDeciSeconds = true,
        CultureInfo? cultureInfo = null)
    {
        // Under a minute with deciseconds, the seconds show alone, as in 7.3. Minutes give m:ss
        // and hours give h:mm:ss, each with a tenth appended when requested. Only the Hours and
        // Minutes components are read, so whole days do not appear.
        String template = useDeciSeconds ? @"%s" : @"m\:ss";

        if (time.Minutes > 0)
            template = @"m\:ss";

        if (time.Hours > 0)
            template = @"h\:mm\:ss";

        if (useDeciSeconds)
            template += @"\.f";

        return time.ToString(template, cultureInfo ?? CultureInfo.CurrentCulture);
    }

    public static string ToFullString(
        this TimeSpan time,
        bool useDeciSeconds = true,
        CultureInfo? cultureInfo = null)
    {
        string template = @"hh\:mm\:ss";

        if (useDeciSeconds)
            template += @"\.f";

        return time.ToString(template, cultureInfo ?? CultureInfo.CurrentCulture);
    }

    public static TimeSpan? SubtractNormalized(this TimeOnly? time1, TimeOnly? time0, int milliPrecision = 1)
    {
        if (milliPrecision is > 3 or < 0)
            throw new ArgumentException("Invalid precision", nameof(milliPrecision));

        if (time1 == null || time0 == null) return null;

        // TimeOnly subtraction wraps past midnight, so 00:01 minus 23:59 is two minutes.
        var difference = time1.Value - time0.Value;

        var factor = (int)Math.Pow(10, 3 - milliPrecision);

        // Integer division truncates to the requested millisecond digits. With precision 1 the
        // factor is 100, and 12,345 ms becomes 12,300 ms.
        return TimeSpan.FromMilliseconds((int)difference.TotalMilliseconds / factor * factor);
    }

    public static TimeSpan? SecondsToTimeSpan(this int? seconds)
    {
        return seconds == null ? null : TimeSpan.FromSeconds(seconds.Value);
    }

    public static int? GetAge(this DateTime? birthdate, DateTime? today)
    {
        if (birthdate == null || today == null) return null;

        var age = today.Value.Year - birthdate.Value.Year;
        // Subtracts one when today, shifted back by the year difference, is still before the
        // birthdate. Someone born in June and measured in May twenty years later is 19.
        if (birthdate > today.Value.AddYears(-age))
            age--;

        return age;
    }
}
