using CsvHelper;
using SelreLin.Core.ImportExport;
using System.Linq;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The exporter to export hill gates.
    /// </summary>
    public class HillGatesExporter : ICsvExporter
    {
        private readonly int[] distances;

        /// <summary>
        /// Initializes a new instance of the <see cref="HillGatesExporter"/> class.
        /// </summary>
        /// <param name="distances">The distances to export.</param>
        public HillGatesExporter(int[] distances)
        {
            this.distances = distances;
        }

        /// <inheritdoc />
        public void Configure(FileConfiguration configuration)
        {
            // No header row is written. Each line is only a gate-pair label and a distance, in the
            // order fixed by the Index attributes.
            configuration.HasHeaderRecord = false;
        }

        /// <inheritdoc />
        public void Export(CsvWriter writer)
        {
            // Each distance labels the step between two consecutive gates. For example, distances
            // {5, 7} give the rows "1-2,5" and "2-3,7". An empty array writes no rows.
            writer.WriteRecords(distances
                .Select((x, i) => new IntermediateHillGate()
                {
                    Gates = $"{i + 1}-{i + 2}",
                    Distance = x,
                }));
        }
    }

    /// <summary>
    /// Represents an intermediate hill gate that is used when importing or exporting hill information.
    /// </summary>
    public class IntermediateHillGate
    {
        /// <summary>
        /// Gets or sets the gate.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Index(0)]
        public string Gates { get; set; }

        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Index(1)]
        public int Distance { get; set; }
    }
}
