/*
 * Tests the jump results that CompetitionFixture.Recompute produces for individual, team and every
 * other competition type. Each test builds a competition, adds athletes, sets jumps with SetJump,
 * calls Recompute and reads results from f.Compute, indexed by a jump or by a team and round. The
 * expected numbers assume a hill where 90 m gives 60 distance points at 2 points a metre. The
 * class is in the "KModels database" collection because it shares the database and
 * Settings.Default with other test classes, and xUnit never runs tests of one collection in
 * parallel.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Computation;

[Collection("KModels database")]
public class JumpingComputeTests
{
	/// <summary>
	/// Five judge marks reused by most jumps; the middle three always sum to 53.5.
	/// </summary>
	private static readonly decimal[] Style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];

	[Fact]
	public void IndividualTwoRounds_PointsTotalsRanksAndSecondRoundOrder()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual);
		// Settings.Default is process-wide, so turning wind on here holds for every later
		// computation in this test.
		Settings.Default.EnableWind = true;
		// Base gate 10 sets where gate points are measured from, and OrderRanked makes the second
		// round's start order follow the ranking.
		foreach (var cr in f.Class.ClassRounds)
			(cr.BaseGate, cr.OrderRanked) = (10, true);
		var a = f.AddAthlete("A", 1);
		var b = f.AddAthlete("B", 2);
		var c = f.AddAthlete("C", 3);

		// One gate below base with 1 m/s head wind, so this jump gets gate, wind, distance and
		// style points all at once.
		var ja = SetJump(a, 0, 95.5m, Style, gate: 9, wind: 1.0m);
		SetJump(b, 0, 90m, Style, gate: 10);
		// Five 16s leave 48 style points, which puts C third after round one with 62 + 48 = 110.0.
		SetJump(c, 0, 91m, [16m, 16m, 16m, 16m, 16m], gate: 10);
		SetJump(a, 1, 90m, Style, gate: 10);
		SetJump(b, 1, 95m, Style, gate: 10);
		SetJump(c, 1, 80m, Style, gate: 10, wind: -0.5m);
		// Recompute runs after every jump is set; f.Compute only holds results from the last
		// recompute.
		f.Recompute();

		var first = f.Compute[ja];
		Assert.Equal(71.0m, first.PointsDistance);    // 60 + (95.5 - 90) * 2
		Assert.Equal(53.5m, first.PointsStyle);       // 17.5 + 18.0 + 18.0 (18.5 and 17.0 dropped)
		Assert.Equal(7.0m, first.PointsGate);         // one gate below the base gate
		Assert.Equal(-8.0m, first.PointsWind);        // 1 m/s head wind
		Assert.Equal(123.5m, first.Points);

		// C's second jump: 80 m gives 60 + (80 - 90) * 2 = 40, plus 53.5 style and 4.8 wind, for
		// 98.3.
		var jc2 = f.Compute[c.Jumps.Single(x => x.Round.OrderIndex == 1)];
		Assert.Equal(4.8m, jc2.PointsWind);           // 0.5 m/s tail wind

		// totals A 123.5 + 113.5, B 113.5 + 123.5 (a tie), C 110.0 + 98.3
		var second = new[] { a, b, c }.Select(x => f.Compute[x.Jumps.Single(j => j.Round.OrderIndex == 1)]).ToList();
		Assert.Equal(new decimal?[] { 237.0m, 237.0m, 208.3m }, second.Select(x => x.TotalPoints));
		// A and B share rank 1, so C's rank skips to 3.
		Assert.Equal(new int?[] { 1, 1, 3 }, second.Select(x => x.TotalRank));
		// Behind the leader: 237.0 - 208.3 = 28.7.
		Assert.Equal(28.7m, second[2].TotalPointsBehind);
		// the second round starts in reverse order of the first round's results
		Assert.Equal(new[] { 3, 2, 1 }, second.Select(x => x.ClassOrder));
	}

	[Fact]
	public void DisqualifiedAndNotStartedAthletesDropOutOfTheRanking()
	{
		// A single round, so the first jump's rank is the total rank.
		using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
		var a = f.AddAthlete("A", 1);
		var b = f.AddAthlete("B", 2);
		var c = f.AddAthlete("C", 3);
		SetJump(a, 0, 88m, Style);
		// B's 99 m would win, but DSQ removes the jump from scoring.
		SetJump(b, 0, 99m, Style).Status = StatusFlag.DSQ;
		// C never gets a jump set; DNS goes straight onto its only jump.
		c.Jumps.Single().Status = StatusFlag.DNS;
		f.Recompute();

		// A ranks first even though B jumped further.
		Assert.Equal(1, f.Compute[a.Jumps.Single()].TotalRank);
		Assert.All(new[] { b, c }, x => Assert.Null(f.Compute[x.Jumps.Single()].Points));
		Assert.All(new[] { b, c }, x => Assert.Null(f.Compute[x.Jumps.Single()].TotalRank));
	}

	[Fact]
	public void TeamEventTotalIsTheSumOfItsMembersJumps()
	{
		// Each team's total adds one member's jump from each group class.
		using var f = new CompetitionFixture(CompetitionType.Team, rounds: 1);
		var teamClass = f.Layer.AddTeamClass(new TeamClass(f.Competition, "Teams"));
		var t1 = f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, "One", bib: 1, teamClass: teamClass));
		var t2 = f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, "Two", bib: 2, teamClass: teamClass));
		var g1 = f.AddClass("Group 1", 1);
		var g2 = f.AddClass("Group 2", 2);
		SetJump(f.AddAthlete("A1", 1, g1, t1), 0, 90m);    // 60
		SetJump(f.AddAthlete("A2", 2, g2, t1), 0, 95m);    // 70
		SetJump(f.AddAthlete("B1", 3, g1, t2), 0, 100m);   // 80
		SetJump(f.AddAthlete("B2", 4, g2, t2), 0, 91m);    // 62
		f.Recompute();

		var round = f.Round(0);
		// Team One: 60 + 70 = 130; team Two: 80 + 62 = 142, so Two ranks first.
		Assert.Equal(130.0m, f.Compute[t1, round].TotalPoints);
		Assert.Equal(142.0m, f.Compute[t2, round].TotalPoints);
		Assert.Equal(1, f.Compute[t2, round].TotalRank);
		Assert.Equal(2, f.Compute[t1, round].TotalRank);
	}

	[Fact]
	public void EveryTypeTheNewCompetitionDialogOffersComputesAJump()
	{
		foreach (var type in Enum.GetValues<CompetitionType>())   // what the dialog's type drop-down lists
		{
			using var f = new CompetitionFixture(type, rounds: 1);
			// Only the team type gets a team for the athlete; the other types get null.
			var team = type == CompetitionType.Team ? f.Layer.AddJumpingTeam(new JumpingTeam(f.Competition, "One", bib: 1, teamClass: f.Layer.AddTeamClass(new TeamClass(f.Competition, "Teams")))) : null;
			var jump = SetJump(f.AddAthlete("A", 1, team: team, combined: true), 0, 95m);
			f.Recompute();

			// Putting the type in the tuple makes a failure name the type; 95 m gives 60 + 5 * 2 =
			// 70.
			Assert.Equal((type, 70.0m), (type, f.Compute[jump].PointsDistance));
		}
	}
}
