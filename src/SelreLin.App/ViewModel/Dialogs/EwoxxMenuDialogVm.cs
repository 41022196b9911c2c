/*
 * Shows a menu of four buttons, and each runs a command taken from the given client view model.
 * The resend button gets an extra red brush, built from RGB 255, 81, 81.
 */
using System.Windows.Media;
using SelreLin.App.Net.ViewModel;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class EwoxxMenuDialogVm : InputDialogVm
{
    public EwoxxMenuDialogVm(EwoxxClientVm clientVm)
    {
        AddInput(new ButtonDialogInput("Import event data", clientVm.ImportEventCommand));
        AddInput(new ButtonDialogInput("Import athletes", clientVm.ImportAthletesCommand));
        AddInput(new ButtonDialogInput("Import starting order", clientVm.ImportStartOrderCommand));
        AddInput(new ButtonDialogInput("Resend round data", clientVm.ResendCommand, new SolidColorBrush(Color.FromRgb(255, 81, 81))));
    }
}
