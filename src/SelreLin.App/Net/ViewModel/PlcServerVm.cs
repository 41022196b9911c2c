/*
 * Asks for PLC server settings in a dialog that is filled with the serial ports found and the
 * saved TCP address and port. Nothing starts if the dialog is not confirmed; otherwise the chosen
 * mode selects which PlcServer factory creates the server passed to Start. The method finishes
 * synchronously and returns a completed task.
 */
using System.Threading.Tasks;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.Servers;

namespace SelreLin.App.Net.ViewModel;

public class PlcServerVm(ServerManager serverManager) : ServerVm<PlcServer>(serverManager)
{
    protected override Task OnStartAsync()
    {
        Settings settings = Settings.Default;
        PlcServerDialogVm dialog = new(Serial.GetAvailablePorts(), settings.PlcServerAddress, settings.PlcServerPort);

        if (new InputDialogService().ShowDialog(R.Server_Settings.Get(), dialog) == true)
        {
            // Address and port are saved whichever mode is chosen, including serial.
            settings.PlcServerAddress = dialog.TcpAddress;
            settings.PlcServerPort = dialog.TcpPort;
            settings.Save();

            switch (dialog.Mode)
            {
                case PlcServerDialogVm.ServerMode.TcpClient:
                    Start(PlcServer.CreateTcpClient(ServerManager, dialog.TcpAddress, dialog.TcpPort));
                    break;
                case PlcServerDialogVm.ServerMode.TcpServer:
                    Start(PlcServer.CreateTcpServer(ServerManager, dialog.TcpPort));
                    break;
                case PlcServerDialogVm.ServerMode.Serial:
                    // A missing port selection is passed on as an empty string.
                    Start(PlcServer.CreateSerial(ServerManager, dialog.SerialPort ?? string.Empty, dialog.SerialBaudRate));
                    break;
            }
        }

        return Task.CompletedTask;
    }
}
