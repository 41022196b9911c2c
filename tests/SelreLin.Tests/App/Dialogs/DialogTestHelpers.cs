using System.Windows.Input;
using SelreLin.MVVM.Services;

namespace SelreLin.Tests.App.Dialogs;

internal static class DialogTestHelpers
{
	/// <summary>Runs the dialog's command and returns the result it closes with (null: it stayed open).</summary>
	public static bool? Run(this IDialogResultVmHelper vm, ICommand command)
	{
		// Stays null if the command never raises RequestCloseDialog, which means the dialog stayed
		// open.
		bool? result = null;
		void Closed(object sender, RequestCloseDialogEventArgs e) => result = e.DialogResult;
		vm.RequestCloseDialog += Closed;
		command.Execute(null);
		// Unsubscribes so that later runs on the same view model don't write into this result.
		vm.RequestCloseDialog -= Closed;
		return result;
	}
}
