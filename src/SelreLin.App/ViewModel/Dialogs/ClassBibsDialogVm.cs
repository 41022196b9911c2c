/*
 * Lists the competition's classes as view models for a dialog whose submit command closes it with
 * a true result.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace SelreLin.App.ViewModel.Dialogs;

public partial class ClassBibsDialogVm : ViewModelBase, IDialogResultVmHelper
{
	public ClassBibsDialogVm(Competition competition)
	{
		// Classes with no first counting class round get a null key, which OrderBy places before
		// any number.
		Classes = competition.Classes
			.OrderBy(x => x.FirstCountingClassRound?.Order)
			.FindVm<ClassVm>();
	}

	public IEnumerable<ClassVm> Classes { get; }
	
	[RelayCommand]
	private void Submit() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));

	public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;
}
