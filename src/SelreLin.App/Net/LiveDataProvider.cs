/*
 * Polls the competition state every 500 ms through a CancelableRunner and turns it into JSON.
 * Changes are buffered before DataChanged is raised. Each event carries the full payload, a
 * diff-match-patch text patch against the last sent payload, and MD5 hashes of both payloads, so a
 * receiver can check its base before applying the patch. ControlInfo is fed by the server handler
 * and start-lights events and is passed into each serialization. The constructor subscribes to
 * these events and creates the runner, and DisposeAsync unsubscribes before disposing the runner.
 */
using SelreLin.App.Business;
using SelreLin.App.Net.Live;
using SelreLin.Core.Data;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;
using SelreLin.Lib;

using static SelreLin.App.Net.ServerHandler;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DiffMatchPatch;
using Serilog;

namespace SelreLin.App.Net
{
    public class LiveDataProvider : ILiveDataProvider, IAsyncDisposable
    {
        private readonly CompetitionState _state;
        private readonly CancelableRunner _runner;
        /// <summary>
        /// A pending change is sent once 250 ms pass without a further change, or once 1750 ms pass
        /// since the first unsent change. Sends happen only on a poll tick, so changes at 0 ms and
        /// 200 ms are sent on the first tick after 450 ms.
        /// </summary>
        private readonly TimeSpan _updateInterval = TimeSpan.FromMilliseconds(500);
        private readonly TimeSpan _minBufferTime = TimeSpan.FromMilliseconds(250);
        private readonly TimeSpan _maxBufferTime = TimeSpan.FromMilliseconds(1750);
        private readonly diff_match_patch _dmp = new diff_match_patch();
        /// <summary>
        /// _prevData and _prevHash describe the last sent payload, and _nextData is the newest
        /// generated one.
        /// </summary>
        private string _prevData;
        private string _prevHash;
        private string _nextData;
        /// <summary>
        /// Both timestamps are null when nothing is pending, and Send resets them.
        /// </summary>
        private DateTime? _firstChanged;
        private DateTime? _lastChanged;
        private LiveDataChangedEventArgs _prevEventArgs;

        public LiveDataProvider(CompetitionState state)
        {
            _state = state;
            ControlInfo = new LiveControlInfo();

            _state.ServerHandler.CcCompetitorFinished += Handler_CcCompetitorFinished;
            _state.StartLightsManager.CoachRequestAccepted += StartLightsManager_CoachRequestAccepted;

            _runner = new CancelableRunner(CheckForChanges, _updateInterval);
        }

        public event EventHandler<LiveDataChangedEventArgs> DataChanged;

        public LiveControlInfo ControlInfo { get; }

        public LiveDataChangedEventArgs GetLastData()
        {
            return _prevEventArgs;
        }

        public ValueTask DisposeAsync()
        {
            _state.StartLightsManager.CoachRequestAccepted -= StartLightsManager_CoachRequestAccepted;
            _state.ServerHandler.CcCompetitorFinished -= Handler_CcCompetitorFinished;
            return _runner.DisposeAsync();
        }

        private void CheckForChanges()
        {
            string data;
            try
            {
                data = GetData();
            }
            catch (Exception ex)
            {
                // The tick is skipped and pending state is left unchanged, so the next tick simply
                // tries again.
                Log.Verbose(ex, "Generate live data");
                return;
            }

            // Changing from JSON to null also counts as a change, so the empty state is sent too.
            if (data != _nextData)
            {
                _nextData = data;
                _lastChanged = DateTime.UtcNow;
                if (!_firstChanged.HasValue)
                    _firstChanged = _lastChanged;
            }

            if (!_lastChanged.HasValue || !_firstChanged.HasValue)
                return;
            var hasBufferTurnedOld = DateTime.UtcNow - _lastChanged.Value > _minBufferTime;
            var tooManyChanges = DateTime.UtcNow - _firstChanged.Value > _maxBufferTime;
            if (hasBufferTurnedOld || tooManyChanges)
            {
                Send();
            }
        }

        private void Send()
        {
            var newHash = Hash(_nextData);
            string diff = null;
            // The first send, and any send to or from null, carries no diff, so receivers must use
            // the full data.
            if (_nextData != null && _prevData != null)
            {
                diff = _dmp.patch_toText(_dmp.patch_make(_prevData, _nextData));
            }

            // Kept so that GetLastData can give a late caller the latest full payload.
            _prevEventArgs = new LiveDataChangedEventArgs(_nextData, diff, newHash, _prevHash);
            DataChanged?.Invoke(this, _prevEventArgs);

            _prevData = _nextData;
            _prevHash = newHash;
            _firstChanged = null;
            _lastChanged = null;
        }
        
        private string GetData()
        {
            // Combined competitions with cross-country classes produce data even when no jump has
            // started.
            var isXc = _state.Competition.Type == CompetitionType.Combined &&
                        ControlInfo.CrossCountryClassIds.Any();

            string result;
            if (_state.CurrentStartedJump != null || isXc)
            {
                // The entity layer's collection lock is held for the whole serialization.
                using (_state.EntityLayer.LockCollections())
                {
                    result = new LiveCompetition(_state, ControlInfo, isXc).ToJson();
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        private void Handler_CcCompetitorFinished(object sender, CompetitorEventArgs e)
        {
            ControlInfo.HighlightCombinedCompetitor(e.Competitor.Id);
        }

        private void StartLightsManager_CoachRequestAccepted(object sender, CoachRequestAcceptedEventArgs e)
        {
            // Requests without a bib are ignored.
            if (e.Bib != null)
            {
                ControlInfo.OnCoachRequest(e.Gate, e.Bib);
            }
        }

        private static string Hash(string data)
        {
            using var hashAlgorithm = MD5.Create();
            // A null payload is hashed as an empty string, so null and "" give the same hash.
            var dataBytes = Encoding.UTF8.GetBytes(data ?? string.Empty);
            var hashBytes = hashAlgorithm.ComputeHash(dataBytes);
            var sb = new StringBuilder();
            // Two lowercase hex digits per byte, which gives 32 characters for MD5.
            foreach (var b in hashBytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
