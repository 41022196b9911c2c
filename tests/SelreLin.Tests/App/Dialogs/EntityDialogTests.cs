/*
 * Tests dialog view models that read entity view models from EntityRepository.Instance. Each test
 * gets a fresh CompetitionFixture and puts its own repository into the private static field
 * through reflection, because the shared instance is otherwise created once per process. Dispose
 * clears the field before disposing the fixture, so no later test sees this test's layer.
 */
using System.Reflection;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;

namespace SelreLin.Tests.App.Dialogs;

/// <summary>Dialogs that list the entity view models of a competition made on a temp SQLite file.</summary>
[Collection("KModels database")]
public sealed class EntityDialogTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so every test gets its own fixture
	/// and database.
	/// </summary>
	private readonly CompetitionFixture _f = new(CompetitionType.Individual);

	public EntityDialogTests()
	{
		// EntityRepository.Instance is made once per process; each test puts in its own, without property listeners (they need the Windows desktop)
		var repository = typeof(EntityRepository).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single().Invoke([_f.Layer, null, true, false]);
		SetRepository(repository);
	}

	public void Dispose()
	{
		SetRepository(null);
		_f.Dispose();
	}

	/// <summary>
	/// Writing the private static field replaces the singleton; passing null clears it.
	/// </summary>
	private static void SetRepository(object repository) =>
		typeof(EntityRepository).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, repository);

	[Fact]
	public void ReportDialogBuildsArgsOfTheChosenClassesAndRoundsButNotWithoutAClass()
	{
		_f.AddAthlete("Ola", 1);
		var women = _f.AddClass("Women");
		_f.AddAthlete("Kari", 2, women);
		var vm = new ReportDialogVm(_f.Competition, new ResultListReportBuilder());
		// LoadedCommand fills Classes and Rounds, and each starts selected.
		vm.LoadedCommand.Execute(null);

		foreach (var c in vm.Classes)
			c.IsSelected = false;
		// With no class chosen, Submit leaves the dialog open, so Run returns null.
		Assert.Null(vm.Run(vm.SubmitCommand));

		vm.Classes.Single(x => x.Model == women).IsSelected = true;
		// Deselecting the first round leaves only the second, which is Round(1).
		vm.Rounds.First().IsSelected = false;
		Assert.True(vm.Run(vm.SubmitCommand));
		Assert.Equal([women], vm.ReportArgs.Classes);
		Assert.Equal([_f.Round(1)], vm.ReportArgs.Rounds);
	}

	[Fact]
	public void FisXmlDialogTakesTheBiggestClassAndNamesTheJuryFromTheHillOfficials()
	{
		_f.AddAthlete("Ola", 1);
		// Uses the hill's existing HillInfo for this competition, or adds one.
		var info = _f.Hill.GetHillInfo(_f.Competition) ?? _f.Layer.AddHillInfo(new HillInfo(_f.Competition, _f.Hill, 5));
		// Takes a valid function name from the third entry of the dialog's own list, so the
		// designation matches a function.
		var function = new FisXmlDialogVm(_f.Competition).Functions[2].Name;
		// The single person string is split into first names, last name and the nation after the
		// comma.
		info.Person1 = "Kari Anne Dommer, NOR";
		info.Designation1 = function;
		info.Jury1 = true;

		// A new view model is built after the officials are set, because the jury list is read
		// when the dialog is constructed.
		var vm = new FisXmlDialogVm(_f.Competition);
		Assert.Equal(_f.Class, vm.Class!.Model);
		var member = vm.Members.Single(x => x.Function.Name == function);
		Assert.Equal(("Kari Anne", "Dommer", "NOR", true), (member.Firstname, member.Lastname, member.Nation, member.Jury));
	}

	[Fact]
	public void CupDataDialogListsTheClassesWithAthletesAndSpotsARecruitCup()
	{
		_f.AddAthlete("Ola", 1);
		// A class with no athletes is left out of the dialog's class list.
		_f.AddClass("Empty");
		// The competition name alone makes the dialog set CupTypeRc.
		_f.Competition.Name = "Rekruttcup Midt";

		var vm = new CupDataDialogVm(_f.Competition);
		Assert.True(vm.CupTypeRc);
		Assert.Equal([_f.Class], vm.Classes.Select(x => x.Model));
		Assert.True(vm.Run(vm.SubmitCommand));
	}
}
