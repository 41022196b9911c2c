/*
 * Drives a JudgeServer from the UI side. It starts the server with an optional equipment-control
 * password and an optional wind-system connection, and exposes the server's state as bindable
 * properties. It also broadcasts judge alerts and the current competitor, and passes wind results
 * to ServerManager. Wind requests go through the nested WindInterface, which looks up the running
 * server's wind client on every call. Status events from that client are subscribed in
 * ServerAdded, applied under _windStatusLock to WindString and HillMismatch, and then re-raised to
 * WindInterface subscribers. ServerRemoved unsubscribes and pushes a null status so the display
 * and those subscribers are cleared.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.Discovery;
using SelreLin.Lib;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.Util;
using SelreLin.MVVM.View.Dialogs;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SelreLin.App.Net.ViewModel
{
    public partial class JudgeServerVm : ServerVm<JudgeServer>
    {
        /// <summary>
        /// Implements IWindClient by reaching through parent.Server to the current server's
        /// WindClient on each call, so the one instance stays usable across server restarts. With
        /// no server or no wind client, the request methods throw InvalidOperationException,
        /// IsConnected is false and ConvertToTimestamp returns null.
        /// </summary>
        public class WindInterface : IWindClient
        {
            private JudgeServerVm parent;

            public WindInterface(JudgeServerVm parent)
            {
                this.parent = parent;
            }

            public event EventHandler<WindStatusEventArgs> ReceivedStatus;

            /// <summary>
            /// Called by the parent from WindClient_ReceivedStatus, after the parent has already
            /// applied the status to its own properties.
            /// </summary>
            internal void HandleStatus(WindStatusEventArgs e)
            {
                ReceivedStatus?.Invoke(this, e);
            }

            public bool IsConnected => parent.Server?.WindClient != null;

            public long? ConvertToTimestamp(DateTime? time) => parent.Server?.WindClient?.ConvertToTimestamp(time);

            public Task<WindDataEventArgs> CreateResultAsync(
                int cid,
                int kpoint,
                int hillSize,
                long? time1,
                long? time2,
                decimal? distance,
                string round,
                string bib) => ExecuteOrThrow(client => client.CreateResultAsync(cid, kpoint, hillSize, time1, time2, distance, round, bib));

            public Task<WindDataEventArgs> GetResultAsync(int cid, string round, string bib) => ExecuteOrThrow(client => client.GetResultAsync(cid, round, bib));

            public Task<WindStatus> StartAsync(bool abort, int cid, string round, string bib) => ExecuteOrThrow(client => client.StartAsync(abort, cid, round, bib));

            /// <summary>
            /// Returns a completed task without contacting the wind system while DisplayWindSpeed
            /// is off. This check and the WindEnabled check in the parent's UpdateWindSpeedAsync
            /// must both pass before a speed is sent.
            /// </summary>
            public Task UpdateWindSpeedAsync(decimal speed)
            {
                if (!parent.DisplayWindSpeed)
                {
                    return Task.CompletedTask;
                }

                return ExecuteOrThrow(client => client.UpdateWindSpeedAsync(speed));
            }

            /// <summary>
            /// Resolves the client once per call and hands it to the action. The pattern match
            /// rejects both a missing server and a server without a wind client. The generic
            /// overload below does the same and returns the action's result.
            /// </summary>
            private async Task ExecuteOrThrow(Func<WindClient, Task> action)
            {
                if (parent.Server?.WindClient is not { } client)
                {
                    throw new InvalidOperationException();
                }

                await action.Invoke(client);
            }

            private async Task<T> ExecuteOrThrow<T>(Func<WindClient, Task<T>> action)
            {
                if (parent.Server?.WindClient is not { } client)
                {
                    throw new InvalidOperationException();
                }

                return await action.Invoke(client);
            }
        }

        public WindInterface WindClient { get; }

        private string address;

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only on a real change. Address
        /// holds the local address while a server is added and null after removal.
        /// </summary>
        public string Address
        {
            get => address;
            private set
            {
                if (string.Equals(address, value, StringComparison.Ordinal))
                {
                    return;
                }

                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        private string windString;

        public string WindString
        {
            get => windString;
            private set
            {
                if (string.Equals(windString, value, StringComparison.Ordinal))
                {
                    return;
                }

                windString = value;
                OnPropertyChanged(nameof(WindString));
            }
        }

        private bool windEnabled;

        /// <summary>
        /// Set from WindClient.IsConnected when a server is added and cleared on removal. While it
        /// is false, SetWindStatusLocked blanks the wind display.
        /// </summary>
        public bool WindEnabled
        {
            get => windEnabled;
            private set
            {
                if (windEnabled == value)
                {
                    return;
                }

                windEnabled = value;
                OnPropertyChanged(nameof(WindEnabled));
            }
        }

        private bool hillMismatch;

        public bool HillMismatch
        {
            get => hillMismatch;
            private set
            {
                if (hillMismatch == value)
                {
                    return;
                }

                hillMismatch = value;
                OnPropertyChanged(nameof(HillMismatch));
            }
        }

        private bool displayWindSpeed;

        /// <summary>
        /// Set from the start dialog; gates wind speed forwarding in
        /// WindInterface.UpdateWindSpeedAsync.
        /// </summary>
        public bool DisplayWindSpeed
        {
            get => displayWindSpeed;
            set
            {
                if (displayWindSpeed == value)
                {
                    return;
                }

                displayWindSpeed = value;
                OnPropertyChanged(nameof(DisplayWindSpeed));
            }
        }

        /// <summary>
        /// Last status received, or null. It is written only through SetWindStatusLocked while
        /// _windStatusLock is held, so RefreshWindStatus and the event handler apply statuses one
        /// at a time.
        /// </summary>
        private WindStatus _currentWindStatus;
        private readonly object _windStatusLock = new();

        public JudgeServerVm(ServerManager serverManager)
            : base(serverManager)
        {
            WindClient = new WindInterface(this);
        }

        /// <summary>
        /// Adds one fixed service entry to the caller's list while the server runs and leaves the
        /// list unchanged otherwise.
        /// </summary>
        public void EnumerateServices(List<ResponseService> services)
        {
            if (Running)
            {
                services.Add(new ResponseService(8001, "selrelin:judge-tcp", 1, null));
            }
        }

        /// <summary>
        /// Reapplies the stored status against the current hill, for example after the hill in
        /// ServerManager.State has changed, without waiting for a new status from the wind system.
        /// </summary>
        public void RefreshWindStatus()
        {
            lock (_windStatusLock)
            {
                SetWindStatusLocked(_currentWindStatus);
            }
        }

        /// <summary>
        /// Broadcasts the current competitor's computed order, bib, FIS code and full name through
        /// Server. Nothing is sent when there is no state or no current competitor, and FISCode and
        /// Name are null without a DataCompetitor. Failures are logged and shown, not thrown.
        /// </summary>
        public void BroadcastJudgeCompetitor()
        {
            try
            {
                var state = ServerManager.State;
                if (state == null)
                {
                    return;
                }

                var competitor = state.CurrentCompetitor;
                if (competitor == null)
                {
                    return;
                }

                var computed = state.Compute[competitor];
                var judgeCompetitor = new JudgeCompetitor
                {
                    Order = computed.SelectedOrder,
                    Bib = competitor.DisplayBib,
                    FISCode = competitor.DataCompetitor?.FISCode,
                    Name = competitor.DataCompetitor?.Fullname,
                };
                Server?.Broadcast(judgeCompetitor);
            }
            catch (Exception e)
            {
                Log.Error(e, "Broadcast judge competitor");
                DialogUtils.ShowErrorDialog(e);
            }
        }

        /// <summary>
        /// The caller must hold _windStatusLock. The status is stored before any check so that
        /// RefreshWindStatus can show it later even if wind is disabled now. The display is then
        /// cleared if wind is disabled or the status has no hill.
        /// </summary>
        private void SetWindStatusLocked(WindStatus status)
        {
            _currentWindStatus = status;

            var currentHill = ServerManager.State?.CurrentHill;
            if (!WindEnabled || status?.Hill == null)
            {
                WindString = null;
                HillMismatch = false;
                return;
            }

            // Hillsize mode shows and compares hill size; any other mode uses the K-point. The 0.#
            // format drops a zero fraction, so 140 shows as HS140 and 120.5 as HS120.5.
            if (status.Hill.Mode == WindHillMode.Hillsize)
            {
                WindString = $"HS{status.Hill.HillSize:0.#}";
                // A missing hill or hill size becomes null; otherwise the value is converted to
                // decimal for the comparison below.
                var currentHillSize = currentHill?.HillSize is { } hillSize ? (decimal)hillSize : null as decimal?;
                var windHillSize = status.Hill.HillSize;
                // The values match when both are null or both hold the same number. Current 140
                // against wind 140 is no mismatch, null against 140 is a mismatch, and null
                // against null is no mismatch because the HasValue test agrees even though both
                // defaults are 0.
                HillMismatch = !(currentHillSize.GetValueOrDefault() == windHillSize.GetValueOrDefault() && currentHillSize.HasValue == windHillSize.HasValue);
            }
            else
            {
                WindString = $"K{status.Hill.Kpoint:0.#}";
                var currentKPoint = currentHill?.KPoint is { } kPoint ? (decimal)kPoint : null as decimal?;
                var windKPoint = status.Hill.Kpoint;
                HillMismatch = !(currentKPoint.GetValueOrDefault() == windKPoint.GetValueOrDefault() && currentKPoint.HasValue == windKPoint.HasValue);
            }
        }

        /// <summary>
        /// The status is applied under the lock and forwarded after the lock is released, so
        /// subscriber handlers never run inside _windStatusLock.
        /// </summary>
        private void WindClient_ReceivedStatus(object sender, WindStatusEventArgs e)
        {
            lock (_windStatusLock)
            {
                SetWindStatusLocked(e.Status);
            }

            WindClient.HandleStatus(e);
        }

        [RelayCommand]
        private void AlertJudge(string name)
        {
            if (name == null)
            {
                return;
            }

            try
            {
                AlertJudges((JudgeType)Enum.Parse(typeof(JudgeType), name));
            }
            catch (Exception e)
            {
                Log.Error(e, "Alert judge");
                DialogUtils.ShowErrorDialog(e, RExtensions.Get(R.AlertJudges));
            }
        }

        [RelayCommand]
        private void AlertJudges()
        {
            try
            {
                var jump = ServerManager.State?.CurrentJump;
                if (jump == null)
                {
                    return;
                }

                var judges = new List<JudgeType>();
                if (!jump.Distance.HasValue)
                {
                    judges.Add(JudgeType.Distance);
                }

                if (!jump.Speed.HasValue)
                {
                    judges.Add(JudgeType.Speed);
                }

                if (!jump.StyleA.HasValue)
                {
                    judges.Add(JudgeType.StyleA);
                }

                if (!jump.StyleB.HasValue)
                {
                    judges.Add(JudgeType.StyleB);
                }

                if (!jump.StyleC.HasValue)
                {
                    judges.Add(JudgeType.StyleC);
                }

                if (!jump.StyleD.HasValue)
                {
                    judges.Add(JudgeType.StyleD);
                }

                if (!jump.StyleE.HasValue)
                {
                    judges.Add(JudgeType.StyleE);
                }

                if (jump.LandingValue == 0)
                {
                    judges.Add(JudgeType.Video);
                }

                AlertJudges(judges.ToArray());
            }
            catch (Exception e)
            {
                Log.Error(e, "Alert judges");
                DialogUtils.ShowErrorDialog(e, RExtensions.Get(R.AlertJudges));
            }
        }

        /// <summary>
        /// Puts all given judge types into one JudgeAlert. An empty array sends nothing, and
        /// without a running server the broadcast is skipped.
        /// </summary>
        private void AlertJudges(params JudgeType[] judges)
        {
            if (judges.Length == 0)
            {
                return;
            }

            var alert = new JudgeAlert(judges);
            Server?.Broadcast(alert);
        }

        [RelayCommand]
        private Task GetCurrentWindAsync()
        {
            var jump = ServerManager.State?.CurrentJump;
            if (jump == null)
            {
                return Task.CompletedTask;
            }

            return GetWindAsync(jump);
        }

        /// <summary>
        /// Fetches wind for a jump and never passes an exception to the caller. A jump ready for
        /// the wind fallback first needs a green time and a new speed time confirmed in a dialog;
        /// without either, no request is made. Authentication failures get a plain message box, and
        /// every other error gets an error dialog.
        /// </summary>
        public async Task GetWindAsync(Jump jump)
        {
            if (jump == null)
            {
                return;
            }

            if (jump.WindFallbackReady)
            {
                if (jump.GreenTime == null)
                {
                    return;
                }

                var dialog = new WindFallbackDialogVm(jump.GreenTime.Value);
                if (!(new InputDialogService().ShowDialog(RExtensions.Get(R.WindFallback), dialog) ?? false))
                {
                    return;
                }

                // UpdateWindFlags runs after SpeedTime is replaced and before UpdateWindAsync
                // reads WindDirty and the timestamps.
                jump.SpeedTime = dialog.NewTime;
                jump.UpdateWindFlags();
            }

            try
            {
                await UpdateWindAsync(jump);
            }
            catch (AuthFailedException e)
            {
                Log.Error(e, "Get wind");
                MessageBox.Show(RExtensions.Get(R.WindAuthenticationFailed), RExtensions.Get(R.Wind));
            }
            catch (Exception e)
            {
                Log.Error(e, "Get wind");
                DialogUtils.ShowErrorDialog(e, RExtensions.Get(R.Wind));
            }
        }

        /// <summary>
        /// Returns quietly when no wind client is connected. Requires jump.Competitor, its
        /// Competition and jump.Round to be set; a missing one throws, which GetWindAsync reports.
        /// The created or fetched result goes to ServerManager.HandleJudgeEvent.
        /// </summary>
        private async Task UpdateWindAsync(Jump jump)
        {
            if (!WindClient.IsConnected)
            {
                return;
            }

            var competitor = jump.Competitor;
            var competition = competitor.Competition;
            var hill = competitor.Class?.Hill;
            var round = jump.Round;
            WindDataEventArgs result;

            // A dirty jump sends its own timestamps and distance to create a new result. Otherwise
            // the stored result for the competition, round and bib is fetched.
            if (jump.WindDirty)
            {
                // The speed timestamp is recomputed when none exists yet, or when SpeedTime is set
                // and differs from WindSpeedTime. If the conversion yields null, the old
                // SpeedTimestamp stays.
                if (jump.SpeedTimestamp == null || (jump.SpeedTime != null && jump.SpeedTime != jump.WindSpeedTime))
                {
                    if (WindClient.ConvertToTimestamp(jump.SpeedTime) is { } speedTs)
                    {
                        jump.SpeedTimestamp = speedTs;
                    }
                }

                long? fsLandingTimestamp = jump.LandingTimestamp;

                // When a speed timestamp exists and the landing timestamp is only a fallback, no
                // landing timestamp is sent.
                if (jump.SpeedTimestamp != null && jump.LandingTimestampFallback)
                {
                    fsLandingTimestamp = null;
                }

                // A competitor class without a hill sends 0 for both the K-point and the hill
                // size.
                result = await WindClient.CreateResultAsync(
                    competition.Id, hill?.KPoint ?? 0, hill?.HillSize ?? 0, jump.SpeedTimestamp, fsLandingTimestamp, jump.Distance, round.Name,
                    competitor.DisplayBib);
            }
            else
            {
                result = await WindClient.GetResultAsync(competition.Id, round.Name, competitor.DisplayBib);
            }

            ServerManager.HandleJudgeEvent(result);
            Log.Verbose("Received wind");
        }

        /// <summary>
        /// Resets the display for a new server. WindEnabled reflects whether Server has a wind
        /// client at this moment. Any stored status is cleared under the lock before subscribing to
        /// the server's status events.
        /// </summary>
        protected override void ServerAdded(JudgeServer server)
        {
            Address = Lib.Net.GetLocalAddress();
            WindString = null;
            WindEnabled = WindClient.IsConnected;
            lock (_windStatusLock)
            {
                SetWindStatusLocked(null);
            }

            if (server.WindClient != null)
            {
                server.WindClient.ReceivedStatus += WindClient_ReceivedStatus;
            }
        }

        /// <summary>
        /// WindEnabled is cleared before the null status is pushed, so WindString and HillMismatch
        /// are blanked and WindInterface subscribers also receive null. A server without a wind
        /// client only has its address and wind fields reset.
        /// </summary>
        protected override void ServerRemoved(JudgeServer server)
        {
            Address = null;
            WindString = null;
            WindEnabled = false;
            if (server.WindClient != null)
            {
                server.WindClient.ReceivedStatus -= WindClient_ReceivedStatus;
                WindClient_ReceivedStatus(this, new WindStatusEventArgs(null));
            }
        }

        /// <summary>
        /// Forwards a speed only while WindEnabled. Failures, including InvalidOperationException
        /// when no wind client remains, are logged but neither shown nor thrown.
        /// </summary>
        public async Task UpdateWindSpeedAsync(decimal speed)
        {
            try
            {
                if (WindEnabled)
                {
                    await WindClient.UpdateWindSpeedAsync(speed);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Update wind speed");
            }
        }

        /// <summary>
        /// When settings enable neither equipment control nor wind, a JudgeServer without a wind
        /// client or password starts at once, with no dialog, provided a state exists. Otherwise
        /// the dialog is prefilled from settings, and cancelling it starts nothing.
        /// </summary>
        protected override async Task OnStartAsync()
        {
            // The server receives this source, and the wind connection attempt uses its token.
            var cancellation = new CancellationTokenSource();
            var settings = Settings.Default;
            if (!settings.EnableEquipmentControl && !settings.EnableWind)
            {
                if (ServerManager.State != null)
                {
                    Start(new JudgeServer(ServerManager, new JudgeDataProvider(ServerManager.State), null, null, cancellation));
                }

                return;
            }

            var dialog = new JudgeServerDialogVm(
                settings.EnableEquipmentControl,
                settings.EnableWind,
                settings.JudgePassword,
                settings.WindAddress,
                settings.WindPassword);
            if (!(new InputDialogService().ShowDialog(RExtensions.Get(R.JudgeServer), dialog) ?? false))
            {
                return;
            }

            // Only the parts enabled in settings (for wind, also in the dialog) are written back
            // before saving.
            if (settings.EnableEquipmentControl)
            {
                settings.JudgePassword = dialog.JudgePassword;
            }

            if (settings.EnableWind && dialog.EnableWind)
            {
                settings.WindAddress = dialog.WindAddress;
                settings.WindPassword = dialog.WindPassword;
            }

            settings.Save();

            // Applied even if the start stops later, for example on a missing state or a failed
            // wind connection.
            DisplayWindSpeed = dialog.WindSpeed;

            // The reader lock is held while the state is read, the wind system is contacted and
            // Start runs, and it is released when the using block ends.
            using (await ServerManager.ReloadLock.ReaderLockAsync())
            {
                var state = ServerManager.State;
                if (state == null)
                {
                    return;
                }

                WindClient? windClient = null;
                // Wind is tried only when it is enabled in both settings and dialog and an address
                // was given. An empty address starts the server without wind, while a failed
                // connection starts nothing.
                if (settings.EnableWind && dialog.EnableWind && !string.IsNullOrEmpty(dialog.WindAddress))
                {
                    windClient = await TryCreateWindClientLockedAsync(dialog.WindAddress, dialog.WindPassword, cancellation.Token);
                    if (windClient == null)
                    {
                        return;
                    }
                }

                Start(new JudgeServer(ServerManager, new JudgeDataProvider(state), windClient, dialog.JudgePassword, cancellation));
            }
        }

        /// <summary>
        /// Runs while the caller holds the reader lock, so messages are queued with
        /// Dispatcher.BeginInvoke, which returns without waiting for them to close. Authentication
        /// and connection failures become null, and only connection failures are logged; any other
        /// exception propagates to OnStartAsync.
        /// </summary>
        private static async Task<WindClient?> TryCreateWindClientLockedAsync(string address, string password, CancellationToken ct)
        {
            try
            {
                return await SelreLin.Servers.WindClient.CreateAsync(address, password, ct);
            }
            catch (AuthFailedException)
            {
                Application.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(RExtensions.Get(R.WindAuthenticationFailed), RExtensions.Get(R.Wind)));
                return null;
            }
            catch (ConnectionFailedException e)
            {
                Log.Error(e, "Connecting to wind system");
                Application.Current.Dispatcher.BeginInvoke(() => DialogUtils.ShowErrorDialog(e, RExtensions.Get(R.WindConnectionFailed)));
                return null;
            }
        }
    }
}
