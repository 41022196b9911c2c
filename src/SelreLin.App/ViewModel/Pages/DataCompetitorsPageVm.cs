/*
 * Page view model for competitor master data. The constructor wraps the repository's competitor
 * collection in a searchable view and keeps it until Dispose detaches it. Add, delete and
 * reference-replacement commands each run through a dialog or confirmation first and change data
 * only through EntityLayer. The page also exposes club, district, team, nation and gender lists
 * alongside the current selection.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelreLin.App.ViewModel.Pages;

public partial class DataCompetitorsPageVm : MainViewModel.PageBase
{
	#region Constructors

	public DataCompetitorsPageVm(MainViewModel mainContext) : base(mainContext)
	{
		// The wrapper's selectors read the full name and the FIS code turned into text.
		FilteredCompetitors
			= EntityRepository
			.DataCompetitors
			.WrapViewSearchable(x => x.Fullname,
			x => x.Fullname,
			x => x.FISCode.ToString());
	}

	#endregion Constructors

	#region Properties

	public IEnumerable<string> Clubs => EntityRepository.Clubs;
	public IEnumerable<string> Districts => EntityRepository.Districts;
	/// <summary>
	/// Built once per page instance and holds every member of Gender.
	/// </summary>
	public Array GenderTypes { get; } = Enum.GetValues(typeof(Gender));
	public SearchableViewWrapper<DataCompetitorVm> FilteredCompetitors { get; }
	public IEnumerable<string> Teams => EntityRepository.Teams;
	public IEnumerable<string> Nations => FisNations.Nations;

	public DataCompetitorVm SelectedCompetitor
	{
		get => _SelectedCompetitor;
		set
		{
			// Assigning the same instance again, or null over null, raises no PropertyChanged.
			if (Equals(_SelectedCompetitor, value)) return;
			_SelectedCompetitor = value;
			OnPropertyChanged(nameof(SelectedCompetitor));
		}
	}

	#endregion Properties

	#region Methods

	public void Focused()
	{
		// Each call empties the search text, so whatever was typed before is discarded.
		FilteredCompetitors.SearchQuery = "";
	}

	public void SetSelectedCompetitor(DataCompetitorVm competitor)
	{
		SelectedCompetitor = competitor;
	}

	[RelayCommand]
	private void ShowFis(DataCompetitorVm? dataCompetitor)
	{
		// A null competitor passes a null FIS code on to Common.ShowFisCompetitor.
		Common.ShowFisCompetitor(dataCompetitor?.FISCode);
	}

	[RelayCommand]
	private void AddCompetitor()
	{
		AddCompetitorFind();
	}

	public DataCompetitorVm? AddCompetitorFind()
	{
		DataCompetitorDialogVm model = new();
		InputDialogService dialogService = new();
		// The flow continues only on an explicit true; false or a null dialog result ends it with
		// null.
		bool? result = dialogService.ShowDialog(R.Competitor_Add.Get(), model);
		if (result != true)
		{
			return null;
		}

		// The null-forgiving operators assume the dialog has filled in first and last name.
		var entity = new DataCompetitor(
					model.Firstname!,
					model.Lastname!,
					model.FISCode)
		{ Birthdate = model.Birthdate, Club = model.Club, District = model.District, Team = model.Team, Nation = model.Nation, Seed = model.Seed, Gender = model.Gender };

		// The entity is stored first, then its view model is looked up, so callers receive the Vm
		// for the stored entity, or null if none is found.
		return EntityLayer.AddDataCompetitor(entity).FindVm<DataCompetitorVm>();
	}

	[RelayCommand]
	private void DeleteCompetitor(DataCompetitorVm? competitor)
	{
		if (competitor == null) return;

		// The competitor is removed only after the user confirms.
		if (DialogUtils.ShowDeleteConfirmation(R.Competitor_Delete.Get(), competitor.Fullname))
		{
			EntityLayer.RemoveDataCompetitor(competitor.Model!);
		}
	}

	[RelayCommand]
	private void ReplaceReferences(DataCompetitorVm competitor)
	{
		// The parameter is declared non-nullable, but a command can still pass null, so it is
		// checked.
		if (competitor == null) return;
		var selection = DialogHelpers.SelectCompetitor(R.Competitor_Replace.Get(), [competitor]);
		if (selection == null) return;

		var result = MessageBox.Show(R.Message_Replace_Warning.Get(),
				R.Competitor_Replace_Tooltip.Get(),
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning);
		if (result != MessageBoxResult.Yes)
		{
			return;
		}

		// The count decides the message: 0 gives "nothing replaced", 1 gives the duplicate-only
		// message, and any higher count, for example 4, is formatted into the counted message.
		var count = EntityLayer.ReplaceDataCompetitorReferences(competitor.Model!, selection.Model!);
		if (count == 0)
		{
			MessageBox.Show(R.Message_Replace_NothingReplaced.Get());
			return;
		}

		if (count == 1)
		{
			MessageBox.Show(R.Message_Replace_JustDupe.Get());
			return;
		}

		MessageBox.Show(string.Format(R.Message_Replace_Counted.Get(), count), R.D_Replace.Get());
	}

	public override void Dispose()
	{
		// The wrapper is detached before the base page is disposed.
		FilteredCompetitors.Detach();
		base.Dispose();
	}

	#endregion Methods

	#region Fields

	/// <summary>
	/// Starts as null until a competitor is selected, although the field type is non-nullable.
	/// </summary>
	private DataCompetitorVm _SelectedCompetitor;

	#endregion Fields
}
