/*
 * Controls a running live FIS server. It exposes the server and whether the competition is
 * combined, switches the server between Jumping and CrossCountry mode, and offers commands to
 * restart it, send a clear or close the dialog. Every server call is wrapped so that an exception
 * is logged and shown in an error dialog and does not propagate.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Live;
using SelreLin.App.Net.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class LiveFisControlDialogVm : ViewModelBase, IDialogResultVmHelper
{
	private bool _isCombined;

	public LiveFisControlDialogVm(Competition competition, LiveFisServerVm server)
	{
		Server = server;

		IsCombined = competition.Type == CompetitionType.Combined;
	}

	public LiveFisServerVm Server { get; }

	public bool IsCombined {
		get => _isCombined;
		set {
			if (_isCombined == value)
				return;

			_isCombined = value;
			OnPropertyChanged();
		}
	}

	public bool IsJumpingSelected {
		get => Server.Mode == LiveFisMode.Jumping;
		set {
			// Switching mode restarts the server. The getter always reads Server.Mode, and the
			// change notice is raised even when the restart fails, so a bound control re-reads the
			// mode the server actually has.
			if (value != IsJumpingSelected) {
				try {
					Server.Restart(value ? LiveFisMode.Jumping : LiveFisMode.CrossCountry);
				} catch (Exception ex) {
					Serilog.Log.Error(ex, "Change fis live mode");
					SelreLin.MVVM.Util.DialogUtils.ShowErrorDialog(ex);
				}
			}

			OnPropertyChanged();
		}
	}

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

	[RelayCommand]
	private void Resend()
	{
		try {
			// Resend restarts the server with no mode argument.
			Server.Restart();
		} catch (Exception ex) {
			Serilog.Log.Error(ex, "Live fis resend");
			SelreLin.MVVM.Util.DialogUtils.ShowErrorDialog(ex);
		}
	}

	[RelayCommand]
	private void Clear()
	{
		try {
			Server.SendClear();
		} catch (Exception ex) {
			Serilog.Log.Error(ex, "Live fis clear");
			SelreLin.MVVM.Util.DialogUtils.ShowErrorDialog(ex);
		}
	}

	[RelayCommand]
	private void Close()
	{
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
	}
}
