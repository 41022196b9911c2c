/*
 * Traces a Gundersen combined from jump points to start times, then from finish times to ranks,
 * time behind and run time.
 */
using SelreLin.Core.Data;
using static SelreLin.Tests.App.Computation.CompetitionFixture;

namespace SelreLin.Tests.App.Computation;

[Collection("KModels database")]
public class CombinedComputeTests
{
	[Fact]
	public void GundersenPointsBehindBecomeStartDifferencesAndFinishOrderGivesFinalRanks()
	{
		using var f = CompetitionFixture.Combined();   // 15 points a minute
		var starters = f.AddGundersenStarters(("A", 95m), ("B", 92.5m), ("C", 88.5m));   // 70, 65 and 57 points
		var (a, b, c) = (starters[0], starters[1], starters[2]);

		// 5 and 13 points behind at 15 a minute, 4 s a point, give 20 s and 52 s.
		Assert.Equal(new TimeOnly?[] { new(10, 0, 0), new(10, 0, 20), new(10, 0, 52) }, new[] { a, b, c }.Select(x => x.CombinedStartTime));

		a.CombinedFinishTime = new TimeOnly(10, 25, 0);
		b.CombinedFinishTime = new TimeOnly(10, 24, 50);
		c.CombinedFinishTime = new TimeOnly(10, 24, 55);
		f.Recompute();

		var computed = new[] { a, b, c }.Select(x => f.Compute[x]).ToList();
		// B finishes first at 10:24:50, then C, then A, 10 s behind; C runs 10:00:52 to 10:24:55.
		Assert.Equal(new int?[] { 3, 1, 2 }, computed.Select(x => x.CcTotalTimeRank));
		Assert.Equal(TimeSpan.FromSeconds(10), computed[0].TotalTimeBehind);
		Assert.Equal(TimeSpan.FromSeconds(24 * 60 + 3), computed[2].RunTime);
	}
}
