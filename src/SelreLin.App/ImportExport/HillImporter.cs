/*
 * Reads hill parameter rows into the entity layer, finding or creating one hill per row. Every
 * imported value is queued into the conflicts resolver, which runs once after all rows, inside one
 * AutoContext scope.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using CsvHelper;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The importer to import jump hill parameters.
    /// </summary>
    public class HillImporter : ICsvImporter
    {
        private readonly EntityLayer entityLayer;
        private readonly ConflictsResolver conflictsResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="HillImporter"/> class.
        /// </summary>
        /// <param name="entityLayer">The instance of the <see cref="EntityLayer"/>.</param>
        /// <param name="conflictsResolver">The instance of the <see cref="ConflictsResolver"/>.</param>
        public HillImporter(EntityLayer entityLayer, ConflictsResolver conflictsResolver)
        {
            this.entityLayer = entityLayer;
            this.conflictsResolver = conflictsResolver;
        }

        /// <inheritdoc />
        public void Import(CsvReader reader)
        {
            using var ac = new AutoContext(this.entityLayer, true);

            foreach (var imp in reader.GetRecords<IntermediateHill>())
            {
                // A missing K-point or meter value is passed as 0 for the lookup, while the
                // entries queued below still receive the nulls from the file.
                var hill = this.entityLayer.FindOrAddHill(imp.Name, imp.KPoint ?? 0, imp.MeterValue ?? 0, imp.HillSize);
                // When no hill comes back, the row is skipped and nothing is queued for it.
                if (hill != null)
                {
                    // A hill without a name is grouped under an empty label.
                    var cg = this.conflictsResolver.Add(hill, hill.Name ?? "");
                    cg.AutoResolve(R.KPoint.Get(), () => hill.KPoint, imp.KPoint);
                    cg.AutoResolve(R.Meter.Get(), () => hill.MeterValue, imp.MeterValue);
                    cg.AutoResolve(R.HillSize.Get(), () => hill.HillSize, imp.HillSize);
                    cg.AutoResolve(R.HillRecord.Get(), () => hill.HillRecord, imp.HillRecord);
                    cg.AutoResolve(R.F1.Get(), () => hill.GateFactor, imp.GateFactor);
                    cg.AutoResolve(R.F2.Get(), () => hill.HeadFactor, imp.HeadFactor);
                    cg.AutoResolve(R.F3.Get(), () => hill.TailFactor, imp.TailFactor);
                    cg.AutoResolve(R.JuryDistance.Get(), () => hill.JuryDistance, imp.JuryDistance);
                    // The last argument turns any gates value into an empty string, unlike the
                    // other entries, which pass no such function.
                    cg.AutoResolve(R.HillGates.Get(), () => hill.Gates, imp.Gates, _ => string.Empty);
                }
            }

            // Resolve runs only after every row is queued, and still inside the AutoContext scope.
            this.conflictsResolver.Resolve();
        }
    }
}
