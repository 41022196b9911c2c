/*
 * Collects jump distances from a headerless CSV into Distances, looking only at the first two
 * fields of each row.
 */
using CsvHelper;
using SelreLin.Core.ImportExport;
using System.Collections.Generic;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The importer to import hill gates.
    /// </summary>
    public class HillGatesImporter : ICsvImporter
    {
        /// <summary>
        /// Gets the list of distances.
        /// </summary>
        public List<int> Distances { get; } = new List<int>();

        /// <inheritdoc />
        public void Configure(FileConfiguration configuration)
        {
            configuration.HasHeaderRecord = false;
        }

        /// <inheritdoc />
        public void Import(CsvReader reader)
        {
            // Each of the first two fields that parses as a decimal is truncated to int and
            // appended, and the others are skipped. A row written by the gates exporter, such as
            // 1-2 and 95, adds only 95, and 98.7 would add 98.
            while (reader.Read())
            {
                for (int i = 0; i < 2; i++)
                {
                    if (reader.TryGetField(i, out decimal cellValue))
                    {
                        Distances.Add((int)cellValue);
                    }
                }
            }
        }
    }
}
