/*
 * Tests that small input dialogs submit only valid values, using the Run helper, which returns the
 * close result or null if the dialog stays open.
 */
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Dialogs;

namespace SelreLin.Tests.App.Dialogs;

public class InputDialogTests
{
	/// <summary>
	/// 1.5 is a half-point step within range; 0.3 is not a half-point step; 25 is out of range.
	/// </summary>
	[Theory]
	[InlineData(1.5, true)]
	[InlineData(0.3, false)]
	[InlineData(25, false)]
	public void DeductionsSubmitOnlyHalfPointsInRange(decimal landing, bool submits)
	{
		var vm = new DeductionsDialogVm(0.5m, null, null) { Landing = landing };

		Assert.Equal(submits ? true : null, vm.Run(vm.SubmitCommand));
	}

	[Fact]
	public void CopySetupSetsTheChosenOptions()
	{
		var vm = new CopySetupDialogVm(["Classes", "Rounds"]);
		// Removing the first entry leaves "Classes" as the only selected option.
		vm.SelectedOptionsList.RemoveAt(0);

		Assert.True(vm.Run(vm.SubmitCommand));
		Assert.Equal(["Classes"], vm.GetSelectedOptions());
		Assert.True(vm.Options.Classes);
		Assert.False(vm.Options.Rounds);
	}

	[Fact]
	public void HillGatesSubmitOnlyWithEveryDistance()
	{
		var hill = new Hill("HS100", 90, 2.0m, 100) { GatesList = [70, 75, 80] };
		var vm = new HillGatesDialogVm(hill);

		// EndEdit commits the row edit; one missing distance is enough to block Submit.
		vm.Items[1].Distance = null;
		vm.Items[1].EndEdit();
		Assert.False(vm.CanSubmit);

		vm.Items[1].Distance = 76;
		vm.Items[1].EndEdit();
		Assert.True(vm.CanSubmit);
		Assert.Equal([70, 76, 80], vm.GetGatesList());
	}
}
