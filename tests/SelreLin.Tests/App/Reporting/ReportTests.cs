/*
 * Builds competitions with CompetitionFixture, runs report builders on them and renders each PDF
 * report. The external pdftotext tool reads the text back, and the tests check that names and
 * numbers appear in the expected order or, using word boxes, under the expected column titles.
 * Build packs the fixture's competition, classes, chosen rounds and the builder's saved options
 * into a context and returns object, because some builders return a PDF report and others plain
 * text. Pdf and InOrder are internal so other test classes can reuse them.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using QuestPDF.Fluent;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.Reporting;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Core.Data;
using SelreLin.Core.Reporting;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.ImportExport;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Reporting;

/// <summary>The reports menu's builders on computed competitions: the PDF ReportManager hands to ReportCreator, read back with pdftotext.</summary>
[Collection("KModels database")]
public class ReportTests
{
	// Two rounds, bibs 1-3: Alpha 57+57, Bravo 70+70, Charlie 65+65 points.
	private static CompetitionFixture Individual()
	{
		// Each athlete jumps the same distance in both rounds.
		var f = new CompetitionFixture(CompetitionType.Individual);
		foreach (var (name, bib, distance) in new[] { ("Alpha", 1, 88.5m), ("Bravo", 2, 95m), ("Charlie", 3, 92.5m) })
		{
			var athlete = f.AddAthlete(name, bib);
			SetJump(athlete, 0, distance);
			SetJump(athlete, 1, distance);
		}
		f.Layer.SaveChanges();
		return f;
	}

	/// <summary>
	/// Writes to a uniquely named temp file and passes "-" so pdftotext writes to stdout; the
	/// finally deletes the file even if generation or the process fails. "-layout" keeps columns on
	/// one line, while "-bbox" emits each word with its coordinates.
	/// </summary>
	internal static string Pdf(ReportBase report, string title = "Report", string mode = "-layout")
	{
		var file = Path.Combine(Path.GetTempPath(), $"kjump-{Guid.NewGuid():N}.pdf");
		try
		{
			new ReportDocument(report, new ReportDetailsInfo { Title = title }, false, true).GeneratePdf(file);
			using var p = Process.Start(new ProcessStartInfo("pdftotext", [mode, file, "-"]) { RedirectStandardOutput = true })!;
			// Stdout is read to the end before waiting, so the child cannot block on a full pipe;
			// the wait is capped at 10 seconds.
			var text = p.StandardOutput.ReadToEnd();
			p.WaitForExit(10_000);
			return text;
		}
		finally
		{
			File.Delete(file);
		}
	}

	private static object Build(CompetitionFixture f, CompetitionReportBuilder builder, params Round[] rounds)
	{
		// An empty rounds array becomes null, as in the combined tests that pass no rounds. The
		// saved options are copied into a new dictionary rather than passed as they are.
		var args = new CompetitionReportArgs(new ReportDetailsInfo(), f.Competition, f.Competition.Classes, rounds.Length == 0 ? null : rounds,
			null, new Dictionary<ReportOption, bool>(builder.Saved.OptionValues));
		return builder.GetReport(new CompetitionReportContext(args, f.Layer));
	}

	internal static void InOrder(string text, params string[] parts)
	{
		// Uses the first ordinal occurrence of each part, asserts that every part was found, and
		// asserts that the positions ascend. For "Bravo 140.0 Charlie" and ["Bravo", "Charlie"]
		// the positions are [0, 12], which passes; a part that also occurs earlier in the text is
		// checked at that earlier spot.
		var indexes = parts.Select(x => text.IndexOf(x, StringComparison.Ordinal)).ToList();
		Assert.DoesNotContain(-1, indexes);
		Assert.Equal(indexes.Order(), indexes);
	}

	/// <summary>
	/// Each row names a builder, whether it gets every round or only the first, and the strings
	/// expected in order. Lists that keep bib order show Alpha, Bravo, Charlie, the result list
	/// orders by total (Bravo 140.0 first), and the judge protocol shows the distances.
	/// </summary>
	public static TheoryData<string, bool, string[]> JumpingReports => new()
	{
		{ nameof(StartListReportBuilder), false, ["Alpha", "Bravo", "Charlie"] },
		{ nameof(ResultListReportBuilder), true, ["Bravo", "140.0", "Charlie", "130.0", "Alpha", "114.0"] },
		{ nameof(JudgeProtocolReportBuilder), true, ["Alpha", "88.5", "Bravo", "95.0", "Charlie", "92.5"] },
		{ nameof(JudgeListReportBuilder), false, ["Alpha", "Bravo", "Charlie"] },
		{ nameof(ClubListReportBuilder), false, ["Alpha", "Bravo", "Charlie"] },
		{ nameof(NationListReportBuilder), false, ["Alpha", "Bravo", "Charlie"] },
		{ nameof(StartListMeasurementsReportBuilder), false, ["Alpha", "Bravo", "Charlie"] },
	};

	[Theory]
	[MemberData(nameof(JumpingReports))]
	public void JumpingReportListsTheAthletesInOrder(string builderName, bool allRounds, string[] expected)
	{
		using var f = Individual();
		// Finds the builder in SelreLin.App.Reporting by reflection; an unknown name makes GetType
		// return null and the test fails.
		var builder = (CompetitionReportBuilder)Activator.CreateInstance(typeof(CompetitionReportBuilder).Assembly.GetType("SelreLin.App.Reporting." + builderName)!)!;
		var rounds = allRounds ? f.Competition.RoundsOrdered.ToArray() : [f.Round(0)];

		InOrder(Pdf((ReportBase)Build(f, builder, rounds)), expected);
	}

	[Fact]
	public void ResultListPutsTheJumpTitlesOverTheirColumns()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
		// Turns on the wind setting so the result list has the wind values checked below.
		Settings.Default.EnableWind = true;
		f.Class.ClassRounds.Single().BaseGate = 10;
		SetJump(f.AddAthlete("Alpha", 1), 0, 95.5m, [17.5m, 18m, 18m, 18m, 17m], gate: 9, wind: 1.25m);

		var text = Pdf((ReportBase)Build(f, new ResultListReportBuilder(), f.Round(0)), mode: "-bbox");
		// Captures xMin, xMax and the text of each word in the -bbox output and maps each word to
		// its horizontal centre; xMin 100 and xMax 120 give 110.
		var words = Regex.Matches(text, "<word xMin=\"([\\d.]+)\" yMin=\"[\\d.]+\" xMax=\"([\\d.]+)\"[^>]*>([^<]*)</word>")
			.Select(m => (Text: m.Groups[3].Value, X: (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) + double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)) / 2)).ToList();
		// Returns the title whose last occurrence is horizontally nearest to the first occurrence
		// of the value.
		string Over(string value, params string[] titles) => titles.MinBy(t => Math.Abs(words.Last(w => w.Text == t).X - words.First(w => w.Text == value).X));

		// "09" is the jump's gate 9 as printed, and 17.5 is its first style mark.
		Assert.Equal(("Style", "Gate", "Wind"), (Over("17.5", "Style", "Gate", "Wind"), Over("09", "Style", "Gate", "Wind"), Over("1.25", "Style", "Gate", "Wind")));
		Assert.Equal("Compensation", Over("09", "Compensation", "m/s"));
	}

	[Fact]
	public void TextResultListAndCsvResultsHoldTheRanking()
	{
		using var f = Individual();

		var text = (string)Build(f, new TextResultListReportBuilder(), f.Competition.RoundsOrdered.ToArray());
		// This builder returns a string directly; the winner's line holds the total followed by
		// both distances.
		InOrder(text, "1. Bravo", "140.0 (95.0 95.0)", "2. Charlie", "3. Alpha");

		// Executing the submit command fills vm.Options, which the exporter uses.
		var vm = new CsvResultsDialogVm(f.Competition, [f.Class]);
		vm.SubmitCommand.Execute(null);
		var csv = new CsvResultsExporter();
		csv.Build(vm.Options, new SelreLin.App.Computation.ComputeContext(f.Competition), [f.Class], null);
		using var files = new Files();
		var lines = File.ReadAllLines(files.Export(csv));
		// A header plus one line for each of the three athletes.
		Assert.Equal(4, lines.Length);
		InOrder(string.Join("\n", lines.Skip(1)), "1,Bravo", "2,Charlie", "3,Alpha");
	}

	[Fact]
	public void TeamResultsListTheTeamsByRankWithTheirMembers()
	{
		using var f = new CompetitionFixture(CompetitionType.Team, rounds: 1);
		var teamClass = f.Layer.AddTeamClass(new TeamClass(f.Competition, "Teams"));
		var t1 = f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, "Norway", bib: 1, teamClass: teamClass));
		var t2 = f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, "Austria", bib: 2, teamClass: teamClass));
		var (g1, g2) = (f.AddClass("Group 1", 1), f.AddClass("Group 2", 2));
		SetJump(f.AddAthlete("Alpha", 1, g1, t1), 0, 90m);
		SetJump(f.AddAthlete("Bravo", 2, g2, t1), 0, 95m);
		SetJump(f.AddAthlete("Charlie", 3, g1, t2), 0, 100m);
		SetJump(f.AddAthlete("Delta", 4, g2, t2), 0, 91m);

		var text = Pdf((ReportBase)Build(f, new ResultListTeamsReportBuilder(), f.Round(0)));

		// Austria ranks first with 142.0, listing Charlie then Delta, ahead of Norway with 130.0
		// and its members Alpha then Bravo.
		InOrder(text, "Austria", "142.0", "Charlie", "Delta", "Norway", "130.0", "Alpha", "Bravo");
	}

	[Fact]
	public void CrossCountryStartAndResultListsFollowStartAndFinishOrder()
	{
		using var f = CompetitionFixture.Combined();
		// The start list expects Alpha at 10:00:00, Bravo at 10:00:20 and Charlie at 10:00:52.
		// Subtracting these from the finish times gives the expected run times: Bravo 10:24:50 −
		// 10:00:20 = 24:30, Charlie 24:03 and Alpha 25:00, so Bravo ranks first.
		var starters = f.AddGundersenStarters(("Alpha", 95m), ("Bravo", 92.5m), ("Charlie", 88.5m));
		var (a, b, c) = (starters[0], starters[1], starters[2]);
		(a.CombinedFinishTime, b.CombinedFinishTime, c.CombinedFinishTime) = (new TimeOnly(10, 25, 0), new TimeOnly(10, 24, 50), new TimeOnly(10, 24, 55));

		InOrder(Pdf((ReportBase)Build(f, new StartListCombinedReportBuilder())), "Alpha", "10:00:00", "Bravo", "10:00:20", "Charlie", "10:00:52");
		InOrder(Pdf((ReportBase)Build(f, new ResultListCombinedReportBuilder())), "Bravo", "24:30", "Charlie", "24:03", "Alpha", "25:00");

		(a.CombinedGate, b.CombinedGate, c.CombinedGate) = (2, 1, 1);
		// Athletes are grouped by CombinedGate: lane 1 holds Bravo and Charlie, and lane 2 holds
		// Alpha.
		InOrder(Pdf((ReportBase)Build(f, new LaneListReportBuilder())), "Lane 1", "Bravo", "10:00:20", "Charlie", "Lane 2", "Alpha", "10:00:00");
	}

	[Fact]
	public void MassStartResultsFollowTheFinishWithTheStartPointsForTheJumping()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.MassStart);
		var finish = new[] { ("Alpha", new TimeOnly(10, 25, 0)), ("Bravo", new TimeOnly(10, 24, 0)), ("Charlie", new TimeOnly(10, 24, 30)) };
		foreach (var (name, time) in finish)
		{
			// Mass-start athletes are added without a bib and all start at the class start time,
			// so the ranking follows the finish alone.
			var athlete = f.AddAthlete(name, null, combined: true);
			(athlete.CombinedStartTime, athlete.CombinedFinishTime) = (f.Class.CombinedStartTime, time);
		}

		InOrder(Pdf((ReportBase)Build(f, new StartListCombinedReportBuilder())), "Alpha", "10:00:00", "Bravo", "Charlie");
		// Bravo wins in 24:00. Charlie, 30 s behind, shows 30.0 and −7.5, and Alpha, 1:00 behind,
		// shows −15.0, so the expected values scale with the gap.
		InOrder(Pdf((ReportBase)Build(f, new ResultListCombinedReportBuilder())), "Bravo", "24:00", "Charlie", "30.0", "-7.5", "Alpha", "1:00", "-15.0");
	}

	[Fact]
	public void TournamentRanksTheAthletesByTheirPointsOverTheCompetitions()
	{
		using var f = Individual();
		var first = f.Competition;
		var second = f.Layer.AddCompetition(new Competition("Second", CompetitionType.Individual, CombinedFormat.Individual));
		f.Layer.LoadCompetitionData(second);
		f.Layer.AddRound(new Round(second, "Round 1"));
		var cls = f.Layer.AddClass(new Class(second, f.Hill, null, null, "Men"));
		// In bib order the distances are Alpha 110, Bravo 60 and Charlie 60. Reusing each
		// DataCompetitor ties the second competition's entries to the first one's athletes so the
		// tournament can sum them.
		foreach (var (competitor, distance) in first.Competitors.OrderBy(x => x.Bib).Zip([110m, 60m, 60m]))
			SetJump(f.Layer.AddCompetitor(new Competitor(second, competitor.DataCompetitor, false, cls: cls, bib: competitor.Bib)), 0, distance);
		f.Layer.SaveChanges();

		var builder = new TournamentReportBuilder();
		var report = builder.GetReport(new TournamentReportContext(new TournamentReportArgs(new ReportDetailsInfo(), [first, second], false), f.Layer));

		// Alpha 114 + 100, Bravo 140 + 0, Charlie 130 + 0
		InOrder(Pdf(report), "Alpha", "214.0", "Bravo", "140.0", "Charlie", "130.0");
	}
}
