/*
 * Converts decimal cells with the culture of the reader's or writer's configuration, turning blank
 * or unparsable text into null instead of failing the row.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System.Globalization;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    public class DecimalConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (decimal.TryParse(text, NumberStyles.Number, row.Configuration.CultureInfo, out decimal d))
            {
                return d;
            }
            return null;
        }

        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is decimal d)
                return d.ToString("G29", row.Configuration.CultureInfo);
            return "";
        }
    }
}
