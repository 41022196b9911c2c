/*
 * Edits the live message, starting from the current text, and offers localized preset messages to
 * choose from. Submit closes the dialog and keeps the text. Clear sets Message to null and then
 * closes. Both close with true, so a caller tells them apart only by Message.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class LiveMessageDialogVm : ViewModelBase, IDialogResultVmHelper
{
	private string? _message;

	public LiveMessageDialogVm(string? currentMessage)
	{
		Message = currentMessage;
	}

	/// <summary>
	/// Presets whose localized text is blank are left out. The array is built once, and Where
	/// filters it again on each enumeration.
	/// </summary>
	public IEnumerable<string> DefaultMessages { get; } = new string[]
	{
		R.LiveMessageDefaultScore.Get(),
		R.LiveMessageDefaultInterview.Get(),
		R.LiveMessageDefaultState.Get(),
		R.LiveMessageDefaultCourse.Get(),
		R.LiveMessageDefaultMedia.Get(),
		R.LiveMessageDefaultMedals.Get(),
		R.LiveMessageDefaultWeather.Get(),
		R.LiveMessageDefaultSnowCondition.Get(),
		R.LiveMessageDefaultSpeed.Get(),
		R.LiveMessageDefaultExternal.Get(),
		R.LiveMessageDefaultJury.Get(),
		R.LiveMessageDefaultVerdict.Get()
	}.Where(x => !string.IsNullOrWhiteSpace(x));

	public string? Message {
		get => _message;
		set {
			if (string.Equals(_message, value, StringComparison.Ordinal))
				return;

			_message = value;
			OnPropertyChanged();
		}
	}

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

	[RelayCommand]
	private void Clear()
	{
		// Message is cleared before the close is requested, so a handler of RequestCloseDialog
		// already sees null.
		Message = null;
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
	}

	[RelayCommand]
	private void Submit()
	{
		RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
	}
}
