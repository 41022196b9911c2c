/*
 * Base view model that owns at most one running server of type T and starts or stops it from the
 * UI. Start subscribes to the server's Stopped event, stores it and calls the ServerAdded hook.
 * StopAsync unsubscribes, clears the reference and calls ServerRemoved before awaiting the
 * server's own stop. This makes Running false at once, and a server that stops by itself is torn
 * down through the same path. Subclasses supply OnStartAsync and may override the hooks and
 * OnStopAsync.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.ViewModel;
using SelreLin.Lib;
using SelreLin.MVVM;
using SelreLin.MVVM.Util;
using SelreLin.Servers;
using Serilog;

namespace SelreLin.App.Net.ViewModel;

public abstract partial class ServerVm<T>: PropertyChangedBase where T: ServerBase {
    private T? _server;

    protected T? Server {
        get => _server;
        private set {
            if (Equals(_server, value)) {
                return;
            }
            _server = value;
            // Running is derived from Server, so both notify.
            OnPropertyChanged(nameof(Running));
            OnPropertyChanged(nameof(Server));
        }
    }

    protected ServerVm(ServerManager serverManager) {
        ServerManager = serverManager;
    }

    public bool Running => Server != null;

    protected ServerManager ServerManager { get; }

    [RelayCommand]
    public async Task ToggleAsync() {
        // Captured before awaiting so the log names the action that was attempted, even if Running
        // changes meanwhile.
        bool shouldStop = Running;

        try {
            if (shouldStop) {
                await OnStopAsync();
            }
            else {
                await OnStartAsync();
            }
        }
        catch (Exception ex) {
            Log.Error(ex, "{Action} server", shouldStop ? "Stop" : "Start");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    public void Start(T server) {
        server.Stopped += Server_Stopped;
        Server = server;
        ServerAdded(server);
    }

    public async Task TryStopAsync() {
        try {
            await StopAsync();
        }
        catch (Exception ex) {
            Log.Error(ex, "Stop server {Name}", nameof(T));
        }
    }

    public Task StopAsync() {
        var server = Server;

        if (server is null) {
            return Task.CompletedTask;
        }

        // Unsubscribing and clearing first means a later call, or a Stopped event raised during
        // shutdown, finds nothing and returns a completed task.
        server.Stopped -= Server_Stopped;
        Server = null;
        ServerRemoved(server);

        if (server is ReceiverServer receiver) {
            receiver.InvalidateHandler();
        }

        // The server's own stop task is returned, so its failures reach the caller, such as
        // ToggleAsync's catch.
        return server.StopAsync();
    }

    protected virtual void ServerAdded(T server) {
    }

    protected virtual void ServerRemoved(T server) {
    }

    protected abstract Task OnStartAsync();

    protected virtual Task OnStopAsync() => StopAsync();

    private void Server_Stopped(object? sender, EventArgs e) {
        // Invoked by internal failure, StopAsync converted to void
        _ = Task.Run(async () => {
            try {
                // StopAsync changes bound properties and runs the subclass hooks, so it is resumed
                // on the UI dispatcher.
                await Application.Current.Dispatcher.SwitchTo();
                await StopAsync();
            }
            catch (Exception ex) {
                Log.Error(ex, "Stop server");
            }
        });
    }
}
