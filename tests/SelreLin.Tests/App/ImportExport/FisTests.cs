/*
 * Tests the FIS importers, which create or update athletes and can create a competition, and the
 * FisXml export for ski jumping and Nordic combined. Each XML test builds results with the
 * fixture, writes a file, then reads it back with XDocument and flattens elements to strings for
 * comparison.
 */
using System.Xml.Linq;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class FisTests
{
    /// <summary>
    /// The column header of a FIS athletes list, shared by the import tests.
    /// </summary>
    private const string AthletesHeader = "Fiscode,Lastname,Firstname,Nationcode,Birthdate,Disciplinecode,Catcode,Racedate\n";

    [Fact]
    public void FisAthletesListCreatesAthletes_AFisPointsListUpdatesThem()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var forfang = f.Layer.AddDataCompetitor(new DataCompetitor("Johann André", "Forfang", 6003));
        var athletes = files.Write("athletes.csv", AthletesHeader + "6001,GRANERUD,Halvor Egner,NOR,29.05.1996,LH,WC,10.01.2026\n6002,KOBAYASHI,Ryoyu,JPN,08.11.1996,LH,WC,10.01.2026\n");

        // Gender comes from the importer rather than the file; false means no competition is
        // created.
        files.Import(new FisAthletesImporter(f.Layer, Files.Resolver(), Gender.Male, false), athletes);

        var halvor = Assert.Single(f.Layer.DataCompetitors, x => x.FISCode == 6001);
        // The last name is stored in title case and its upper-case form as FisLastname; the
        // birthdate is read day first.
        Assert.Equal(("Halvor Egner", "Granerud", "GRANERUD", "NOR", new DateTime(1996, 5, 29), Gender.Male),
            (halvor.Firstname, halvor.Lastname, halvor.FisLastname, halvor.Nation, halvor.Birthdate, halvor.Gender));

        // In a points list the upper-case words of Competitorname are the last name and the rest
        // is the first name.
        var points = files.Write("points.csv", "Fiscode,Competitorname,Nationcode\n6003,FORFANG Johann Andre,NOR\n9999,NOBODY Known,AUT\n");
        files.Import(new FisNamesImporter(f.Layer, Files.Resolver()), points);

        Assert.Equal(("Johann Andre", "FORFANG", "NOR"), (forfang.FisFirstname, forfang.FisLastname, forfang.Nation));
        // Two athletes created from the list plus the existing one; code 9999 matches no one and
        // adds nobody.
        Assert.Equal(3, f.Layer.DataCompetitors.Count());
    }

    [Fact]
    public void FisAthletesListCanCreateTheCompetition()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual);
        using var files = new Files();
        var athletes = files.Write("athletes.csv", AthletesHeader + "7001,LUNDBY,Maren,NOR,07.09.1994,LH,WC,11.01.2026\n7002,PINKELNIG,Eva,AUT,27.05.1988,LH,WC,11.01.2026\n");
        var importer = new FisAthletesImporter(f.Layer, Files.Resolver(), Gender.Female, true);

        files.Import(importer, athletes);

        var competition = f.Layer.Competitions.Single(x => x.Id == importer.ImportedCompetitionId);
        // The name joins Catcode and Disciplinecode, and the date comes from Racedate.
        Assert.Equal(("WC LH", new DateTime(2026, 1, 11), CompetitionType.Individual), (competition.Name, competition.StartTime, competition.Type));
        Assert.Equal(["Lundby", "Pinkelnig"], competition.Classes.Single().Competitors.Select(x => x.DataCompetitor.Lastname).Order());
        Assert.Equal(3, competition.Rounds.Count);
    }

    [Fact]
    public void FisXml_WritesRanksAndPoints_AClassWithoutResultsIsAnError()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
        using var files = new Files();
        f.Class.ClassRounds.Single().BaseGate = 10;
        f.Round(0).StartTime = new DateTime(2026, 1, 10, 11, 0, 0);
        decimal[] style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];
        var a = f.AddAthlete("Anna", 1);
        var b = f.AddAthlete("Bea", 2);
        var c = f.AddAthlete("Cecilie", 3);
        a.DataCompetitor.FISCode = 1001;
        // 95 m at base gate gives 70 + 53.5 = 123.5; the next jump, 90 m, gives 60 + 53.5 = 113.5.
        SetJump(a, 0, 95m, style, gate: 10);
        SetJump(b, 0, 90m, style, gate: 10);
        // A disqualified athlete goes to JP_notranked with a DSQ status, not to the ranking.
        c.Jumps.Single().Status = StatusFlag.DSQ;
        var settings = new FisXmlSettings
        {
            Sector = FisSector.JP, Gender = FisRaceGender.W, Season = 2026, Codex = 1234, Nation = "NOR", Category = "FIS", Discipline = "NH",
            Type = FisType.Official, Hill = FisHill.NH, Plastic = YesNo.No,
        };

        var xml = new FisXml(f.Compute, settings, f.Class);
        xml.Build();
        xml.Export(files.Path("fis.xml"));

        Assert.DoesNotContain(xml.Messages, x => x.Level == FisXml.LogLevel.Error);
        var doc = XDocument.Load(files.Path("fis.xml"));
        Assert.Equal("1234", doc.Root!.Element("Raceheader")!.Element("Codex")!.Value);
        // The second athlete has no FIS code, so its Fiscode element is empty, which gives the
        // double space.
        Assert.Equal(["1 Anna 1001 123.5 95.0", "2 Bea  113.5 90.0"], doc.Descendants("JP_ranked").Select(x =>
            $"{x.Element("Rank")!.Value} {x.Element("Competitor")!.Element("Firstname")!.Value} {x.Element("Competitor")!.Element("Fiscode")!.Value} " +
            $"{x.Element("JP_result")!.Element("Pointsdescend")!.Value} {x.Descendants("Distance").Single().Value}"));
        Assert.Equal("DSQ", doc.Descendants("JP_notranked").Single().Attribute("Status")!.Value);

        // A class with no results logs an error in Build, and Export then throws.
        var empty = new FisXml(f.Compute, settings, f.AddClass("Empty"));
        empty.Build();
        Assert.Contains(empty.Messages, x => x.Level == FisXml.LogLevel.Error);
        Assert.Throws<FisXml.FisXmlException>(() => empty.Export(files.Path("empty.xml")));
    }

    [Fact]
    public void FisXml_NordicCombined_RanksByTheCrossCountryFinish()
    {
        using var f = CompetitionFixture.Combined();
        using var files = new Files();
        var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m));
        var (a, b) = (starters[0], starters[1]);
        (a.CombinedFinishTime, b.CombinedFinishTime) = (new TimeOnly(10, 25, 0), new TimeOnly(10, 24, 50));
        var settings = new FisXmlSettings { Sector = FisSector.NK, Season = 2026, Codex = 2001, Nation = "NOR", Category = "COC", Discipline = "GUN" };

        new FisXml(f.Compute, settings, f.Class).Export(files.Path("nk.xml"));

        // The later jump starter finishes 10 s earlier and ranks first. The result columns are
        // time, time behind, jump points and jump rank: 65.0 and 70.0 points from 92.5 and 95 m.
        Assert.Equal(["1 2 00:24:50.0 0.0 65.0 2", "2 1 00:25:00.0 10.0 70.0 1"], XDocument.Load(files.Path("nk.xml")).Descendants("NK_ranked").Select(x =>
            $"{x.Element("Rank")!.Value} {x.Element("Bib")!.Value} " + string.Join(" ", x.Element("NK_result")!.Elements().Select(e => e.Value))));
    }
}
