/*
 * Adds a normal round and a training round through the information page of a competition whose
 * fixture starts with no rounds. It then reads the stored rounds' flags: the normal round is no
 * trial and keeps style marks, and the training round is a trial without style marks.
 */
using System.Runtime.CompilerServices;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Pages;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.ImportExport;
using SelreLin.Tests.App.Servers;

namespace SelreLin.Tests.App.Pages;

[Collection("KModels database")]
public class InformationPageTests
{
	[Fact]
	public void AddRound_ANormalRoundCountsWithStyleMarks_ATrainingRoundIsATrial()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual, rounds: 0);
		var state = ServerStates.Create(f);
		using var repository = Files.Repository(f.Layer, f.Compute);
		EntityRepository.Instance.SetState(state);
		using var competition = new CompetitionViewModel((MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel)), state);

		competition.InformationPageContext.AddRound(R.NormalRound.Get());
		competition.InformationPageContext.AddRound(R.Training.Get());

		Assert.Equal((false, true), (f.Round(0).Trial, f.Round(0).Style));
		Assert.Equal((true, false), (f.Round(1).Trial, f.Round(1).Style));
	}
}
