/*
 * Tests two import paths that run in the xunit collection "KModels database", so they do not run
 * in parallel with other tests in that collection. The first imports a SportsAdmin XML entry list
 * into a new competition. The second exports a competition to KXML and loads it back as a separate
 * copy. After each import, a fresh EntityLayer reads what was stored, not what the importer held
 * in memory.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class SportsAdminKxmlTests
{
    /// <summary>
    /// The entry holds one class with two entries. The second entry has status Avmeldt and the test
    /// expects one competitor, so that entry is not imported. tag1 and tag2 are expected to become
    /// a hill named K 90 with K-point 90.
    /// </summary>
    private const string SportsAdminXml = """
        <SingleEntries>
          <Competition name="Hopprenn" startDate="2026-01-10" startTime="1100">
            <OrganizerName>IL Test</OrganizerName>
            <Place>Granåsen</Place>
            <CompetitionType>Kretsrenn</CompetitionType>
            <Functionaries>
              <Functionary name="Kari Dommer" role="Dommer A" orgName="IL Test" />
              <Functionary name="Per Leder" role="Renndirektør" orgName="IL Test" />
            </Functionaries>
          </Competition>
          <Entry tag1="K" tag2="90">
            <EntryClass shortName="15 år" sex="Male" ageFrom="15" ageTo="15" />
            <SingleEntry>
              <Competitor>
                <Person clubName="IL Test" sex="M" nationality="Norge"><PersonId value="1" /><Name><Given>Ola</Given><Family>Nordmann</Family></Name><BirthDate day="1" month="2" year="2011" /></Person>
                <License value="J" />
              </Competitor>
            </SingleEntry>
            <SingleEntry status="Avmeldt">
              <Competitor><Person><PersonId value="2" /><Name><Given>Per</Given><Family>Avmeldt</Family></Name></Person></Competitor>
            </SingleEntry>
          </Entry>
        </SingleEntries>
        """;

    [Fact]
    public void SportsAdminFile_CreatesACompetitionWithClassesCompetitorsAndOfficials()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();

        // The import returns the ids of the competitions it created, and exactly one is expected.
        var ids = SportsAdmin.Import(files.Write("sa.xml", SportsAdminXml), Files.Resolver(), () => false);

        using var layer = new EntityLayer(false);
        var competition = layer.Competitions.Single(x => x.Id == Assert.Single(ids));
        // startDate and startTime 1100 combine into one start at 11:00 on that day. OrganizerName
        // becomes Club, and the competition type is expected as Individual.
        Assert.Equal(("Hopprenn", "IL Test", "Granåsen", new DateTime(2026, 1, 10, 11, 0, 0), CompetitionType.Individual),
            (competition.Name, competition.Club, competition.Place, competition.StartTime, competition.Type));
        var cls = Assert.Single(competition.Classes);
        Assert.EndsWith("15 år", cls.Name);
        Assert.Equal(("K 90", 90), (cls.Hill!.Name, cls.Hill.KPoint));
        var ola = Assert.Single(competition.Competitors);
        // The nationality, given as a country name, is expected as the code NOR. The BirthDate
        // parts become one DateTime, and License value J becomes HasLicense true.
        Assert.Equal(("Ola Nordmann", "IL Test", "NOR", new DateTime(2011, 2, 1), true),
            (ola.DataCompetitor!.Fullname, ola.DataCompetitor.Club, ola.DataCompetitor.Nation, ola.DataCompetitor.Birthdate, ola.HasLicense));
        // Three rounds are expected, although the file names none.
        Assert.Equal(3, competition.Rounds.Count);
        // Each functionary is stored as name and club joined by a comma. The judge fills JudgeA,
        // while the other role goes to Person1 with its role text in Designation1.
        Assert.Equal(("Kari Dommer, IL Test", "Per Leder, IL Test", "Renndirektør"), (cls.HillInfo!.JudgeA, cls.HillInfo.Person1, cls.HillInfo.Designation1));
        // The stored functionary list keeps the judge role as the letter A alone, next to the
        // unchanged second role.
        Assert.Equal(["A", "Renndirektør"], SportsAdmin.LoadImportedFunctionaries(competition)!.Select(x => x.Role));
    }

    /// <summary>KXML needs the Windows desktop: KxmlExporter stamps WinForms' Application.ProductVersion, KxmlImporter scans the types of every loaded assembly (WPF-based ones too).</summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            // Setting Skip in the constructor makes xunit report every test marked with this
            // attribute as skipped, not failed, off Windows.
            if (!OperatingSystem.IsWindows())
                Skip = "needs System.Windows.Forms and PresentationFramework";
        }
    }

    [WindowsFact]
    public void Kxml_ExportThenImport_ReproducesTheCompetition()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
        using var files = new Files();
        // The first athlete gets a FIS code, a distance and a DSQ status, so these values must
        // survive the round trip. The second athlete goes into a second class.
        var anna = f.AddAthlete("Anna", 4);
        (anna.DataCompetitor!.FISCode, anna.Jumps!.Single().Distance, anna.Jumps.Single().Status) = (1001, 95.5m, StatusFlag.DSQ);
        f.AddAthlete("Bea", 5, f.AddClass("Junior"));
        // Saving first makes the database hold the same state as the fixture before the export.
        f.Layer.SaveChanges();
        // Rows flattens each competitor, ordered by bib, into bib, class, hill, name, FIS code and
        // each jump's round, distance and status. One string comparison then covers the whole
        // competition.
        string Rows(Competition c) => string.Join("|", c.Competitors.OrderBy(x => x.Bib).Select(x =>
            $"{x.Bib} {x.Class?.Name} {x.Class?.Hill?.Name} {x.DataCompetitor?.Fullname} {x.DataCompetitor?.FISCode} " +
            string.Join(",", x.Jumps!.Select(j => $"{j.Round.Name} {j.Distance} {j.Status}"))));
        var before = Rows(f.Competition);

        new KxmlExporter().Export(f.Competition, files.Path("cup.kxml"));
        var id = new KxmlImporter().Load(files.Path("cup.kxml"));

        using var layer = new EntityLayer(false);
        var copy = layer.Competitions.Single(x => x.Id == id);
        // The import creates a new competition rather than overwriting the source.
        Assert.NotEqual(f.Competition.Id, copy.Id);
        Assert.Equal((f.Competition.Name, before), (copy.Name, Rows(copy)));
        // One hill and two data competitors are expected after the import, so it must reuse the
        // existing hill and athletes instead of adding copies.
        Assert.Single(layer.Hills);
        Assert.Equal(2, layer.DataCompetitors.Count());
    }
}
