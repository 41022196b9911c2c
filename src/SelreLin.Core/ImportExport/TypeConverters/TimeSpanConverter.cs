/*
 * Provides CsvHelper converters for clock-style time cells. Two of them parse exact TimeSpan text
 * with whole or tenth seconds, and two parse TimeOnly from a list of loose formats. Every reader
 * returns null for text it cannot match rather than throwing. Every writer uses invariant culture
 * and writes an empty cell for a value of the wrong type.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System.Globalization;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    /// <summary>
    /// TimeSpan - format "hh:mm:ss", a value not matching exactly gives null
    /// </summary>
    public class TimeSpanConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            if (TimeSpan.TryParseExact(text, "hh\\:mm\\:ss", CultureInfo.InvariantCulture, out var timeOnly))
            {
                return timeOnly;
            }
            return null;
        }

        /// <summary>
        /// hh is the hours component only, so days are not written: a span of 26 hours becomes
        /// 02:00:00.
        /// </summary>
        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) => value is TimeSpan ts ? ts.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture) : "";
    }

    /// <summary>
    /// TimeSpan - format "hh\:mm\:ss(\.f)?", a value not matching exactly gives null
    /// </summary>
    public class DeciTimeSpanConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            // Whole seconds are tried first, then one fractional digit, so 00:01:02.5 reads as
            // 62.5 seconds; two fractional digits match neither format and give null.
            if (TimeSpan.TryParseExact(text, "hh\\:mm\\:ss", CultureInfo.InvariantCulture, out var timeOnly))
            {
                return timeOnly;
            }
            else if (TimeSpan.TryParseExact(text, "hh\\:mm\\:ss\\.f", CultureInfo.InvariantCulture, out var deciSec))
            {
                return deciSec;
            }
            return null;
        }

        /// <summary>
        /// Always writes one tenths digit, so 62 seconds becomes 00:01:02.0.
        /// </summary>
        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) => value is TimeSpan ts ? ts.ToString(@"hh\:mm\:ss\.f", CultureInfo.InvariantCulture) : "";
    }

    /// <summary>
    /// TimeOnly converter for csv. 
    /// </summary>
    public class TimeOnlyConverter : DefaultTypeConverter
    {
        /// <summary>
        /// For reading input of TimeOnly type, more relaxed than other types as order is less critical
        /// </summary>
        readonly string[] _timeFormats = { // 0-5
                                              "H:m:s", "H.m.s", "H/m/s", "H:m", "H.m", "H/m",
                                              // fff
                                              "H:m:s.f", "H.m.s.f", "H/m/s.f", "H:m.f", "H.m.f", "H/m.f",
                                              "H:m:s.ff", "H.m.s.ff", "H/m/s.ff", "H:m.ff", "H.m.ff", "H/m.ff",
                                              "H:m:s.fff", "H.m.s.fff", "H/m/s.fff", "H:m.fff", "H.m.fff", "H/m.fff",
        };

        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            // Any listed format may match. Separators are colon, dot or slash, seconds are
            // optional, and up to three fraction digits may follow, so 7.5 reads as 07:05:00.
            if (TimeOnly.TryParseExact(text, _timeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var readTime))
            {
                return readTime;
            }
            return null;
        }
        /// <summary>
        /// Fractions of a second are not written.
        /// </summary>
        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) => value is TimeOnly t ? t.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : "";
    }

    public class MilliTimeOnlyConverter : TimeOnlyConverter
    {
        /// <summary>
        /// Reading is inherited; writing adds the tenths digit, so 07:05:03.25 becomes 07:05:03.2.
        /// </summary>
        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) => value is TimeOnly t ? t.ToString("HH:mm:ss.f", CultureInfo.InvariantCulture) : "";
    }
}
