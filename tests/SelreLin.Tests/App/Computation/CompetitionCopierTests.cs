/*
 * Copies setup into a second competition in the same fixture database with only rounds, classes,
 * competitors and jumping missing bibs chosen, then checks each part was copied.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.Tests.App.Computation;

[Collection("KModels database")]
public class CompetitionCopierTests
{
	[Fact]
	public void CopySetupBringsTheChosenPartsIntoTheOtherCompetition()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual);
		f.Class.ClassRounds.First().BaseGate = 12;
		f.AddAthlete("A", 7);
		f.Layer.UpdateMissingBibs(f.Competition, [5], false);
		f.Layer.UpdateMissingBibs(f.Competition, [6], true);
		var target = f.Layer.AddCompetition(new Competition("Copy", CompetitionType.Individual, CombinedFormat.Individual));
		f.Layer.LoadCompetitionData(target);
		var options = new CompetitionCopyOptions();
		foreach (var key in new[] { "Rounds", "Classes", "Competitors", "MissingBibsJumping" })
			options[key] = true;

		new CompetitionCopier(options, f.Layer, target, f.Competition).CopySetup();

		// Bib 6 sits on the missing-bib list that was not chosen, so only bib 5 is copied; the
		// class keeps the same hill object and base gate 12, and the athlete gets a jump for each
		// of the two rounds.
		Assert.Equal(["Round 1", "Round 2"], target.RoundsOrdered.Select(x => x.Name));
		var cls = Assert.Single(target.Classes);
		Assert.Same(f.Hill, cls.Hill);
		Assert.Equal(12, cls.ClassRounds.Single(x => x.Round.OrderIndex == 0).BaseGate);
		var athlete = Assert.Single(target.Competitors);
		Assert.Equal((7, cls, 2), (athlete.Bib.Value, athlete.Class, athlete.Jumps.Count));
		Assert.Equal(5, Assert.Single(target.MissingBibs).Number);
	}
}
