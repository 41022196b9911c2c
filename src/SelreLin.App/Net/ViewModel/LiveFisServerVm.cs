/*
 * Drives a live-FIS result server from the UI. ConfigureAsync turns the config dialog's input into
 * a LiveFisSettings and a chosen Class, then ReconfigureAsync stores them and tests the
 * connection. OnStartAsync later builds the LiveFisServer from the competition state, those
 * settings, the current Mode and the Class. Reset, Restart, SendClear and SendEnd act on the
 * shared Settings, Class and Mode state or forward to the running Server, and do nothing when no
 * server exists. Configuration must come before starting, because starting without Settings
 * throws.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Live;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Discovery;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.ViewModel.Dialogs;
using Serilog;

namespace SelreLin.App.Net.ViewModel;
#pragma warning disable CA1822
public partial class LiveFisServerVm : ServerVm<LiveFisServer>
{
    private LiveFisSettings? _settings;
    private Class? _class;
    private LiveFisMode _mode;

    public LiveFisServerVm(SelreLin.App.ViewModel.ServerManager serverManager) : base(serverManager)
    {
    }

    public bool Configured => Settings != null;

    public LiveFisSettings? Settings
    {
        get => _settings;
        private set
        {
            if (_settings == value)
                return;

            // Configured is computed from Settings, so its change must be announced here too, or
            // bindings on Configured would stay stale.
            _settings = value;
            OnPropertyChanged(nameof(Configured));
            OnPropertyChanged(nameof(Settings));
        }
    }

    public Class? Class
    {
        get => _class;
        private set
        {
            if (Equals(_class, value))
                return;
            _class = value;

            OnPropertyChanged();
        }
    }

    public LiveFisMode Mode
    {
        get => _mode;
        private set
        {
            if (_mode == value)
                return;

            _mode = value;
            OnPropertyChanged();
        }
    }

    public void Reset()
    {
        Settings = null;
        Class = null;
        // Jumping is also the mode ReconfigureAsync tests the connection with.
        Mode = LiveFisMode.Jumping;
    }

    public void Restart(LiveFisMode mode)
    {
        // Mode is set first so that the parameterless Restart passes the new mode to
        // Server.Restart.
        Mode = mode;
        Restart();
    }

    public void Restart()
    {
        Server?.Restart(Mode);
    }

    public void SendClear()
    {
        Server?.SendClear();
    }

    public void SendEnd()
    {
        Server?.SendEnd();
    }

    [RelayCommand]
    private async Task LiveFisSendRawAsync()
    {
        var valueDialogVm = new ValueDialogVm<string>("", "Command");
        var inputDialogService = new InputDialogService();
        if (!inputDialogService.ShowDialog("", valueDialogVm).GetValueOrDefault())
            return;

        try
        {
            if (Server != null)
                await Server.SendRawAsync(valueDialogVm.Value ?? "");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Send FIS xml");
            ex.ShowErrorDialog();
        }
    }

    /// <summary>
    /// With concurrent executions allowed, the command stays enabled while a previous configuration
    /// is still awaiting.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task ConfigureAsync()
    {
        var settings = Properties.Settings.Default;
        try
        {
            var state = ServerManager.State;
            if (state is null)
                return;

            if (state.Competition.EnableTeams)
            {
                DialogUtils.ShowErrorDialog(R.UnsupportedInTeams.Get());
                return;
            }

            var vm = new LiveFisConfigDialogVm(state.Competition, settings.LiveFisPassword);
            var service = new LiveFisConfigDialogService();
            if (!service.ShowDialog(R.LiveFis.Get(), vm).GetValueOrDefault())
                return;

            // The password is saved as soon as the dialog is confirmed, so it persists even when
            // the checks below reject the configuration.
            settings.LiveFisPassword = vm.Password;
            settings.Save();

            // Rejects the input unless a codex was entered, a class was picked and that class has
            // at least one competitor.
            if (!vm.Codex.HasValue || vm.Class is null || !vm.Class.Model.Competitors.Any())
            {
                DialogUtils.ShowErrorDialog(R.ErrorInvalidLiveFisXml.Get());
                return;
            }

#pragma warning disable 612
            var liveFisSettings = new LiveFisSettings
            {
                Host = vm.Host,
                PortJp = vm.PortJp,
                PortCc = vm.PortCc,
                Password = vm.Password,
                Codex = vm.Codex.Value,
                Gender = vm.Gender,
                Category = vm.Category,
                Discipline = vm.Discipline,
            };
#pragma warning restore 612
            await ReconfigureAsync(liveFisSettings, vm.Class.Model);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Configure live fis");
            ex.ShowErrorDialog();
        }
    }

    private async Task ReconfigureAsync(LiveFisSettings settings, Class cls)
    {
        // TryStopAsync is awaited before the new settings and class replace the old ones.
        await TryStopAsync();

        Settings = settings;
        Class = cls;

        // The connection is always tested in Jumping mode, whatever Mode currently holds.
        await LiveFisServer.TestConnectionAsync(Settings, LiveFisMode.Jumping);
    }

    [RelayCommand]
    private void Control()
    {
        var state = ServerManager.State;
        if (state is null)
            return;

        var vm = new LiveFisControlDialogVm(state.Competition, this);
        var service = new LiveFisControlDialogService();
        service.ShowDialog(R.LiveFis.Get(), vm);
    }

    protected override async Task OnStartAsync()
    {
        try
        {
            // The reader lock keeps State from being swapped by a reload while the server is built
            // from it.
            using (await ServerManager.ReloadLock.ReaderLockAsync())
            {
                var state = ServerManager.State;
                if (state is null)
                    return;

                var server = await LiveFisServer.CreateAsync(state,
                    Settings ?? throw new InvalidOperationException(),
                    Mode,
                    Class);
                Start(server);
            }
        }
        catch (LiveFisException exception)
        {
            Log.Error("Start live fis error: {Error}", exception.Message);
            exception.ShowErrorDialog();
        }
    }
}
