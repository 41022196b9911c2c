/*
 * Starts the Swiss Timing server from a dialog that lists the available serial ports and prefills
 * the saved TCP address and port. After confirmation the TCP settings are saved whichever mode was
 * picked. It then starts either a TCP client or a serial connection, and any other mode starts
 * nothing. Stopping uses the base behaviour.
 */
using System.Net.Http;
using System.Threading.Tasks;
using SelreLin.App.Business;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Lib;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers;
using Serilog;
using R = global::SelreLin.Localization.Properties.R;
using RExtensions = global::SelreLin.Localization.Properties.RExtensions;

namespace SelreLin.App.Net.ViewModel;

public class SwissTimingServerVm(ServerManager serverManager) : ServerVm<SwissTimingServer>(serverManager) {
    protected override Task OnStartAsync() {
        Settings settings = Settings.Default;
        SwissTimingServerDialogVm dialog = new(Serial.GetAvailablePorts(), settings.SwissTimingServerAddress, settings.SwissTimingServerPort);

        if (new InputDialogService().ShowDialog(RExtensions.Get(R.StTekmitn), dialog) == true) {
            settings.SwissTimingServerAddress = dialog.TcpAddress;
            settings.SwissTimingServerPort = dialog.TcpPort;
            settings.Save();

            switch (dialog.Mode) {
                case SwissTimingServerDialogVm.ServerMode.TcpClient:
                    Start(SwissTimingServer.CreateTcp(ServerManager, dialog.TcpAddress, dialog.TcpPort));
                    break;
                case SwissTimingServerDialogVm.ServerMode.Serial:
                    // A missing serial port is passed as an empty string. The serial port and baud
                    // rate are not saved to settings.
                    Start(SwissTimingServer.CreateSerial(ServerManager, dialog.SerialPort ?? string.Empty, dialog.SerialBaudRate));
                    break;
            }
        }

        // All work is synchronous, so a completed task is returned, also when the dialog is
        // cancelled.
        return Task.CompletedTask;
    }
}
