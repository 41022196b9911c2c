/*
 * Loads online competitions for a picker dialog and lets the user close it with or without a
 * choice. RefreshAsync runs from the constructor and again whenever ShowAll changes, refilling the
 * bound collection newest first. Both commands end the dialog through RequestCloseDialog, with a
 * true result only when a competition is selected.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Net;
using SelreLin.Core.Net;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using Serilog;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class OnlineCompetitionDialogVm
	:ViewModelBase
	,IDialogResultVmHelper
{
	public ObservableCollection<OnlineCompetition> Competitions { get => _competitions; set { if (Equals(_competitions, value)) return; _competitions = value; OnPropertyChanged(nameof(Competitions)); } }
	
	public OnlineCompetition? SelectedCompetition { get => _selectedCompetition; set { if (Equals(_selectedCompetition, value)) return; _selectedCompetition = value; OnPropertyChanged(nameof(SelectCommand)); OnPropertyChanged(nameof(SelectedCompetition)); } }
	
	/// <summary>
	/// Toggling reloads from the server instead of filtering the current items, because hidden
	/// competitions were never added.
	/// </summary>
	public bool ShowAll { get => _showAll; set { if (_showAll == value) return; _showAll = value; OnPropertyChanged(nameof(ShowAll)); RefreshAsync(); } }
	
	private bool _showAll;
	
	public OnlineCompetitionDialogVm() {
		// Not awaited, so the list fills once the request finishes and any failure is only logged.
		RefreshAsync();
	}
	
	private async Task RefreshAsync()
	{
		try {
			// Cleared first so a repeated refresh replaces the items instead of appending to them.
			Competitions.Clear();
			var result = (await LiveUtil.GetCompetitions()).OrderByDescending(x=>x.StartTime);
			if(ShowAll)
				Competitions.AddRange(result);
			else
				Competitions.AddRange(result.Where(x=>x.DayPast != true));
		}
		catch (Exception ex) {
			Log.Error(ex, "Refresh online competitions");
		}
	}
	
	private OnlineCompetition? _selectedCompetition;
	
	private ObservableCollection<OnlineCompetition> _competitions = [];
	
	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;
	
	[RelayCommand]
	private void Create()
	{
		ProcessUtil.Open("https://www.event-portal.example/api/redirect?page=competitions");
		RequestCloseDialog?.Invoke(this,new RequestCloseDialogEventArgs(false));
	}
	
	[RelayCommand]
	private void Select()
	{
		// Without a selection the command does nothing and the dialog stays open.
		if(SelectedCompetition!=null)
			RequestCloseDialog?.Invoke(this,new RequestCloseDialogEventArgs(true));
	}
}
