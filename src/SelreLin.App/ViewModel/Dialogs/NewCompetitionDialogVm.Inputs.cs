/*
 * Adds the dialog inputs for name and type. The combined-format input is added only if Type is
 * Combined when AddInputs runs.
 */
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ViewModel.Dialogs;

// The inputs of the new competition dialog.
public partial class NewCompetitionDialogVm
{
	private void AddInputs()
	{
		AddInput(new TextDialogInput(nameof(Name), R.Name.Get()));
		AddInput(new ItemDialogInput(nameof(Type), R.Type.Get(), typeof(CompetitionType)));
		if (Type == CompetitionType.Combined)
			AddInput(new ItemDialogInput(nameof(CombinedFormat), R.Combined.Get(), typeof(CombinedFormat)));
	}
}
