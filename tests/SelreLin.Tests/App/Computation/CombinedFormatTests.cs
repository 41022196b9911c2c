/*
 * Each test builds a one-round combined fixture in one format, sets jumps or prologue times, runs
 * the start or heat setup and checks start times, start points, heat groups, report order or
 * ranks.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting;
using SelreLin.Core.Data;
using SelreLin.Core.Reporting;
using SelreLin.Tests.App.Reporting;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Computation;

/// <summary>The formats whose checks other versions spelled differently: laps, compact gaps, combined teams and the variants compute.</summary>
[Collection("KModels database")]
public class CombinedFormatTests
{
	[Fact]
	public void SuperSprintPrologueSetsTheHeatsTheStartPointsAndTheLapLists()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.SuperSprint);
		var athletes = new[] { "Alpha", "Bravo", "Charlie", "Delta" }.Select((x, i) => f.AddAthlete(x, i + 1, combined: true)).ToArray();
		f.Layer.AddLapInfo(new LapInfo(f.Class));   // semi-finals
		f.Layer.AddLapInfo(new LapInfo(f.Class));   // final
		for (var i = 0; i < athletes.Length; i++)   // prologue: Alpha first, each next one 10 s behind
			(athletes[i].CombinedStartTime, athletes[i].CombinedFinishTime) = (new TimeOnly(10, 0), new TimeOnly(10, 5, 10 * i));

		// Heat setup must report success before any heat or start-point check below means
		// anything.
		Assert.True(f.Compute.SetHeatGroups(0));

		Assert.Equal(new int?[] { 2, 1, 1, 2 }, athletes.Select(x => x.Laps.Single(l => l.OrderIndex == 0).HeatGroup));   // 2nd v 3rd, 1st v 4th
		// Each 10 s behind is a sixth of a minute, so each place loses 2.5 points.
		Assert.Equal(new decimal?[] { 0, -2.5m, -5, -7.5m }, athletes.Select(x => f.Compute[x].StartPoints));   // 15 points a minute
		var args = new CompetitionReportArgs(new ReportDetailsInfo(), f.Competition, f.Competition.Classes, null, 0, []);
		// The lap start list must name heat 1 (Bravo, Charlie) before heat 2 (Alpha, Delta); the
		// result list only has to name Delta.
		ReportTests.InOrder(ReportTests.Pdf((ReportBase)new StartListLapReportBuilder().GetReport(new CompetitionReportContext(args, f.Layer))), "Bravo", "Charlie", "Alpha", "Delta");
		Assert.Contains("Delta", ReportTests.Pdf((ReportBase)new ResultListLapReportBuilder().GetReport(new CompetitionReportContext(args, f.Layer))));
	}

	[Fact]
	public void InvertedComputesAsAMassStartWithStartPointsOf120LessThePointsBehind()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.Inverted);
		var athletes = new[] { "Alpha", "Bravo" }.Select((x, i) => f.AddAthlete(x, i + 1, combined: true)).ToArray();
		for (var i = 0; i < athletes.Length; i++)   // Bravo one minute behind
			(athletes[i].CombinedStartTime, athletes[i].CombinedFinishTime) = (new TimeOnly(10, 0), new TimeOnly(10, 25 + i));

		f.Recompute();

		// Bravo's one minute behind at 15 points a minute takes 15 off the 120.
		Assert.Equal(new decimal?[] { 120, 105 }, athletes.Select(x => f.Compute[x].StartPoints));
	}

	[Fact]
	public void CompactStartGapsComeFromTheCompactSecondsByRank()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.Compact);
		var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m), ("C", 88.5m));   // 70, 65 and 57 points

		// Gaps follow rank, not points: the same jumps under Gundersen give 20 s and 52 s, compact
		// gives 6 s steps.
		Assert.Equal(new TimeOnly?[] { new(10, 0, 0), new(10, 0, 6), new(10, 0, 12) }, starters.Select(x => x.CombinedStartTime));   // the default table: 0, 6, 12 s
	}

	[Fact]
	public void CombinedTeamStartsByTheTeamPointsBehindAndRanksByTheLastLeg()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.Team);
		var teamClass = f.Layer.AddTeamClass(new TeamClass(f.Competition, "Teams", new TimeOnly(10, 0)) { CombinedPointFactor = 15m });
		// Both members of Norway jump 95 m and both of Austria 92.5 m; bibs come from i * 2 + leg,
		// so 1 and 2, then 3 and 4.
		var legs = new[] { (Name: "Norway", Distance: 95m, Finish: new TimeOnly(10, 40, 0)), (Name: "Austria", Distance: 92.5m, Finish: new TimeOnly(10, 39, 50)) }.Select((t, i) =>
		{
			var team = f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, t.Name, bib: i + 1, teamClass: teamClass));
			var members = new[] { 1, 2 }.Select(leg => f.AddAthlete($"{t.Name} {leg}", i * 2 + leg, team: team, combined: true)).ToArray();
			foreach (var member in members)
				SetJump(member, 0, t.Distance);
			return (Team: team, First: members[0], Last: members[1], t.Finish);
		}).ToArray();

		f.Compute.SetResultRoundLast(f.Competition.Rounds);   // as CompetitionState has it
		new StartTimeSetter(f.Compute).SetStartTimes();   // 140 and 130 points: 40 s behind
		Assert.Equal(new TimeOnly?[] { new(10, 0, 0), new(10, 0, 40) }, legs.Select(x => x.First.CombinedStartTime));

		// Only the last leg gets a finish time; Austria's comes 10 s before Norway's despite the
		// later start, so Austria ranks first.
		foreach (var leg in legs)
			leg.Last.CombinedFinishTime = leg.Finish;
		f.Recompute();
		Assert.Equal(new int?[] { 2, 1 }, legs.Select(x => f.Compute[x.Team].CcRank));   // 40:00 against 39:10 + 40 s
	}
}
