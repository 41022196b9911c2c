using SelreLin.App.Business;
using SelreLin.Core.Data;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Computation;

[Collection("KModels database")]
public class CombinedComputeTests
{
	[Fact]
	public void GundersenPointsBehindBecomeStartDifferencesAndFinishOrderGivesFinalRanks()
	{
		using var f = new CompetitionFixture(CompetitionType.Combined, CombinedFormat.Gundersen, rounds: 1);
		f.Class.CombinedPointFactor = 15m;   // 15 points a minute
		f.Class.CombinedStartTime = new TimeOnly(10, 0);
		var a = f.AddAthlete("A", 1, combined: true);
		var b = f.AddAthlete("B", 2, combined: true);
		var c = f.AddAthlete("C", 3, combined: true);
		SetJump(a, 0, 95m);     // 70 points
		SetJump(b, 0, 92.5m);   // 65
		SetJump(c, 0, 88.5m);   // 57
		new StartTimeSetter(f.Compute).SetStartTimes();

		Assert.Equal(new TimeOnly?[] { new(10, 0, 0), new(10, 0, 20), new(10, 0, 52) }, new[] { a, b, c }.Select(x => x.CombinedStartTime));

		a.CombinedFinishTime = new TimeOnly(10, 25, 0);
		b.CombinedFinishTime = new TimeOnly(10, 24, 50);
		c.CombinedFinishTime = new TimeOnly(10, 24, 55);
		f.Recompute();

		var computed = new[] { a, b, c }.Select(x => f.Compute[x]).ToList();
		Assert.Equal(new int?[] { 3, 1, 2 }, computed.Select(x => x.CcTotalTimeRank));
		Assert.Equal(TimeSpan.FromSeconds(10), computed[0].TotalTimeBehind);
		Assert.Equal(TimeSpan.FromSeconds(24 * 60 + 3), computed[2].RunTime);
	}
}
