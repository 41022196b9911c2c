/*
 * Lets the user pick one of the currently available serial ports in a settings dialog, and starts
 * a DaldemexS3Server on that port only if the dialog is confirmed. A dismissed or cancelled dialog
 * starts nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using SelreLin.App.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.Lib;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.Servers;
using SelreLin.Servers.Types;

namespace SelreLin.App.Net.ViewModel;

public class DaldemexS3ServerVm(ServerManager serverManager) : ServerVm<DaldemexS3Server>(serverManager)
{
    protected override Task OnStartAsync()
    {
        var portDialog = new DropdownDialogVm(R.DaldemexS3_COM_Port.Get(), Serial.GetAvailablePorts().Cast<object>().ToArray(), null);
        if (new InputDialogService().ShowDialog(R.Server_Settings.Get(), portDialog).GetValueOrDefault())
        {
            // A missing selection becomes an empty port name rather than cancelling the start.
            Start(new DaldemexS3Server(ServerManager, portDialog.SelectedItem as string ?? string.Empty));
        }

        return Task.CompletedTask;
    }
}
