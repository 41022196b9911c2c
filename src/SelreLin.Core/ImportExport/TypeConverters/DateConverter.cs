/*
 * Converts CSV date cells: it parses invariant-culture dates, falls back to a bare year, and
 * writes ISO yyyy-MM-dd.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System.Globalization;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    public class DateConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            // Integer text that is not a date is taken as a year clamped to 1900..9999, so 1850
            // gives 1 Jan 1900; any other text yields null.
            if (int.TryParse(text, out var i))
            {
                return new DateTime(Math.Min(9999, Math.Max(1900, i)), 1, 1);
            }
            return null;
        }

        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) => ((DateTime?)value)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
    }
}
