/*
 * Each test points the SQLite model at its own temporary file, installs a fresh EntityRepository
 * through reflection, and drives a page or dialog view model as the main window would. Dispose
 * undoes this in reverse: it clears the static repository, closes the layer and deletes the file.
 * Dialogs are checked through Submit, which reports whether the dialog asked to close, and the
 * test then adds the described entity to the layer itself. Tests that open a competition build
 * their own fixture and a repository with a computation, and hand the view models a server state
 * from ServerStates.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.App.ViewModel.Pages;
using SelreLin.Core.Data;
using SelreLin.Tests.App.Computation;
using SelreLin.Tests.App.Servers;

namespace SelreLin.Tests.App.Pages;

/// <summary>The main window's jobs through the page and entity view models on a temp SQLite file.
/// The dialogs' windows, the MainViewModel's servers and CompetitionState's timer need WPF, so the tests fill the dialog view models,
/// add what they describe as the pages do, and use a MainViewModel whose constructor did not run.</summary>
[Collection("KModels database")]
public sealed class PagesTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own file name and sees no
	/// other test's data.
	/// </summary>
	private readonly string _path = Path.Combine(Path.GetTempPath(), $"kjump-{Guid.NewGuid():N}.sqlite");
	private readonly MainViewModel _main = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));

	public PagesTests()
	{
		// Pooling is off so that, once the layer is disposed, no pooled connection keeps the file
		// open when Dispose deletes it.
		KModels.DefaultConnectionString = $"Pooling=False;Data Source={_path}";
		Layer = new EntityLayer(false);
		SetRepository(Layer);
	}

	private EntityLayer Layer { get; }

	public void Dispose()
	{
		// The static repository is cleared before the layer it wraps is disposed, so nothing
		// reached through it afterwards finds a disposed layer.
		SetRepository(null);
		Layer.Dispose();
		File.Delete(_path);
	}

	// EntityRepository.Instance is made once from EntityLayer.Instance (set once per process); each test sets its own, with a computation where it needs one,
	// without property listeners (they read CompetitionVm's System.Drawing logo properties, which need the Windows desktop runtime).
	private static EntityRepository SetRepository(EntityLayer layer, ComputeContext compute = null)
	{
		// Single requires exactly one non-public instance constructor. The arguments reach it by
		// position, so a change to its parameter list breaks this call at run time, not at compile
		// time. A null layer stores null.
		var repository = layer == null ? null : (EntityRepository)typeof(EntityRepository)
			.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single()
			.Invoke([layer, compute, true, false]);
		typeof(EntityRepository).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, repository);
		return repository;
	}

	private static bool? Submit(SelreLin.MVVM.Dialogs.InputDialogVm vm)
	{
		// Stays null unless the submit command raises RequestCloseDialog; the tests read null as
		// the dialog refusing its input, as when a required name is missing.
		bool? result = null;
		vm.RequestCloseDialog += (_, e) => result = e.DialogResult;
		vm.SubmitCommand.Execute(null);
		return result;
	}

	[Fact]
	public void HillsPage_HillWithoutName_IsNotAdded_NamedHillIsListedAndFound()
	{
		var page = new HillsPageVm(_main);
		var dialog = new HillDialogVm { KPoint = 90, MeterValue = 2.0m, HillSize = 100 };
		Assert.Null(Submit(dialog));

		dialog.Name = "Granåsen";
		Assert.True(Submit(dialog));
		// The dialog only validates, so the hill it describes is added to the layer here, with
		// null K-point and meter value read as 0.
		Layer.AddHill(new Hill(dialog.Name, dialog.KPoint ?? 0, dialog.MeterValue ?? 0m, dialog.HillSize, dialog.HillRecord, dialog.GateFactor, dialog.JuryDistance));
		Layer.AddHill(new Hill("Other", 120, 1.8m, 134, null, null, null));

		Assert.Equal(["K90", "K120"], page.FilteredHills.ViewItems.Select(x => x.KPointString));
		page.FilteredHills.SearchQuery = "Gran";
		Assert.Equal("Granåsen", Assert.Single(page.FilteredHills.ViewItems).Name);
	}

	[Fact]
	public void AthletesPage_AthleteNeedsBothNames_ThenIsFoundByName()
	{
		var page = new DataCompetitorsPageVm(_main);
		var dialog = new DataCompetitorDialogVm { Firstname = "Anna", Nation = "NOR" };
		Assert.Null(Submit(dialog));

		dialog.Lastname = "Odine";
		Assert.True(Submit(dialog));
		var added = Layer.AddDataCompetitor(new DataCompetitor(dialog.Firstname, dialog.Lastname, dialog.FISCode) { Nation = dialog.Nation });
		Layer.AddDataCompetitor(new DataCompetitor("Ben", "Berg", null));

		// The lowercase query finds the capitalised last name, so the search ignores case.
		page.FilteredCompetitors.SearchQuery = "odine";
		Assert.Same(added, Assert.Single(page.FilteredCompetitors.ViewItems).Model);
	}

	[Fact]
	public void NewCompetition_WithoutName_IsNotAdded_WithNameIsAddedAsListed()
	{
		var dialog = new NewCompetitionDialogVm { Type = CompetitionType.Combined, CombinedFormat = CombinedFormat.MassStart };
		Assert.Null(Submit(dialog));

		dialog.Name = "Holmenkollen";
		Assert.True(Submit(dialog));
		var competition = _main.AddCompetition(dialog);

		var vm = Assert.Single(_main.EntityRepository.Competitions);
		Assert.Same(competition, vm.Model);
		Assert.True(vm.TypeCombined && vm.FormatMassStart);
	}

	[Fact]
	public void OpenCompetition_AthletesListed_MarksEnteredOnJumpingPage_GiveComputedPoints()
	{
		using var f = new CompetitionFixture(CompetitionType.Individual);
		var a = f.AddAthlete("A", 1);
		f.AddAthlete("B", 2);
		var state = ServerStates.Create(f);
		SetRepository(f.Layer, f.Compute).SetState(state);
		// The current competitor is set before the view model is built, so the jumping page's
		// current jump belongs to that athlete.
		state.SetCurrentCompetitor(a);

		using var competition = new CompetitionViewModel(_main, state);

		Assert.Equal([1, 2], competition.CompetitorsPageContext.FilteredCompetitors.ViewItems.Select(x => x.Bib));
		var jump = competition.JumpingPageContext.CurrentJump!;
		Assert.Same(a, jump.Model.Competitor);
		jump.Distance = 95.5m;
		(jump.StyleA, jump.StyleB, jump.StyleC, jump.StyleD, jump.StyleE) = (17.5m, 18.0m, 18.5m, 18.0m, 17.0m);

		// The style total drops the highest and lowest of the five marks, 18.5 and 17.0, leaving
		// 17.5 + 18.0 + 18.0 = 53.5; the total is 71.0 + 53.5 = 124.5.
		Assert.Equal(71.0m, jump.PointsDistance);
		Assert.Equal(53.5m, jump.PointsStyle);
		Assert.Equal(124.5m, jump.Points);
	}

	[Fact]
	public void LapsPage_AddsLapsToTheSelectedClass_UpToTheMaximum()
	{
		using var f = new CompetitionFixture(CompetitionType.Combined);
		var state = ServerStates.Create(f);
		SetRepository(f.Layer, f.Compute).SetState(state);
		using var competition = new CompetitionViewModel(_main, state);
		var laps = competition.LapsPageContext;

		// The page is focused first, as when it is opened, before any lap is added.
		laps.Focused();
		// The loop presses Add one more time than MaxLaps; the extra press adds nothing, so the
		// order numbers run from 1 to MaxLaps.
		for (var i = 0; i <= LapInfo.MaxLaps; i++)
			laps.AddLapCommand.Execute(null);

		Assert.Same(f.Class, laps.SelectedClass!.Model);
		Assert.Equal(Enumerable.Range(1, LapInfo.MaxLaps), laps.Laps.ViewItems.Select(x => x.OrderNumber));
	}
}
