/*
 * Page view model for the hill list. It wraps the repository's hills in a searchable view, adds
 * hills from a dialog, edits a hill's gate list in a separate dialog and deletes hills after
 * confirmation. Every change goes through EntityLayer, and Dispose detaches the wrapper.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;

namespace SelreLin.App.ViewModel.Pages;

public partial class HillsPageVm : MainViewModel.PageBase
{
	#region Constructors

	public HillsPageVm(MainViewModel mainContext) : base(mainContext)
	{
		// The selectors read the K point, the name, the K point as text and the hill size as text.
		FilteredHills = EntityRepository.Hills
		.WrapViewSearchable(x => x.KPoint,
			x => x.Name,
			x => x.KPointString,
			x => x.HillSize.ToString());
	}

	#endregion Constructors

	#region Properties

	public SearchableViewWrapper<HillVm> FilteredHills { get; }

	#endregion Properties

	#region Methods

	public void Focused()
	{
		FilteredHills.SearchQuery = "";
	}

	[RelayCommand]
	private void AddHill()
	{
		AddHillFind();
	}

	public HillVm? AddHillFind()
	{
		HillDialogVm model = new();
		InputDialogService dialogService = new();
		bool? result = dialogService.ShowDialog(R.Hill_Add.Get(), model);
		if (result != true)
		{
			return null;
		}

		// A missing K point or meter value becomes 0 or 0m, while the other optional values are
		// passed on unchanged.
		var entity = new Hill(
					model.Name!,
					model.KPoint ?? 0,
					model.MeterValue ?? 0m,
					model.HillSize,
					model.HillRecord,
					model.GateFactor,
					model.JuryDistance);

		return EntityLayer.AddHill(entity).FindVm<HillVm>();
	}

	[RelayCommand]
	private void EditHill(HillVm? item)
	{
		if (item == null) return;
		var model = new HillGatesDialogVm(item.Model!);
		var dialogService = new HillGatesDialogService();
		bool? result = dialogService.ShowDialog(R.GatesList_Edit.Get(), model);

		// The gate list is written back and saved only on true, so cancelling leaves the entity's
		// list as it was.
		if (result == true)
		{
			item.Model!.GatesList = model.GetGatesList();
			EntityLayer.SaveChanges();
		}
	}

	[RelayCommand]
	private void DeleteHill(HillVm? item)
	{
		if (item == null) return;

		// Name! assumes every listed hill has a name.
		if (DialogUtils.ShowDeleteConfirmation(R.Hill_Delete.Get(), item.Name!))
		{
			EntityLayer.RemoveHill(item.Model!);
		}
	}

	public override void Dispose()
	{
		// The wrapper is detached before base disposal.
		FilteredHills.Detach();
		base.Dispose();
	}

	#endregion Methods
}
