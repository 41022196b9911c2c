/*
 * Tests three exporters against written text files. They cover the start clock file for a
 * Gundersen combined start, the cup data CSV with points by rank, and the CSV results file cut to
 * a chosen number of ranked competitors. Each test sets jumps through a CompetitionFixture,
 * recomputes results and compares the written lines exactly, line endings included.
 */
using SelreLin.App.ImportExport;
using SelreLin.App.Reporting;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.ImportExport;

[Collection("KModels database")]
public class TimingCupFilesTests
{
    [Fact]
    public void StartClockFile_HoldsBibStartTimeAndLane_OneFilePerLaneWhenSplit()
    {
        using var f = new CompetitionFixture(CompetitionType.Combined, CombinedFormat.Gundersen, rounds: 1);
        using var files = new Files();
        (int Bib, TimeOnly? Start, int? Gate)[] entries = [(2, new TimeOnly(12, 0, 30), 2), (1, new TimeOnly(12, 0, 0), 1), (3, new TimeOnly(12, 1, 0), null)];
        foreach (var (bib, start, gate) in entries)
        {
            var c = f.AddAthlete($"A{bib}", bib, combined: true);
            (c.CombinedBib, c.CombinedStartTime, c.CombinedGate) = (bib, start, gate);
        }
        f.Recompute();
        // The exporter takes the computed competitor views, not the entities.
        var competitors = f.Compute[f.Competition.Competitors];

        // With split false the argument is a file path. With split true it is a directory that
        // receives one file per lane.
        new StartClockExporter(competitors, false).Export(files.Path("start.txt"));
        var lanes = Directory.CreateDirectory(files.Path("lanes")).FullName;
        new StartClockExporter(competitors, true).Export(lanes);

        // Each line holds the bib right-aligned to four characters, the start time, the lane and a
        // trailing semicolon, and ends in CRLF.
        Assert.Equal("   1;12:00:00;1;\r\n   2;12:00:30;2;\r\n", File.ReadAllText(files.Path("start.txt")));
        // File names are ordered so that lane 1's file is compared first. Each lane file holds
        // only its own starter.
        Assert.Equal(["   1;12:00:00;1;\r\n", "   2;12:00:30;2;\r\n"], Directory.GetFiles(lanes).Order().Select(File.ReadAllText));
    }

    [Fact]
    public void CupDataFile_HoldsTheCompetitionAndCupPointsByRank()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
        using var files = new Files();
        f.Class.CupGroup = CupGroup.A;
        f.Class.ClassRounds.Single().BaseGate = 10;
        f.Competition.StartTime = new DateTime(2026, 1, 10);
        decimal[] style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];
        SetJump(f.AddAthlete("Anna", 1), 0, 90m, style, gate: 10);
        SetJump(f.AddAthlete("Bea", 2), 0, 95m, style, gate: 10);
        f.AddAthlete("Cecilie", 3).Jumps!.Single().Status = StatusFlag.DNS;
        // The result round is set to the last round before recomputing, as CompetitionState does.
        f.Compute.SetResultRoundLast(f.Competition.Rounds); // as CompetitionState has it
        f.Recompute();

        var lines = File.ReadAllLines(files.Export(new CupDataExporter(f.Compute, false, false)));

        Assert.StartsWith("Test,", lines[0]);
        // With equal style and gate, the 95 m jump beats the 90 m jump, so it gets 100 points and
        // second place gets 80. The DNS entry gets 0 points and the remark DNS followed by a bar.
        Assert.Equal(["FIS code,First name,Last name,Date of birth,Gender,Club,District,Team,Nation,Group,Points,Remarks",
            ",Bea,Test,,,,,,,A,100,", ",Anna,Test,,,,,,,A,80,", ",Cecilie,Test,,,,,,,A,0,DNS|"], lines[1..]);
    }

    [Fact]
    public void CsvResultsFile_HoldsTheRankedUpToTheChosenNumber()
    {
        using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
        using var files = new Files();
        f.Class.ClassRounds.Single().BaseGate = 10;
        decimal[] style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];
        SetJump(f.AddAthlete("Anna", 1), 0, 95m, style, gate: 10);
        SetJump(f.AddAthlete("Bea", 2), 0, 90m, style, gate: 10);
        SetJump(f.AddAthlete("Cecilie", 3), 0, 91m, style, gate: 10);
        f.AddAthlete("Dina", 4).Jumps!.Single().Status = StatusFlag.DNS;
        // CustomNumCompetitors 2 keeps only the two best. ClassNameMap renames the fixture's class
        // to M 17 in the Class column.
        var options = new CsvResultsOptions
        {
            NumCompetitorsMode = NumCompetitorsMode.Custom, CustomNumCompetitors = 2, Exercise = "Hopp", Year = "2026", Date = "10.01.2026",
            EventName = "Cup", EventOrganizer = "IL Test", ClassNameMap = { ["Men"] = "M 17" },
        };
        var csv = new CsvResultsExporter();

        // Build takes the options, the computed results and the classes to include; the last
        // argument is null here.
        csv.Build(options, f.Compute, [f.Class], null);

        // The 95 m and 91 m jumps fill the two rows. The 90 m jump falls outside the limit, and
        // the DNS entry is not ranked.
        Assert.Equal(["Rank,First name,Last name,Club,Team name,Class,Exercise,Year,Date,Event,Organizer",
            "1,Anna,Test,,,M 17,Hopp,2026,10.01.2026,Cup,IL Test", "2,Cecilie,Test,,,M 17,Hopp,2026,10.01.2026,Cup,IL Test"], File.ReadAllLines(files.Export(csv)));
    }
}
