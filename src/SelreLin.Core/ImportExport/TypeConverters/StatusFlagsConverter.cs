/*
 * Turns a Remarks cell into FlagEntry records and back. The cell is an escaped list, and each item
 * is "Status|Reason", where Status names a StatusFlag member. StringUtility does the list escaping
 * in both directions.
 */
using Serilog;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.Types;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;

namespace SelreLin.Core.ImportExport.TypeConverters
{
    public class StatusFlagsConverter : DefaultTypeConverter
    {
        public override object? ConvertFromString(string? text, IReaderRow row, MemberMapData memberMapData)
        {
            // Blank cells give an empty array rather than null, so this converter never returns
            // null.
            if (text.IsNullOrWhiteSpace()) return Array.Empty<IntermediateCupData.FlagEntry>();
            var flags = new List<IntermediateCupData.FlagEntry>();
            foreach (var f in StringUtility.UnescapeList(text!))
            {
                try
                {
                    var splits = f.Split('|');
                    if (splits.Length == 0)
                    {
                        continue;
                    }
                    var status = splits[0];
                    var reason = "";
                    // Enum.Parse without ignoreCase is case-sensitive and throws on unknown names;
                    // the catch logs that item and skips it, so one bad entry does not drop the
                    // others.
                    var sf = (StatusFlag)Enum.Parse(typeof(StatusFlag), status);
                    if (splits.Length > 1)
                    {
                        // The reason is everything after the first bar, so for "S|a|b" the reason
                        // is "a|b".
                        reason = f.Substring(status.Length + 1);
                    }
                    flags.Add(new IntermediateCupData.FlagEntry(sf, reason));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Could not parse flags {FlagString}", f);
                }
            }
            return flags.ToArray();
        }

        public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
        {
            if (value is IntermediateCupData.FlagEntry[] f)
            {
                // Only entries whose Status passes IsAny are written; when none are left, the cell
                // is empty.
                var list = f.Where(x => x.Status.IsAny()).Select(x => $"{x.Status}|{x.Reason}".Trim()).ToList();
                if (list.Any())
                    return StringUtility.EscapeList(list.Cast<object>().ToArray());
            }
            return "";
        }
    }
}
