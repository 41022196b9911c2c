/*
 * Imports a small Latin-1, semicolon-separated file into an in-memory athlete list through
 * ConflictsResolver and checks how differences from stored values are settled. AthleteImporter
 * matches each record to an athlete by first and last name, adds unknown ones, and registers the
 * fields in a resolver group. It calls Resolve once after all records. The callback given to
 * Import decides whether the shown conflicts take the new values.
 */
using System.IO;
using System.Text;
using CsvHelper;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.Types;

namespace SelreLin.Tests.Core;

public class CsvImportTests
{
    private class Athlete
    {
        public string Firstname { get; set; } = "";
        public string Lastname { get; set; } = "";
        public string? Club { get; set; }
        public string? Nation { get; set; }
        public Gender Gender { get; set; }
    }

    // An importer as the app's importers are built: read the records, match the stored athlete, resolve the differences.
    private class AthleteImporter(List<Athlete> athletes, ConflictsResolver resolver) : ICsvImporter
    {
        public void Import(CsvReader reader)
        {
            foreach (var record in IntermediateDataCompetitor.Import(reader))
            {
                // Matching is exact on both names, and a row with a new name pair adds a new
                // athlete.
                var athlete = athletes.FirstOrDefault(x => x.Firstname == record.Firstname && x.Lastname == record.Lastname);
                if (athlete == null) athletes.Add(athlete = new Athlete { Firstname = record.Firstname, Lastname = record.Lastname });
                var group = resolver.Add(athlete, record.Firstname + " " + record.Lastname);
                group.AutoResolve("Club", () => athlete.Club, record.Club);
                group.AutoResolve("Nation", () => athlete.Nation, record.Nation);
                // The predicate marks Gender.None as empty, so a stored None is filled without a
                // conflict, as an empty club or nation is.
                group.AutoResolve("Gender", () => athlete.Gender, record.Gender, x => x == Gender.None);
            }
            // Resolve runs once, after all rows, so the callback sees every conflict together.
            resolver.Resolve();
        }
    }

    private static List<Athlete> Import(Func<IReadOnlyList<ConflictsResolver.Conflict>, bool> resolve)
    {
        var path = Path.GetTempFileName();
        try
        {
            // Latin-1 and semicolons are what FileConfiguration must detect, as the next asserts
            // check. The stored athlete already has a club that differs from the file's.
            File.WriteAllText(path, "First name;Last name;Club;Nation;Gender\nÅse;Østby;Ny klubb;NOR;K\nPer;Moen;;;M\n", Encoding.Latin1);
            var athletes = new List<Athlete> { new() { Firstname = "Åse", Lastname = "Østby", Club = "Gammel klubb" } };
            var configuration = new FileConfiguration(path);
            Assert.Equal(ValueDelimiter.Semicolon, configuration.ValueDelimiter);
            Assert.Equal(Encoding.Latin1.CodePage, configuration.Encoding.CodePage);

            ICsvImporter importer = new AthleteImporter(athletes, new ConflictsResolver(resolve));
            importer.Configure(configuration);
            using var sr = new StreamReader(path, configuration.Encoding);
            using var csv = new CsvReader(sr, configuration, false);
            importer.Import(csv);
            return athletes;
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ImportSniffsFileAndResolvesConflict()
    {
        IReadOnlyList<ConflictsResolver.Conflict>? shown = null;
        var athletes = Import(c => { shown = c; return true; });

        // Only the club differs from a stored value, so it is the one conflict shown; the empty
        // nation and gender are filled without being shown, K giving Female and M giving Male.
        var conflict = Assert.Single(shown!);
        Assert.Equal(("Club", "Gammel klubb", "Ny klubb"), (conflict.Field, conflict.OldValue, conflict.NewValue));
        var ase = athletes[0];
        Assert.Equal(("Ny klubb", "NOR", Gender.Female), (ase.Club, ase.Nation, ase.Gender));
        Assert.Equal(2, athletes.Count);
        Assert.Equal(Gender.Male, athletes[1].Gender);
    }

    [Fact]
    public void CancelledResolveKeepsStoredValueButFillsEmptyOnes()
    {
        // Refusing the conflicts keeps the stored club, yet the nation, which was empty, is still
        // filled.
        var athletes = Import(_ => false);

        Assert.Equal(("Gammel klubb", "NOR"), (athletes[0].Club, athletes[0].Nation));
    }
}
