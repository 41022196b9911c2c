using SelreLin.App.Properties;
using SelreLin.Core.Data;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Computation;

public class JumpingComputeTests
{
	private static readonly decimal[] Style = [17.5m, 18.0m, 18.5m, 18.0m, 17.0m];

	[Fact]
	public void IndividualTwoRounds_PointsTotalsRanksAndSecondRoundOrder()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual);
		Settings.Default.EnableWind = true;
		foreach (var cr in f.Class.ClassRounds)
			(cr.BaseGate, cr.OrderRanked) = (10, true);
		var a = f.AddAthlete("A", 1);
		var b = f.AddAthlete("B", 2);
		var c = f.AddAthlete("C", 3);

		var ja = SetJump(a, 0, 95.5m, Style, gate: 9, wind: 1.0m);
		SetJump(b, 0, 90m, Style, gate: 10);
		SetJump(c, 0, 91m, [16m, 16m, 16m, 16m, 16m], gate: 10);
		SetJump(a, 1, 90m, Style, gate: 10);
		SetJump(b, 1, 95m, Style, gate: 10);
		SetJump(c, 1, 80m, Style, gate: 10, wind: -0.5m);
		f.Recompute();

		var first = f.Compute[ja];
		Assert.Equal(71.0m, first.PointsDistance);    // 60 + (95.5 - 90) * 2
		Assert.Equal(53.5m, first.PointsStyle);       // 17.5 + 18.0 + 18.0 (18.5 and 17.0 dropped)
		Assert.Equal(7.0m, first.PointsGate);         // one gate below the base gate
		Assert.Equal(-8.0m, first.PointsWind);        // 1 m/s head wind
		Assert.Equal(123.5m, first.Points);

		var jc2 = f.Compute[c.Jumps.Single(x => x.Round.OrderIndex == 1)];
		Assert.Equal(4.8m, jc2.PointsWind);           // 0.5 m/s tail wind

		// totals A 123.5 + 113.5, B 113.5 + 123.5 (a tie), C 110.0 + 98.3
		var second = new[] { a, b, c }.Select(x => f.Compute[x.Jumps.Single(j => j.Round.OrderIndex == 1)]).ToList();
		Assert.Equal(new decimal?[] { 237.0m, 237.0m, 208.3m }, second.Select(x => x.TotalPoints));
		Assert.Equal(new int?[] { 1, 1, 3 }, second.Select(x => x.TotalRank));
		Assert.Equal(28.7m, second[2].TotalPointsBehind);
		// the second round starts in reverse order of the first round's results
		Assert.Equal(new[] { 3, 2, 1 }, second.Select(x => x.ClassOrder));
	}
}
