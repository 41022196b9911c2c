/*
 * Backs the about dialog with a version line (the localized label plus the running application's
 * product version), a license line, and commands that close the dialog or open the website
 * address.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Core.Net;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using static SelreLin.Localization.Properties.RExtensions;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class AboutDialogVm : ViewModelBase, IDialogResultVmHelper
{
	public string VersionString => Instance_Text_Version + ": " + System.Windows.Forms.Application.ProductVersion;
	public string WebsiteUrl => "https://www.competition-software.example";

	/// <summary>
	/// There are three outcomes: no current license gives an empty string, a trial gives the
	/// formatted days-left message, and otherwise the label and licensed email are shown.
	/// </summary>
	public string LicenseString
	{
		get
		{
			var license = LicenseManager.CurrentLicense;

			if (license is null)
			{
				return "";
			}

			if (license.Trial)
			{
				return string.Format(Instance_Message_LicenseTrialDaysLeft, license.DaysLeft);
			}

			return Person_Text_Email + ": " + license.Email;
		}
	}
	
	/// <summary>
	/// Closes with a true result; nothing happens when no handler is attached.
	/// </summary>
	[RelayCommand]
	private void Close() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));

	[RelayCommand]
	private void Website() => ProcessUtil.Open(WebsiteUrl);

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;
}
