/*
 * Maps free-text gender cells to Gender and back, accepting several single-letter codes on input
 * and choosing the female letter on output from the configured culture's language.
 */
using CsvHelper.TypeConversion;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using Serilog;
using CsvHelper;
using CsvHelper.Configuration;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    public class GenderConverter : DefaultTypeConverter
    {
        public override object ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            if (!text.IsNullOrEmpty())
            {
                // Text is lower-cased but not trimmed, so " m" falls through to Gender.None, as do
                // empty and unknown values.
                var txt = text!.ToLower();
                if (txt == "m" || txt == "male")
                {
                    return Gender.Male;
                }
                else if (txt == "l" || txt == "w" || txt == "k" || txt == "female")
                {
                    return Gender.Female;
                }
            }
            return Gender.None;
        }

        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is Gender g)
            {
                // For culture language "nb" a female is written as K, otherwise as W; Male is
                // always M, and None or a non-Gender value writes an empty cell.
                var isNorwegian = row.Configuration.CultureInfo.TwoLetterISOLanguageName == "nb";
                if (g == Gender.Male)
                    return "M";
                else if (g == Gender.Female)
                {
                    if (isNorwegian)
                        return "K";
                    else
                        return "W";
                }
            }
            return "";
        }
    }
}
