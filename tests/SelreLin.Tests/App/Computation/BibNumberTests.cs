/*
 * Checks BibNumberAssigner on fresh fixtures: name order around missing bibs, one bib for an
 * athlete entered in two classes, and laps bibs seeded beside combined bibs.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.Tests.App.Computation;

[Collection("KModels database")]
public class BibNumberTests
{
	[Fact]
	public void AssignByNameSkipsTheMissingJumpingBibs()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
		var c = f.AddAthlete("C", null);
		var a = f.AddAthlete("A", null);
		var b = f.AddAthlete("B", null);
		// Bib 2 goes on the list flagged false, the jumping one by the test name; bib 3 goes on
		// the other list.
		f.Layer.UpdateMissingBibs(f.Competition, [2], false);
		f.Layer.UpdateMissingBibs(f.Competition, [3], true);

		new BibNumberAssigner(f.Compute).Assign([f.Class], 1, AssignmentMethod.Name, BibReuseMode.Disabled);

		// Name order is A, B, C: A gets 1, 2 is skipped, B gets 3 and C 4, so the range is 1 to 4.
		Assert.Equal(new int?[] { 1, 3, 4 }, new[] { a, b, c }.Select(x => x.Bib));
		Assert.Equal((1, 4), (f.Class.FirstBib, f.Class.LastBib));
	}

	[Fact]
	public void ReuseGivesAnAthleteInTwoClassesTheBibOfTheFirstClass()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 1);
		var juniors = f.AddClass("Juniors");
		var x = f.AddAthlete("X", null);
		var xJunior = f.Layer.AddCompetitor(new Competitor(f.Competition, x.DataCompetitor, false, cls: juniors));
		var y = f.AddAthlete("Y", null, juniors);

		// X's junior entry shares X's data competitor, so it takes X's bib 1 and Y gets 2.
		new BibNumberAssigner(f.Compute).Assign([f.Class, juniors], 1, AssignmentMethod.Name, BibReuseMode.Lowest);

		Assert.Equal((1, 1, 2), (x.Bib.Value, xJunior.Bib.Value, y.Bib.Value));
	}

	[Fact]
	public void SeedingTheLapsBibsKeepsTheCombinedBibs()
	{
		using var f = CompetitionFixture.Combined(CombinedFormat.SuperSprint);
		var athletes = new[] { "Alpha", "Bravo" }.Select((x, i) => f.AddAthlete(x, i + 1, combined: true)).ToArray();
		f.Layer.AddLapInfo(new LapInfo(f.Class));
		for (var i = 0; i < athletes.Length; i++)
			(athletes[i].CombinedBib, athletes[i].CombinedStartTime, athletes[i].CombinedFinishTime) = (i + 1, new TimeOnly(10, 0), new TimeOnly(10, 5, 10 * i));
		Assert.True(f.Compute.SetHeatGroups(0));

		new BibNumberAssigner(f.Compute).AssignLapsBibCc([f.Class], 101, AssignmentMethod.Seeding);

		// The sorted check fixes only that 101 and 102 are handed out, not who gets which, while
		// bibs 1 and 2 stay.
		Assert.Equal(new int?[] { 1, 2 }, athletes.Select(x => x.CombinedBib));
		Assert.Equal(new int?[] { 101, 102 }, athletes.Select(x => x.LapsBib).Order());
	}
}
