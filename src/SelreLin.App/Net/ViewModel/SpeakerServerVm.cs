/*
 * Controls the speaker HTTP server. Starting asks for elevation, shows a settings dialog and saves
 * the chosen port and toggles. It then creates the server from the current competition state's
 * live, start-light and TV providers while holding the reload lock's reader side. While a server
 * runs, the class exposes its address, adds discovery entries and forwards TV snapshot and event
 * messages built by the state's TV provider. Removing the server clears the address and the TV
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Core.Net;
using SelreLin.Discovery;
using SelreLin.Lib;
using SelreLin.Lib.Util;
using SelreLin.Live;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers.Types.Tv;
using Serilog;
using Message = SelreLin.Servers.Types.Tv.Message;
using R = global::SelreLin.Localization.Properties.R;
using RExtensions = global::SelreLin.Localization.Properties.RExtensions;

namespace SelreLin.App.Net.ViewModel;

public partial class SpeakerServerVm: ServerVm<SpeakerServer> {
    private string? _address;
    private bool _enableTv;

    public SpeakerServerVm(ServerManager serverManager): base(serverManager) {
    }

    public string? Address {
        get => _address;
        private set {
            if (string.Equals(_address, value, StringComparison.Ordinal)) {
                return;
            }
            _address = value;
            OnPropertyChanged();
        }
    }

    public bool EnableTv {
        get => _enableTv;
        private set {
            if (_enableTv == value) {
                return;
            }
            _enableTv = value;
            OnPropertyChanged();
        }
    }

    public void EnumerateServices(List<ResponseService> services) {
        if (Server == null) {
            return;
        }

        // The web service is always advertised on the server's port, and the TV entry only when
        // the server was created with TV enabled.
        services.Add(new ResponseService(Server.Port, "selrelin:web", 1, null));
        if (Server.EnableTv) {
            services.Add(new ResponseService(Server.Port, "selrelin:tv", 1, null));
        }
    }

    [RelayCommand]
    private void ResendTv() {
        // A resend pushes athlete, status and info, but not speed or distance.
        SendTv(true, true, true, false, false);
    }

    public void SendTv(bool athlete = false, bool status = false, bool info = false, bool speed = false, bool distance = false) {
        try {
            // Nothing is sent when no state is loaded or no message is produced. Exceptions are
            // logged and swallowed, so callers carry on.
            Message? message = ServerManager.State?.TvDataProvider.CreateMessage(athlete, status, info, speed, distance);
            if (message is not null) {
                Server?.HandleTvMessage(message);
            }
        }
        catch (Exception e) {
            Log.Error(e, "Send tv");
        }
    }

    public void SendTvEventDsq(Jump jump) {
        SendTvEvent(MessageEventType.Dsq, jump);
    }

    public void SendTvEventNps(Jump jump) {
        SendTvEvent(MessageEventType.Nps, jump);
    }

    private void SendTvEvent(MessageEventType type, Jump jump) {
        // Events are dropped unless the running server has TV enabled. EnableTv is false whenever
        // no server runs.
        if (!EnableTv) {
            return;
        }

        Message? message = ServerManager.State?.TvDataProvider.CreateEventMessage(type, jump);

        if (message is not null) {
            Server?.HandleTvMessage(message);
        }
    }

    protected override void ServerAdded(SpeakerServer server) {
        string? address = SelreLin.Lib.Net.GetLocalAddress();
        address = "http://" + (address ?? "localhost");

        if (server.Port != 80) {
            address += $":{server.Port}";
        }
        Address = address;
        EnableTv = server.EnableTv;
    }

    protected override void ServerRemoved(SpeakerServer server) {
        Address = null;
        EnableTv = false;
    }

    protected override async Task OnStartAsync() {
        // Without elevation, Yes calls ApplicationUtil.Restart(true) and No aborts the start.
        if (!ApplicationUtil.IsElevated()) {
            if (MessageBox.Show(RExtensions.Get(R.HttpServerChangesToLocaltestMe), RExtensions.Get(R.Warning), MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                MessageBoxResult.Yes) {
                ApplicationUtil.Restart(true);
            }
            else {
                return;
            }
        }

        SpeakerServerDialogVm dialog = new(
            Settings.Default.SpeakerServerPort,
            Settings.Default.EnableStartLights,
            Settings.Default.StartLightsToggled,
            LicenseManager.HasFeature(LicenseFeature.Tv),
            Settings.Default.TvToggled
        );
        if (new InputDialogService().ShowDialog(RExtensions.Get(R.HttpServer), dialog) == true) {
            ushort port = (ushort) dialog.Port;

            Settings.Default.SpeakerServerPort = port;
            Settings.Default.StartLightsToggled = dialog.EnableStartLights;
            Settings.Default.TvToggled = dialog.EnableTv;
            Settings.Default.Save();

            // The reader lock keeps a reload from swapping the state while the server is built
            // from it. With no state loaded, the settings stay saved but no server starts and no
            // browser opens.
            using (await ServerManager.ReloadLock.ReaderLockAsync()) {
                CompetitionState? state = ServerManager.State;

                if (state is null) {
                    return;
                }

                state.StartLightsManager.Enabled = dialog.EnableStartLights;
                Start(await SpeakerServer.CreateAsync(state.LiveDataProvider, state.StartLightsManager, state.TvDataProvider, port, dialog.EnableTv));
            }

            // Opens the local page on the saved port, not on the displayed network address.
            SelreLin.Lib.ProcessUtil.Open("http://localhost:" + Settings.Default.SpeakerServerPort);
        }
    }

    protected override async Task OnStopAsync() {
        // Start lights are switched off under the same reader lock before the server is stopped.
        using (await ServerManager.ReloadLock.ReaderLockAsync()) {
            CompetitionState? state = ServerManager.State;

            if (state is not null) {
                state.StartLightsManager.Enabled = false;
            }
        }
        await StopAsync();
    }
}
