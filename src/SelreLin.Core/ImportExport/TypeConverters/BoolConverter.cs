/*
 * Reads loosely written yes/no cells as booleans and writes them back as True or False, for CSV
 * columns mapped with this converter.
 */
using CsvHelper.TypeConversion;
using CsvHelper.Configuration;
using CsvHelper;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    public class BoolConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            // Lower-casing and trimming make " Yes " and "TRUE" match; null text stays null and
            // falls through to false, as does any other value.
            var txt = text?.ToLower().Trim();
            if (txt == "true" || txt == "yes" || txt == "y" || txt == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is bool b && b)
                return "True";
            else
                return "False";
        }
    }
}
