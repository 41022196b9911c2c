/*
 * Reads a cross-country start list CSV and puts every row's competitor into the class given at
 * construction. For each row it finds or creates the data competitor and queues that person's
 * fields into the shared conflicts resolver. It then finds or adds the competition competitor and
 * overwrites its jumping points override, bib, lane and start time. All rows are handled inside
 * one AutoContext scope, and the resolver runs once after the last row, so the queued conflicts
 * cover the whole file.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ImportExport;
using CsvHelper;
using System.Linq;
using System.Globalization;
using CsvHelper.Configuration.Attributes;
using SelreLin.Lib;
using SelreLin.Core.Data;
using System;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ImportExport
{
    /// <summary>
    /// The importer to import cc lists in the Ewoxx format.
    /// </summary>
    public class EwoxxCcStartListImporter : ICsvImporter
    {
        private readonly CompetitionState state;
        private readonly Class cls;
        private readonly ConflictsResolver conflictsResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="EwoxxCcStartListImporter"/> class.
        /// </summary>
        /// <param name="state">The instance of the <see cref="CompetitionState"/>.</param>
        /// <param name="cls">The cc class to import to.</param>
        /// <param name="conflictsResolver">The instance of the <see cref="ConflictsResolver"/>.</param>
        public EwoxxCcStartListImporter(CompetitionState state, Class cls, ConflictsResolver conflictsResolver)
        {
            this.state = state;
            this.cls = cls;
            this.conflictsResolver = conflictsResolver;
        }

        /// <inheritdoc />
        public void Configure(FileConfiguration configuration)
        {
            configuration.SetCulture(CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public void Import(CsvReader reader)
        {
            // The context is disposed when Import returns, which is after Resolve has run.
            using var ac = new AutoContext(state.EntityLayer, true);

            // All rows are read into an array before any entity is touched.
            var entries = reader.GetRecords<Entry>().ToArray();

            foreach (var entry in entries)
            {
                var dataCompetitor = ImportDataCompetitor(entry);
                var competitor = state.EntityLayer.FindOrAddCompetitor(state.Competition, dataCompetitor, true, null, null, this.cls, null);

                // An optional column missing from the file sets its value to null here, which
                // clears any earlier value.
                competitor.JumpingPointsOverride = entry.PointsJp;
                competitor.CombinedBib = entry.BibCc;
                competitor.CombinedGate = entry.Lane;

                // The wave offset is minutes and seconds added to the class's actual start: 01:30
                // with a start of 10:00:00 gives 10:01:30. A missing or unparsable offset, or a
                // class without an actual start, leaves the start time null.
                if (TimeSpan.TryParseExact(entry.StartTimeWave, @"mm\:ss", CultureInfo.InvariantCulture, out var waveOffset))
                {
                    competitor.CombinedStartTime = this.cls.ActualStartTime?.Add(waveOffset);
                }
                else {
                    competitor.CombinedStartTime = null;
                }
            }

            conflictsResolver.Resolve();
        }

        private DataCompetitor ImportDataCompetitor(Entry entry)
        {
            // The title-cased last name is used for the lookup and for the plain Lastname, while
            // the FIS last name below keeps the file's spelling. Null names are passed as empty
            // strings.
            var lastname = entry.Lastname?.ToTitleCase();
            var dataCompetitor = state.EntityLayer.FindOrAddDataCompetitor(entry.Firstname ?? "", lastname ?? "", entry.Fiscode);

            // Each field is queued under a localized label. The FIS name entries carry a (FIS)
            // suffix to tell them apart from the plain names, which receive the same file values.
            var conflicts = conflictsResolver.Add(dataCompetitor, dataCompetitor.Fullname);
            conflicts.AutoResolve(R.FISCode.Get(), () => dataCompetitor.FISCode, entry.Fiscode);
            conflicts.AutoResolve(R.Lastname.Get(), () => dataCompetitor.Lastname, lastname);
            conflicts.AutoResolve(R.Firstname.Get(), () => dataCompetitor.Firstname, entry.Firstname);
            conflicts.AutoResolve(R.Firstname.Get() + " (FIS)", () => dataCompetitor.FisFirstname, entry.Firstname);
            conflicts.AutoResolve(R.Lastname.Get() + " (FIS)", () => dataCompetitor.FisLastname, entry.Lastname);
            conflicts.AutoResolve(R.Club.Get(), () => dataCompetitor.Club, entry.Club);
            conflicts.AutoResolve(R.Nation.Get(), () => dataCompetitor.Nation, entry.Nation);

            // A birthdate that is not in day.month.year form is never queued, so the stored date
            // is not offered for change.
            if (DateTime.TryParseExact(entry.Birthdate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var bd))
            {
                conflicts.AutoResolve(R.Birthdate.Get(), () => dataCompetitor.Birthdate, bd, x => x?.ToShortDateString());
            }

            return dataCompetitor;
        }

        /// <summary>
        /// Every column is optional, so a file lacking one leaves that property null instead of
        /// failing the read.
        /// </summary>
        private class Entry
        {
            [Name("fiscode")]
            [Optional]
            public int? Fiscode { get; set; }

            [Name("lastname")]
            [Optional]
            public string? Lastname { get; set; }

            [Name("firstname")]
            [Optional]
            public string? Firstname { get; set; }

            [Name("bd")]
            [Optional]
            public string? Birthdate { get; set; }

            [Name("club")]
            [Optional]
            public string? Club { get; set; }

            [Name("noc")]
            [Optional]
            public string? Nation { get; set; }

            [Name("jppoints")]
            [Optional]
            public decimal? PointsJp { get; set; }

            [Name("bibcc")]
            [Optional]
            public int? BibCc { get; set; }

            [Name("starttime")]
            [Optional]
            public string? StartTime { get; set; }

            [Name("starttime_wave")]
            [Optional]
            public string? StartTimeWave { get; set; }

            [Name("lane")]
            [Optional]
            public int? Lane { get; set; }
        }
    }
}
