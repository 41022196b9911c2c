/*
 * Tests the cross-country part of combined events. Starters get staggered Gundersen start times
 * from their jumps, finish times come from files or are set directly, and results are read from
 * f.Compute after Recompute. The exporters find view models through EntityRepository.Instance, so
 * export and import runs sit inside Files.Repository, which clears the instance on dispose.
 * Settings flags change Settings.Default, which the collection shares.
 */
using SelreLin.App.ImportExport;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.Servers;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class CrossCountryTests
{
    [Fact]
    public void FinishTimesFile_FeedsTheComputedResults()
    {
        using var f = CompetitionFixture.Combined();
        using var files = new Files();
        // Jumps of 95 and 92.5 m give 70 and 65 points; the exported rows show that 5-point gap as
        // a 20-second start gap, from 10:00:00 and 10:00:20.
        var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m));
        var (a, b) = (starters[0], starters[1]);
        (a.CombinedBib, b.CombinedBib) = (1, 2);
        string[] exported;
        using (Files.Repository(f.Layer, f.Compute))
        {
            // Finish rows are matched to athletes by CombinedBib, which is why the bibs are set
            // first.
            files.Import(new CrossCountryImporter(f.Competition, importFinishTimes: true), files.Write("finish.csv", "Bib,Finish\n1,10:25:00.0\n2,10:24:50.0\n"));
            // Recompute after the import so ranks and run times use the new finish times.
            f.Recompute();
            exported = File.ReadAllLines(files.Export(new CrossCountryExporter(f.Competition)));
        }

        Assert.Equal((new TimeOnly(10, 25), new TimeOnly(10, 24, 50)), (a.CombinedFinishTime, b.CombinedFinishTime));
        // Total time counts from the first start, 10:00:00: A 25:00 and B 24:50, so B ranks first.
        Assert.Equal(new int?[] { 2, 1 }, new[] { a, b }.Select(x => f.Compute[x].CcTotalTimeRank));
        // exported[1..] skips the header. The row columns are start offset, start time, finish
        // time and run time, and B's run is 10:24:50 - 10:00:20 = 24:30.
        Assert.Equal(["1,,,,A Test,A,Test,,Men K90,,00:00:00,10:00:00,10:25:00.0,00:25:00.0", "2,,,,B Test,B,Test,,Men K90,,00:00:20,10:00:20,10:24:50.0,00:24:30.0"], exported[1..]);
    }

    [Fact]
    public void PhotoFinishDeadHeat_GivesTheLaterAthleteTheEarlierFinish()
    {
        using var f = CompetitionFixture.Combined();
        Settings.Default.EnablePhotoFinish = true;
        var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m));
        var (a, b) = (starters[0], starters[1]);
        (a.CombinedFinishTime, b.CombinedFinishTime) = (new TimeOnly(10, 25, 0, 0), new TimeOnly(10, 25, 0, 100));
        (a.PhotoFinishOrder, b.PhotoFinishOrder) = (1, 1);
        f.Recompute();

        Assert.Equal(f.Compute[a].TotalTime, f.Compute[b].TotalTime);
        // B is given A's finish of 10:25:00, minus B's start of 10:00:20, which makes 24:40.
        Assert.Equal(TimeSpan.FromMinutes(25) - TimeSpan.FromSeconds(20), f.Compute[b].RunTime);
    }

    [Fact]
    public void JumpingPointsOverride_CountsInTheTotalView()
    {
        using var f = CompetitionFixture.Combined();
        Settings.Default.EnableJumpingPointsOverride = true;
        var a = f.AddAthlete("A", 1, combined: true);
        // The override replaces the 70 points that the 95 m jump would give.
        a.JumpingPointsOverride = 120.5m;
        SetJump(a, 0, 95m);
        f.Recompute();

        Assert.Equal(120.5m, f.Compute[a.Jumps.Single()].TotalPoints);
    }

    [Fact]
    public void EwoxxStartList_SetsTheCcEntries_EwoxxResultsHoldTheRanks()
    {
        using var f = CompetitionFixture.Combined();
        using var files = new Files();
        var state = ServerStates.Create(f);
        // starttime_wave is an offset from the 10:00 first start; jppoints, bibcc and lane fill
        // the override, CombinedBib and CombinedGate.
        var list = files.Write("ewoxx.csv", "fiscode,lastname,firstname,bd,club,noc,jppoints,bibcc,starttime_wave,lane\n" +
            "6001,GRANERUD,Halvor,29.05.1996,IL Tryving,NOR,120.5,1,00:00,1\n6002,RIIBER,Jarl Magnus,15.10.1997,IL Heming,NOR,110,2,00:40,2\n");

        files.Import(new EwoxxCcStartListImporter(state, f.Class, Files.Resolver()), list);

        var halvor = f.Competition.Competitors.Single(x => x.DataCompetitor!.FISCode == 6001);
        var jarl = f.Competition.Competitors.Single(x => x.DataCompetitor!.FISCode == 6002);
        // The upper-case last name from the file is stored in title case.
        Assert.Equal(("Granerud", 120.5m, 1, 1, new TimeOnly(10, 0)), (halvor.DataCompetitor!.Lastname, halvor.JumpingPointsOverride, halvor.CombinedBib, halvor.CombinedGate, halvor.CombinedStartTime));
        Assert.Equal(new TimeOnly(10, 0, 40), jarl.CombinedStartTime);

        SetJump(halvor, 0, 95m);
        SetJump(jarl, 0, 92.5m);
        (halvor.CombinedFinishTime, jarl.CombinedFinishTime) = (new TimeOnly(10, 25, 10), new TimeOnly(10, 25, 5));
        f.Recompute();
        string[] lines;
        using (Files.Repository(f.Layer, f.Compute))
            lines = File.ReadAllLines(files.Export(new EwoxxCcResultsExporter(state)));
        // The file uses semicolons and upper-case last names. Rows are in rank order: 10:25:05 -
        // 10:00:40 = 24:25 run and 24:45 total, against 25:10 for both of the first athlete's
        // times.
        Assert.Equal(["fiscode;lastname;firstname;bd;club;noc;class;bibjp;bibcc;rankcc;totaltime;totalrank;time;starttime;finishtime;photofinish;status;reason",
            "6002;RIIBER;Jarl Magnus;15.10.1997;IL Heming;NOR;Men K90;;2;1;00:24:45.0;1;00:24:25.0;10:00:40;10:25:05.0;;;",
            "6001;GRANERUD;Halvor;29.05.1996;IL Tryving;NOR;Men K90;;1;2;00:25:10.0;2;00:25:10.0;10:00:00;10:25:10.0;;;"], lines);
    }

    [Fact]
    public void EtimingAndElittimingFiles_HoldTheStartList()
    {
        using var f = CompetitionFixture.Combined();
        using var files = new Files();
        var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m));
        var (a, b) = (starters[0], starters[1]);
        (a.CombinedBib, a.CombinedTag, a.CombinedGate, b.CombinedBib, b.CombinedGate) = (1, "T1", 1, 2, 2);
        var state = ServerStates.Create(f);
        f.Recompute();

        using (Files.Repository(f.Layer, f.Compute))
        {
            // Etiming rows hold names, class, bib, tag and start time.
            Assert.Equal(["A,Test,Men K90,,,,1,T1,10:00:00,", "B,Test,Men K90,,,,2,,10:00:20,"], File.ReadAllLines(files.Export(new EtimingExporter(state), "e.csv")));
            // Elittiming rows add the start offset and the gate set on each athlete.
            Assert.Equal(["A,Test,,Men K90,1,10:00:00,10:00:00,00:00:00,1", "B,Test,,Men K90,2,10:00:20,10:00:20,00:00:20,2"],
                File.ReadAllLines(files.Export(new ElittimingExporter(state), "elit.csv")));
        }
    }
}
