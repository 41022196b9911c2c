/*
 * Writes and reads seeding lists as CSV with FIS code, name and rank columns, sharing one class
 * map registered by type. Export writes the header explicitly and then the competitors sorted
 * ascending by Seed; import returns every row in file order.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.Core.ImportExport.Types;

using System.Collections.Generic;
using System.Linq;

namespace SelreLin.Core.ImportExport
{
    public static class Seeding
    {
        public sealed class IntermediateSeedingMap : ClassMap<IntermediateSeedingData>
        {
            public IntermediateSeedingMap()
            {
                Map(m => m.FISCode).Name("FIS code").Optional();
                Map(m => m.Firstname).Name("First name");
                Map(m => m.Lastname).Name("Last name");
                // Seed is written and read under the Rank header, and FIS code is the only column
                // that may be absent.
                Map(m => m.Seed).Name("Rank");
            }
        }

        public static void Export(CsvWriter writer, IEnumerable<IntermediateSeedingData> competitors)
        {
            writer.Context.RegisterClassMap<IntermediateSeedingMap>();

            // write header
            writer.WriteHeader<IntermediateSeedingData>();
            writer.NextRecord();

            writer.WriteRecords(competitors.OrderBy(x => x.Seed));
        }

        public static IntermediateSeedingData[] Import(CsvReader reader)
        {
            reader.Context.RegisterClassMap<IntermediateSeedingMap>();
            return reader.GetRecords<IntermediateSeedingData>().ToArray();
        }
    }
}
