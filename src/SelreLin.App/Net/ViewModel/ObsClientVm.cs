/*
 * Exposes one optional OBS client to the UI. ToggleAsync connects with the configuration loaded
 * from settings, or disconnects if a client is already running. Every change of client goes
 * through SetClient, which raises change notices for Running and Scenes. The jump trigger and stop
 * methods catch and log errors instead of letting them escape.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Properties;
using SelreLin.App.Services;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Util;
using Serilog;

namespace SelreLin.App.Net.ViewModel;

public partial class ObsClientVm : PropertyChangedBase
{
    private ObsClient? _client;

    public ObsClientVm(ServerManager serverManager)
    {
        ServerManager = serverManager;
    }

    protected ServerManager ServerManager { get; }

    /// <summary>
    /// Uses the saved configuration, or default values if none has been saved.
    /// </summary>
    public ObsConfig Config { get; } = Settings.Default.ObsConfig ?? new ObsConfig();

    public bool Running => _client != null;

    public string[]? Scenes => _client?.Scenes;

    [RelayCommand]
    public async Task ToggleAsync()
    {
        try
        {
            if (Running)
            {
                await StopAsync();
                return;
            }
            // The configuration is saved before connecting, so it persists even when the
            // connection fails.
            Settings.Default.ObsConfig = Config;
            Settings.Default.Save();
            SetClient(await ObsClient.ConnectAsync(Config));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Toggle OBS client");
            DialogUtils.ShowErrorDialog(ex);
        }
    }

    [RelayCommand]
    private void Configure()
    {
        new ObsConfigDialogService().ShowDialog(R.ObsClient.Get(), new ObsConfigDialogVm(this));
    }

    /// <summary>
    /// Does nothing without a client; failures are logged as warnings and not shown to the user.
    /// </summary>
    public async Task JumpTriggerAsync()
    {
        try
        {
            if (_client is not null)
                await _client.JumpTriggerAsync();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "OBS jump trigger");
        }
    }

    public async Task TryStopAsync()
    {
        try
        {
            await StopAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Stop OBS client");
        }
    }

    private async Task StopAsync()
    {
        // The field is cleared before the await, so Running is already false while the old client
        // is being disposed.
        var client = _client;
        SetClient(null);
        if (client is not null)
            await client.DisposeAsync();
    }

    private void SetClient(ObsClient? client)
    {
        _client = client;
        OnPropertyChanged(nameof(Running));
        OnPropertyChanged(nameof(Scenes));
    }
}
