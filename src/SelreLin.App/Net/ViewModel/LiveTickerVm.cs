/*
 * Manages the live ticker that publishes the competition to an online competition.
 * SelectOnlineCompetition chooses the target, and OnStartAsync builds a LiveTicker from the
 * competition state and that competition's token. CanStart, CanStop and CanFinish depend on both
 * Competition and whether a server is Running, so they are re-announced when either one changes.
 * FinishAsync ends the online competition, either through the running server or through a
 * short-lived WsLiveInterface connection when none runs.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Services;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Core.Net;
using SelreLin.Discovery;
using SelreLin.Live;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Util;
using Serilog;

namespace SelreLin.App.Net.ViewModel;

#pragma warning disable CA1822
public partial class LiveTickerVm : ServerVm<LiveTicker>
{
    private OnlineCompetition? _competition;

    public LiveTickerVm(SelreLin.App.ViewModel.ServerManager serverManager) : base(serverManager)
    {
    }

    public OnlineCompetition? Competition
    {
        get => _competition;
        private set
        {
            if (Equals(_competition, value))
                return;
            _competition = value;

            // These flags are computed from Competition, so their bindings must be told they
            // changed with it.
            OnPropertyChanged(nameof(CanStart));
            OnPropertyChanged(nameof(CanStop));
            OnPropertyChanged(nameof(CanFinish));
            OnPropertyChanged(nameof(Competition));
        }
    }

    public bool CanStart => Competition != null && !Running;

    public bool CanStop => Competition != null && Running;

    public bool CanFinish => Competition != null;
    
    public void SetCompetition(OnlineCompetition? competition)
    {
        Competition = competition;
    }

    public async Task FinishAsync()
    {
        // The competition is captured before it is cleared, because its token is still needed to
        // finish it when no server is running.
        var competition = Competition;
        SetCompetition(null);

        if (Server == null)
        {
            // When Competition was already null and no server runs, nothing is sent.
            if (competition != null)
            {
                // With no running server, a temporary connection is opened with the competition
                // token, sent the finish, given one second, and then disconnected.
                var liveInterface = new WsLiveInterface(ServerManager.Session);
                await liveInterface.ConnectAsync(competition.Token);
                await liveInterface.FinishAsync();
                await Task.Delay(1000);
                await liveInterface.DisconnectAsync();
            }
        }
        else
        {
            await Server.FinishAsync();
            await Task.Delay(1000);
        }
    }
    
    protected override void ServerAdded(LiveTicker server)
    {
        UpdateProperties();
    }

    protected override void ServerRemoved(LiveTicker server)
    {
        UpdateProperties();
    }

    private void UpdateProperties()
    {
        // Adding or removing a server changes Running, so the three flags derived from it are
        // refreshed.
        SetPropertyChanged(nameof(CanStart));
        SetPropertyChanged(nameof(CanStop));
        SetPropertyChanged(nameof(CanFinish));
    }

    [RelayCommand]
    private async Task FinishLiveTicker()
    {
        if (MessageBox.Show(R.QueryFinishLiveTicker.Get(), R.LiveTicker.Get(), MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        try
        {
            // FinishAsync runs before StopAsync, so the finish goes through the server while it is
            // still present.
            await FinishAsync();
            await StopAsync();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Finishing live ticker");
            ex.ShowErrorDialog(R.FinishingLiveTickerFailed.Get());
        }
    }

    [RelayCommand]
    private void SelectOnlineCompetition()
    {
        try
        {
            var vm = new OnlineCompetitionDialogVm();
            var service = new OnlineCompetitionDialogService();
            if (service.ShowDialog(R.Competition.Get(), vm).GetValueOrDefault())
            {
                try
                {
                    // A confirmed dialog without a selection throws, and the inner handler logs it
                    // and shows an error.
                    if (vm.SelectedCompetition == null)
                        throw new InvalidOperationException();

                    // A competition that already has data needs an explicit OK before it is
                    // adopted; cancelling keeps the previous competition.
                    if (vm.SelectedCompetition.HasData &&
                        MessageBox.Show(R.QueryExternalLiveTicker.Get(), R.Warning.Get(), MessageBoxButton.OKCancel,
                            MessageBoxImage.Warning) != MessageBoxResult.OK)
                    {
                        return;
                    }

                    SetCompetition(vm.SelectedCompetition);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Selecting online competition");
                    ex.ShowErrorDialog();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Selecting online competition");
            ex.ShowErrorDialog();
        }
    }

    protected override async Task OnStartAsync()
    {
        using (await ServerManager.ReloadLock.ReaderLockAsync())
        {
            var state = ServerManager.State;
            if (state is null)
                return;

            var server = await LiveTicker.CreateAsync(
                new WsLiveInterface(ServerManager.Session),
                state.LiveDataProvider,
                state.StartLightsManager,
                Competition?.Token);
            Start(server);
        }
    }
}
