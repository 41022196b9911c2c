/*
 * Shows an OBS client and the scenes it exposes. The Close command raises RequestCloseDialog with
 * a true result.
 */
using System;
using SelreLin.Localization.Properties;
using SelreLin.App.Net.ViewModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class ObsConfigDialogVm : IDialogResultVmHelper
{
	public ObsClientVm Client { get; }

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

	/// <summary>
	/// This reads the client's current scenes on every access, and it is null whenever the client's
	/// Scenes is null.
	/// </summary>
	public string[]? Scenes => Client.Scenes;

	public ObsConfigDialogVm(ObsClientVm client)
	{
		Client = client;
	}

	/// <summary>
	/// RelayCommand generates a CloseCommand property that runs this method.
	/// </summary>
	[RelayCommand]
	private void Close()
	{
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
	}
}
