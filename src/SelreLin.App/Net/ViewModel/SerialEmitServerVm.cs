/*
 * Asks for a serial port and two hill ids, then starts a server only if the dialog was confirmed;
 * a null result counts as cancelled.
 */
using System.Threading.Tasks;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.Servers;

namespace SelreLin.App.Net.ViewModel;

public class SerialEmitServerVm(ServerManager serverManager) : ServerVm<SerialEmitServer>(serverManager)
{
    protected override Task OnStartAsync()
    {
        var vm = new SerialEmitServerDialogVm(Serial.GetAvailablePorts());
        if (new InputDialogService().ShowDialog(R.Server_Settings.Get(), vm) ?? false)
        {
            // A null port becomes an empty string.
            Start(new SerialEmitServer(ServerManager, vm.Port ?? "", [vm.HillId1, vm.HillId2]));
        }

        return Task.CompletedTask;
    }
}
