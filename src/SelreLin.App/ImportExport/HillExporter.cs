using CsvHelper;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ImportExport;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The exporter to export hill parameters.
    /// </summary>
    public class HillExporter : ICsvExporter
    {
        /// <summary>
        /// The layer is only stored here, so the exported hills reflect its contents at the time
        /// Export runs, not at construction.
        /// </summary>
        private readonly EntityLayer entityLayer;

        /// <summary>
        /// Initializes a new instance of the <see cref="HillExporter"/> class.
        /// </summary>
        /// <param name="entityLayer">The instance of the <see cref="EntityLayer"/>.</param>
        public HillExporter(EntityLayer entityLayer)
        {
            this.entityLayer = entityLayer;
        }

        /// <inheritdoc />
        public void Export(CsvWriter writer)
        {
            // The records are collected into a list before anything is written. An empty hill set
            // writes only what WriteRecords emits for zero records.
            var records = new List<IntermediateHill>();

            // Rows are sorted by hill name, so the output order does not depend on storage order.
            // A hill with a null name sorts first.
            foreach (var h in entityLayer.Hills.OrderBy(x => x.Name))
            {
                records.Add(new IntermediateHill(h));
            }

            // Headings come from the Name attributes on IntermediateHill, so renaming one changes
            // the CSV heading. Every column except Name is Optional, so a file that lacks them can
            // still be read into this type. Null values are written as empty fields.
            writer.WriteRecords(records);
        }
    }

    /// <summary>
    /// Represents an intermediate hill that is used when importing or exporting hill information.
    /// </summary>
    public class IntermediateHill
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntermediateHill"/> class.
        /// </summary>
        /// <param name="hill">The instance of the <see cref="Hill"/>.</param>
        public IntermediateHill(Hill hill)
        {
            // Every exported field is copied one to one from the entity. A field added to both
            // Hill and this class must also be copied here, or it is exported empty.
            this.Name = hill.Name;
            this.KPoint = hill.KPoint;
            this.MeterValue = hill.MeterValue;
            this.HillSize = hill.HillSize;
            this.HillRecord = hill.HillRecord;
            this.GateFactor = hill.GateFactor;
            this.HeadFactor = hill.HeadFactor;
            this.TailFactor = hill.TailFactor;
            this.JuryDistance = hill.JuryDistance;
            // Gates is copied as text without being parsed, so its format is whatever the hill
            // stores.
            this.Gates = hill.Gates;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntermediateHill"/> class.
        /// </summary>
        public IntermediateHill()
        {
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the K-point.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("K-point")]
        [CsvHelper.Configuration.Attributes.Optional]
        public int? KPoint { get; set; }

        /// <summary>
        /// Gets or sets the meter value.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Meter value")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? MeterValue { get; set; }

        /// <summary>
        /// Gets or sets the nominal hill size.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Hill size")]
        [CsvHelper.Configuration.Attributes.Optional]
        public int? HillSize { get; set; }

        /// <summary>
        /// Gets or sets the hill record.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Hill record")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? HillRecord { get; set; }

        /// <summary>
        /// Gets or sets the gate factor.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Gate factor")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? GateFactor { get; set; }

        /// <summary>
        /// Gets or sets the head factor.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Head factor")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? HeadFactor { get; set; }

        /// <summary>
        /// Gets or sets the tail factor.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Tail factor")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? TailFactor { get; set; }
        /// <summary>
        /// Gets or sets the jury distance.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Jury distance")]
        [CsvHelper.Configuration.Attributes.Optional]
        [CsvHelper.Configuration.Attributes.TypeConverter(typeof(SelreLin.Core.ImportExport.TypeConverters.DecimalConverter))]
        public decimal? JuryDistance { get; set; }

        /// <summary>
        /// Gets or sets the calculation gates.
        /// </summary>
        [CsvHelper.Configuration.Attributes.Name("Gates")]
        [CsvHelper.Configuration.Attributes.Optional]
        public string? Gates { get; set; }
    }
}
