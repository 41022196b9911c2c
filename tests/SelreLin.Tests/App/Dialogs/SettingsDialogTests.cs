using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Dialogs.Settings;

namespace SelreLin.Tests.App.Dialogs;

/// <summary>The settings dialogs write the program's user settings; the collection keeps them from running beside the other users of Settings.Default.</summary>
[Collection("KModels database")]
public sealed class SettingsDialogTests : IDisposable
{
	/// <summary>
	/// Restores the default user settings so that values stored by Submit don't leak into other
	/// tests.
	/// </summary>
	public void Dispose() => Settings.Default.Reset();

	[Fact]
	public void CompactSecondsSubmitStoresTheEditedTable()
	{
		var seconds = new CompactSeconds();
		var vm = new CompactSecondsDialogVm(seconds);
		// Items1[1] is the table entry for 2 and Items2[19] the one for 40, as the Lookup asserts
		// show.
		vm.Items1[1].Seconds = 5;
		vm.Items2[19].Seconds = 99;

		Assert.True(vm.Run(vm.SubmitCommand));
		Assert.Equal(5, seconds.Lookup(2));
		Assert.Equal(99, seconds.Lookup(40));
		// A table loaded fresh from the saved setting must equal the edited one, which proves that
		// Submit persisted it.
		var saved = new CompactSeconds();
		saved.TryLoad(Settings.Default.CompactSeconds);
		Assert.Equal(seconds.List, saved.List);
	}

	/// <summary>Submit also names MessageBox (for a broken matrix), so it runs only on the Windows desktop.</summary>
	[SelreLin.Tests.App.ImportExport.SportsAdminKxmlTests.WindowsFact]
	public void PointsSubmitStoresFactorsBonusAndFinalMatrices()
	{
		var matrix = new KombiFinalMatrix();
		var vm = new PointsDialogVm(matrix);
		vm.KombiFactor = 1.5m;
		vm.LandingPoints6 = 2m;
		// BonusItems[4].Value3 ends up in Settings.Default.Kombi35.
		vm.BonusItems[4].Value3 = 9;
		var semi = vm.SemiFinalsItems;
		(semi[0].Value1, semi[1].Value1) = (semi[1].Value1, semi[0].Value1);

		Assert.True(vm.Run(vm.SubmitCommand));
		// The swapped pair in the semi-final column is reflected in the stored semi matrix.
		Assert.Equal([2, 4, 5, 7, 10, 1, 3, 6, 8, 9], matrix.GetSemiMatrix());
		Assert.Equal(matrix.Serialize(), Settings.Default.KombiMatrix);
		Assert.Equal((1.5m, 2m, 9), (Settings.Default.KombiFactor, Settings.Default.LandingPoints6, Settings.Default.Kombi35));
	}
}
