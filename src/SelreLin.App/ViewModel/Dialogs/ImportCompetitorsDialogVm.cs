/*
 * Asks whether existing competitors should be kept during an import, through one yes/no input
 * whose KeepExisting value defaults to true.
 */
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class ImportCompetitorsDialogVm : InputDialogVm
{
	private bool _keepExisting;

	public bool KeepExisting
	{
		get
		{
			return _keepExisting;
		}
		set
		{
			if (_keepExisting != value)
			{
				_keepExisting = value;
				OnPropertyChanged(nameof(KeepExisting));
			}
		}
	}

	public ImportCompetitorsDialogVm()
	{
		AddInput(new BoolDialogInput(nameof(KeepExisting), R.CCImportExistingCompetitorsKeep.Get()));
		KeepExisting = true;
	}
}
