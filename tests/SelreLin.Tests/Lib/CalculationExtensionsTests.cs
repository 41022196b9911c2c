/*
 * Exercises the ranking and gap helpers on a small Row type. SetRankBy gives competition ranks
 * where ties share a place, SetRankByPrioritized ranks one group after another, and
 * SetPointsBehindBy and SetTimeBehindBy fill in the distance to the best value. Each test builds
 * rows, runs one helper with selectors for the source value and the target property, then reads
 * the target back in input order.
 */
using SelreLin.Lib.Extensions;

namespace SelreLin.Tests.Lib;

public class CalculationExtensionsTests
{
    /// <summary>
    /// The helpers write Rank, Behind and TimeBehind, so those have setters; the other properties
    /// are inputs only.
    /// </summary>
    private class Row
    {
        public string Name { get; init; } = "";
        public decimal? Points { get; init; }
        public int? Rank { get; set; }
        public decimal? Behind { get; set; }
        public TimeSpan? Time { get; init; }
        public TimeSpan? TimeBehind { get; set; }
        public int Group { get; init; }
    }

    [Fact]
    public void SetRankBy_DescendingTiesShareRankAndNextIsSkipped()
    {
        var rows = new[]
        {
            new Row { Name = "a", Points = 120.5m },
            new Row { Name = "b", Points = 130m },
            new Row { Name = "c", Points = 120.5m },
            new Row { Name = "d", Points = 100m },
            new Row { Name = "e", Points = null },
        };

        // 130 gets rank 1 and both 120.5 rows share rank 2. 100 then gets 4, because two rows
        // already hold places 2 and 3. The null row stays unranked, and the returned 5 is the rank
        // that would follow the last one given.
        var next = rows.SetRankBy(r => r.Points, r => r.Rank, descending: true);

        Assert.Equal(new int?[] { 2, 1, 2, 4, null }, rows.Select(r => r.Rank));
        Assert.Equal(5, next);
    }

    [Fact]
    public void SetRankBy_AscendingRanksNullLastOnlyWhenAsked()
    {
        var rows = new[]
        {
            new Row { Time = TimeSpan.FromSeconds(70) },
            new Row { Time = null },
            new Row { Time = TimeSpan.FromSeconds(65) },
        };

        // Ascending, 65 s ranks 1 and 70 s ranks 2. With rankNullPoints the row with no time still
        // gets a rank, 3, after all timed rows.
        rows.SetRankBy(r => r.Time, r => r.Rank, descending: false, rankNullPoints: true);

        Assert.Equal(new int?[] { 2, 3, 1 }, rows.Select(r => r.Rank));
    }

    [Fact]
    public void SetRankByPrioritized_RanksEachGroupAfterTheOneBefore()
    {
        var rows = new[]
        {
            new Row { Group = 2, Points = 200m },
            new Row { Group = 1, Points = 50m },
            new Row { Group = 1, Points = 60m },
        };

        // Group 1 is ranked first, 60 to 1 and 50 to 2. Group 2 carries on at 3 even though its
        // 200 points beat both.
        rows.SetRankByPrioritized(r => r.Group, r => r.Points, r => r.Rank, descending: true);

        Assert.Equal(new int?[] { 3, 2, 1 }, rows.Select(r => r.Rank));
    }

    [Fact]
    public void SetPointsBehindBy_MeasuresFromTheLeader()
    {
        var rows = new[] { new Row { Points = 98.5m }, new Row { Points = 120m }, new Row { Points = null } };

        // The leader has 120, so 98.5 is 21.5 behind and the leader is 0 behind; null points give
        // a null gap.
        rows.SetPointsBehindBy(r => r.Points, r => r.Behind);

        Assert.Equal(new decimal?[] { 21.5m, 0m, null }, rows.Select(r => r.Behind));
    }

    [Fact]
    public void SetTimeBehindBy_MeasuresFromTheFastest()
    {
        var rows = new[] { new Row { Time = TimeSpan.FromSeconds(75) }, new Row { Time = TimeSpan.FromSeconds(60) } };

        // The fastest time is 60 s, so 75 s is 15 s behind and the fastest row gets zero.
        rows.SetTimeBehindBy(r => r.Time, r => r.TimeBehind);

        Assert.Equal(new TimeSpan?[] { TimeSpan.FromSeconds(15), TimeSpan.Zero }, rows.Select(r => r.TimeBehind));
    }
}
