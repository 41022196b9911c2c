/*
 * Round-trip tests for the CSV importers and exporters, driven through Files, which writes and
 * reads temporary files. Each test either compares a snapshot string taken before export with one
 * taken after import, or changes data between export and import to see what the import puts back
 * and which conflicts reach the resolver.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class CsvImportExportTests
{
    [Fact]
    public void Competitors_ExportThenImport_GiveTheSameRows()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var anna = f.AddAthlete("Anna", 1).DataCompetitor;
        (anna.Club, anna.Nation, anna.FISCode, anna.Gender) = ("IL Tryving", "NOR", 1001, Gender.Female);
        f.AddAthlete("Bo", 2, f.AddClass("Junior"));
        // The snapshot joins every field the round trip must keep, in bib order, so one comparison
        // checks them all.
        string Rows() => string.Join("|", f.Competition.Competitors.OrderBy(x => x.Bib).Select(x =>
            $"{x.Bib} {x.Class?.Name} {x.Class?.Hill?.Name} {x.DataCompetitor.Fullname} {x.DataCompetitor.Club} {x.DataCompetitor.Nation} {x.DataCompetitor.FISCode} {x.DataCompetitor.Gender}"));
        var before = Rows();

        var path = files.Export(new CompetitorExporter(f.Competition));
        files.Import(new CompetitorImporter(f.Layer, f.Competition, false, Files.Resolver()), path);

        Assert.Equal(before, Rows());
        // Two athletes after import means the rows matched the existing athletes instead of adding
        // copies.
        Assert.Equal(2, f.Layer.DataCompetitors.Count());
    }

    [Fact]
    public void HillsAndCourses_ExportThenImport_GiveTheSameRows()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        // Optional factors and jury distance are set so the export has to carry them too.
        var big = f.Layer.AddHill(new Hill("HS140", 125, 1.8m, 140, 146.5m, gateFactor: 7.24m) { HeadFactor = 10.8m, TailFactor = 13.07m, JuryDistance = 137m });
        var course = f.Layer.AddCourse(new Course("5 km", 5000m, 40m, 30m, 150m));
        string Rows() => string.Join("|", f.Layer.Hills.OrderBy(x => x.Name).Select(h => $"{h.Name} {h.KPoint} {h.MeterValue} {h.HillSize} {h.HillRecord} {h.GateFactor} {h.HeadFactor} {h.TailFactor} {h.JuryDistance}")
            .Concat(f.Layer.Courses.Select(c => $"{c.Name} {c.Distance} {c.HeightDiff} {c.MaximumClimb} {c.TotalClimb}")));
        var before = Rows();

        var hills = files.Export(new HillExporter(f.Layer), "hills.csv");
        var courses = files.Export(new CourseExporter(f.Layer), "courses.csv");
        // Removing both entities first makes the import recreate them from the files.
        f.Layer.RemoveHill(big);
        f.Layer.RemoveCourse(course);
        files.Import(new HillImporter(f.Layer, Files.Resolver()), hills);
        files.Import(new CourseImporter(f.Layer, Files.Resolver()), courses);

        Assert.Equal(before, Rows());
    }

    [Fact]
    public void Athletes_ExportThenImport_AChangedValueGoesToTheResolver()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var anna = f.Layer.AddDataCompetitor(new DataCompetitor("Anna", "Berg", 1001) { Club = "New club", Nation = "NOR", Gender = Gender.Female });
        var bo = f.Layer.AddDataCompetitor(new DataCompetitor("Bo", "Lund", null) { Club = "IL Bo", Nation = "SWE", Birthdate = new DateTime(2008, 3, 4), Seed = 3, CombinedTag = "T17" });
        var path = files.Export(new DataCompetitorExporter(f.Layer, false));
        (anna.Club, anna.Nation) = ("Old club", null);
        f.Layer.RemoveDataCompetitor(bo);
        var shown = new List<ConflictsResolver.Conflict>();

        files.Import(new DataCompetitorImporter(f.Layer, false, Files.Resolver(shown)), path);

        // Only the club reaches the resolver, and the resolver takes the file's value.
        var conflict = Assert.Single(shown);
        Assert.Equal(("Old club", "New club"), (conflict.OldValue, conflict.NewValue));
        Assert.Equal(("New club", "NOR", Gender.Female), (anna.Club, anna.Nation, anna.Gender));
        // The removed athlete is recreated with every exported field.
        bo = Assert.Single(f.Layer.DataCompetitors, x => x.Lastname == "Lund");
        Assert.Equal(("IL Bo", "SWE", new DateTime(2008, 3, 4), 3, "T17"), (bo.Club, bo.Nation, bo.Birthdate, bo.Seed, bo.CombinedTag));
    }

    [Fact]
    public void SeedingFile_SetsTheSeeds_AthletesNotListedLoseTheirs()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var anna = f.Layer.AddDataCompetitor(new DataCompetitor("Anna", "Berg", null) { Seed = 5 });
        var bo = f.Layer.AddDataCompetitor(new DataCompetitor("Bo", "Lund", null) { Seed = 3 });

        // Only the first athlete is listed, with rank 2; the athlete left out loses the old seed
        // 3.
        files.Import(new SeedingImporter(f.Layer), files.Write("seeding.csv", "First name,Last name,Rank\nAnna,Berg,2\n"));

        Assert.Equal((2, null), (anna.Seed, bo.Seed));
    }

    [Fact]
    public void HillGates_ExportThenImport_GiveTheSameDistances()
    {
        using var files = new Files();
        var path = files.Export(new HillGatesExporter([101, 103, 106]));
        var importer = new HillGatesImporter();

        files.Import(importer, path);

        // Each row pairs a gate label with its distance, and the file has no header.
        Assert.Equal(["1-2,101", "2-3,103", "3-4,106"], File.ReadAllLines(path));
        Assert.Equal([101, 103, 106], importer.Distances);
    }
}
