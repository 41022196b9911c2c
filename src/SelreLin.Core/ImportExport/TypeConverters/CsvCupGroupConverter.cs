/*
 * CSV reader converter for CupGroup: text is first parsed as an enum name or number, ignoring
 * case, so "wc" gives WC; otherwise NCE, NCA, NCB and NCC, in any case, map to Elite, A, B and C,
 * and anything else, null included, gives None.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using SelreLin.Core.Data;

namespace SelreLin.Core.ImportExport.TypeConverters;

public class CsvCupGroupConverter : DefaultTypeConverter
{
    public override object ConvertFromString(
        string text, IReaderRow row, MemberMapData memberMapData)
    {
        if (Enum.TryParse(text, ignoreCase: true, out CupGroup result))
        {
            return result;
        }

        return text?.ToUpper() switch
        {
            "NCE" => CupGroup.Elite,
            "NCA" => CupGroup.A,
            "NCB" => CupGroup.B,
            "NCC" => CupGroup.C,
            _ => CupGroup.None
        };
    }
}
