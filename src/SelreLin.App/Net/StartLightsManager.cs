/*
 * Drives a countdown start-light sequence for competition jumps and keeps remote light clients in
 * sync with it. A stage machine moves from Inactive to Prepare, then Followup, then Green, and
 * back to Prepare for the next competitor. Time runs on the competition state's tick and on client
 * requests. Each change is gathered into an AutoMessage and broadcast when that message is
 * disposed. Several paths can change the stage: the tick handler, client requests marshalled to
 * the dispatcher thread, and competition events such as current-jump changes, jump edits and
 * removals. All of them share the same stage, jump and readiness fields, so control flags and info
 * snapshots are rebuilt after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Live.Types;
using SelreLin.Lib;
using SelreLin.MVVM;
using SelreLin.Servers.Types;
using SelreLin.Live.Types.StartLights;
using Serilog;
using Config = SelreLin.Live.Types.StartLights.Config;
using Control = SelreLin.Live.Types.StartLights.Control;
using Info = SelreLin.Live.Types.StartLights.Info;
using Message = SelreLin.Live.Types.StartLights.Message;
using Views = SelreLin.Live.Types.StartLights.Views;

namespace SelreLin.App.Net;

public class StartLightsManager : PropertyChangedBase, IStartLightsManager, IDisposable
{
    /// <summary>
    /// Size of the upcoming-jump list sent to clients; one extra jump is fetched beyond it so the
    /// last shown entry can tell whether a class change follows.
    /// </summary>
    private const int NextCount = 5;

    private readonly CompetitionState _state;
    private readonly IWindClient _windClient;

    private readonly Config _config;

    private Control _currentControl = new();
    private Info _currentInfo = new();
    /// <summary>
    /// Lowercase hex SHA-256 of the configured password, or null when no password is set, in which
    /// case every request passes the check.
    /// </summary>
    private string _passwordHash;

    /// <summary>
    /// Moment the current jump's results were last edited; HandleTick uses it to drop the edited
    /// jump from the info after InfoTimeout seconds.
    /// </summary>
    private DateTime _jumpEditTime;

    /// <summary>
    /// Seconds the edited jump's results stay in the info; null keeps them until another edit or a
    /// removal clears them.
    /// </summary>
    private int? _infoTimeout = 60;

    /// <summary>
    /// Start time and started flag from the last info build, cached so the per-tick UpdateInfo call
    /// can skip rebuilding when neither has changed.
    /// </summary>
    private DateTime? _infoStartTime;
    private bool _infoStarted;

    private Jump _editedJump;

    /// <summary>
    /// Set while StartGreen is running, including while it awaits the wind client, so a second
    /// start returns Pending and UpdateControl reports the lights as offline.
    /// </summary>
    private bool _isStartingGreen;

    private Jump _nextJump;
    private int _stageTime;
    private bool _shortStart;
    private bool _scheduleStart;
    private Stage _stage;

    private bool _dataReady;
    private bool _windReady;

    /// <summary>
    /// Up to NextCount + 1 jumps from GetNextJumps; NextInfoJumps holds the first NextCount of them
    /// converted for clients.
    /// </summary>
    public List<Jump> NextJumpsPlusOne = [];
    public Info.InfoJump[] NextInfoJumps = [];
    private bool _enabled;
    /// <summary>
    /// When true, current-jump changes set DataReady automatically instead of leaving it to the
    /// operator.
    /// </summary>
    private bool _autoDataReady = true;

    /// <summary>
    /// Subscribes to competition events, which Dispose removes again. Reset then sets up the
    /// initial stage; while Enabled is false, PopulateMessage and BroadcastMessage do nothing, so
    /// nothing is sent yet.
    /// </summary>
    public StartLightsManager(CompetitionState state, IWindClient windClient)
    {
        _state = state;
        _windClient = windClient;

        _config = LoadConfig();
        Views = LoadViews();

        SetPasswordHash(Settings.Default.StartLightsPassword);

        state.EntityLayer.RemovingJumps += EntityLayer_RemovingJumps;
        state.PreTick += State_PreTick;
        state.CurrentJumpChanged += State_CurrentJumpChanged;
        state.JumpEditListener.Edited += State_JumpEdited;

        Reset();
    }

    public event EventHandler StateChanged;
    public event EventHandler<MessageEventArgs> Broadcast;
    public event EventHandler<CoachRequestAcceptedEventArgs> CoachRequestAccepted;

    public int? InfoTimeout
    {
        get => _infoTimeout;
        set
        {
            if (_infoTimeout == value)
                return;

            _infoTimeout = value;
            OnPropertyChanged(nameof(InfoTimeout));
        }
    }

    public Jump NextJump
    {
        get => _nextJump;
        private set
        {
            if (Equals(_nextJump, value))
                return;

            _nextJump = value;
            OnPropertyChanged(nameof(NextJumpCurrentMismatch));
            OnPropertyChanged(nameof(NextJump));
        }
    }

    public int StageTime
    {
        get => _stageTime;
        private set
        {
            if (_stageTime == value)
                return;

            _stageTime = value;
            OnPropertyChanged(nameof(DisplayStageTime));
            OnPropertyChanged(nameof(MinYellowReady));
            OnPropertyChanged(nameof(StageTime));
        }
    }

    /// <summary>
    /// Prepare and Green show the remaining count, but Followup counts up. With Time2 = 60 and
    /// StageTime = 45, the display shows 15.
    /// </summary>
    public int? DisplayStageTime => Stage switch
    {
        Stage.Inactive => null,
        Stage.Followup => _config.Time2 - StageTime,
        _ => StageTime
    };

    /// <summary>
    /// True when the jump the lights are set for is not the jump the competition currently shows.
    /// </summary>
    public bool NextJumpCurrentMismatch => Enabled && _nextJump != _state.CurrentJump;

    public bool ShortStart
    {
        get => _shortStart;
        private set
        {
            if (_shortStart == value)
                return;

            _shortStart = value;
            OnPropertyChanged(nameof(ShortStart));
        }
    }

    public bool ScheduleStart
    {
        get => _scheduleStart;
        private set
        {
            if (_scheduleStart == value)
                return;

            _scheduleStart = value;
            OnPropertyChanged(nameof(ScheduleStart));
        }
    }

    public Stage Stage
    {
        get => _stage;
        private set
        {
            if (_stage == value)
                return;

            _stage = value;
            OnPropertyChanged(nameof(DisplayStageTime));
            OnPropertyChanged(nameof(StageNumber));
            OnPropertyChanged(nameof(Stage));
        }
    }

    /// <summary>
    /// Exposes the raw enum value for display, or null while the lights are disabled.
    /// </summary>
    public int? StageNumber => Enabled ? (int)Stage : null;

    public Views Views { get; }

    public bool AutoDataReady
    {
        get => _autoDataReady;
        set
        {
            if (_autoDataReady == value)
                return;

            _autoDataReady = value;
            OnPropertyChanged(nameof(AutoDataReady));
        }
    }

    public bool DataReady
    {
        get => _dataReady;
        set
        {
            if (value == _dataReady)
                return;

            _dataReady = value;

            OnPropertyChanged(nameof(DataReadyBlocked));
            OnPropertyChanged(nameof(Blocked));
            OnPropertyChanged(nameof(DataReady));

            // Marking data ready while Inactive pulls the current jump in as the next jump, then
            // refreshes control flags so a cleared block can enable the start button.
            try
            {
                using var msg = BeginMessage();

                if (DataReady)
                    AutoSetNextJump(msg);

                UpdateControl(msg);
            }
            catch (Exception e)
            {
                Log.Error(e, "Toggle data ready");
            }
        }
    }

    public bool WindReady
    {
        get => _windReady;
        set
        {
            if (value == _windReady)
                return;

            _windReady = value;

            OnPropertyChanged(nameof(WindBlocked));
            OnPropertyChanged(nameof(Blocked));
            OnPropertyChanged(nameof(WindReady));

            try
            {
                using var msg = BeginMessage();
                UpdateControl(msg);
            }
            catch (Exception e)
            {
                Log.Error(e, "Toggle wind ready");
            }
        }
    }

    /// <summary>
    /// Missing readiness only blocks a start when its config level is Blocking; lower levels are
    /// still reported to clients by UpdateControl.
    /// </summary>
    private bool DataReadyBlocked => !DataReady && _config.DataReady == Config.Level.Blocking;
    private bool WindBlocked => !WindReady && _config.WindCorridor == Config.Level.Blocking;
    private bool Blocked => DataReadyBlocked || WindBlocked;

    /// <summary>
    /// StageTime counts down through Followup, so this is true once Min2 ticks of yellow have
    /// passed. With Time2 = 60 and Min2 = 10, it becomes true when StageTime reaches 50.
    /// </summary>
    private bool MinYellowReady => StageTime <= _config.Time2 - _config.Min2;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if (value == _enabled)
                return;

            _enabled = value;

            OnPropertyChanged(nameof(NextJumpCurrentMismatch));
            OnPropertyChanged(nameof(StageNumber));
            OnPropertyChanged(nameof(Enabled));

            // Reset rebuilds stage, next jump and full state; after enabling, PopulateAll
            // broadcasts everything to clients.
            try
            {
                Reset();
            }
            catch (Exception e)
            {
                Log.Error(e, "Toggle start lights enabled");
            }
        }
    }

    private bool UseCoachRequest => _state.Competition.ActualCoachRequest;

    /// <summary>
    /// Builds a full snapshot in an AutoMessage with no action, so it is returned to the caller and
    /// never broadcast. A wrong password still gets the snapshot, marked AuthorizationFailed.
    /// </summary>
    public Message CreateAllMessage(string password = null)
    {
        using var msg = new AutoMessage();

        PopulateAll(msg);

        msg.Message.Code = CheckPassword(password)
            ? ResponseCode.Ok
            : ResponseCode.AuthorizationFailed;

        return msg.Message;
    }

    /// <summary>
    /// Runs on the calling thread, checks enabled state and password there, then runs the request
    /// on the WPF dispatcher and waits for the async result. Any failure, including a disabled
    /// state or a null result, becomes ServerError.
    /// </summary>
    public Message HandleMessage(RequestMessage message)
    {
        try
        {
            if (!Enabled)
                throw new InvalidOperationException();

            if (!CheckMessagePassword(message))
                return new Message(ResponseCode.AuthorizationFailed, message.GetAction());

            return Application.Current.Dispatcher
                .Invoke(() => HandleMessageDispatched(message))
                .GetAwaiter().GetResult()
                ?? throw new InvalidOperationException();
        }
        catch (Exception e)
        {
            Log.Error(e, "Handle start lights request");
            return new Message(ResponseCode.ServerError, message.GetAction());
        }
    }

    /// <summary>
    /// A single request may carry several actions; they run in a fixed order into one shared
    /// message. Only Start affects the returned code. Gate requests and responses are ignored
    /// unless the competition uses coach requests.
    /// </summary>
    private async Task<Message> HandleMessageDispatched(RequestMessage message)
    {
        using var msg = BeginMessage();

        var responseCode = ResponseCode.Ok;

        if (message.Start != null)
            responseCode = await Start(msg);

        if (message.Stop != null)
            TogglePaused(msg);

        if (message.Config != null)
            HandleSetConfig(msg, message.Config);

        if (UseCoachRequest)
        {
            if (message.GateRequest != null)
                HandleGateRequest(msg, message.GateRequest);

            if (message.GateResponse != null)
                HandleGateResponse(message.GateResponse);
        }

        return new Message(responseCode, message.GetAction());
    }

    public void Update()
    {
        using var msg = BeginMessage();

        PopulateAll(msg);
    }

    /// <summary>
    /// Persists views before broadcasting them so the saved settings and the clients agree.
    /// </summary>
    public void ViewsUpdated()
    {
        SaveViews();

        using var msg = BeginMessage();

        PopulateMessage(msg, views: true);
    }

    /// <summary>
    /// The settings keep the password as entered; only the in-memory copy is hashed.
    /// </summary>
    public void SetPassword(string password)
    {
        SetPasswordHash(password);

        Settings.Default.StartLightsPassword = password;
        Settings.Default.Save();
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and formats each byte as two lowercase hex digits, giving a
    /// 64-character string that clients must send in place of the password.
    /// </summary>
    private void SetPasswordHash(string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            _passwordHash = null;
            return;
        }

        using var hash = SHA256.Create();

        var bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(password));
        var builder = new StringBuilder();

        foreach (var t in bytes)
            builder.Append(t.ToString("x2"));

        _passwordHash = builder.ToString();
    }

    private bool CheckMessagePassword(RequestMessage message) =>
        CheckPassword(message.Password);

    private bool CheckPassword(string password)
    {
        if (string.IsNullOrEmpty(_passwordHash))
            return true;

        // Case-insensitive match, so clients may send the hex digest in upper or lower case; a
        // null password from the client fails whenever a hash is set.
        return password?.ToLower() == _passwordHash.ToLower();
    }

    /// <summary>
    /// Returns to a neutral state. The WindReady setter broadcasts its own message before this one,
    /// then Inactive is set, the next jump is re-taken from the current jump, and the full state
    /// goes out in one message.
    /// </summary>
    private void Reset()
    {
        using var msg = BeginMessage();

        _editedJump = null;
        _isStartingGreen = false;

        WindReady = false;

        SetStage(msg, Stage.Inactive);
        AutoSetNextJump(msg);
        UpdateControl(msg);
        PopulateAll(msg);
    }

    // Called from dispatcher thread
    private async Task<ResponseCode> Start(AutoMessage msg)
    {
        // Start from Inactive begins Prepare; from Followup it attempts green. Start during
        // Prepare or Green is rejected with PreconditionFailed.
        switch (Stage)
        {
            case Stage.Inactive:
                SetStage(msg, Stage.Prepare);
                return ResponseCode.Ok;

            case Stage.Followup:
                var code = await StartGreen(msg);
                UpdateControl(msg);
                return code;
        }

        return ResponseCode.PreconditionFailed;
    }

    // Called from dispatcher thread
    private async Task<ResponseCode> StartGreen(AutoMessage msg)
    {
        // Re-entry guard: the wind call awaited below yields the dispatcher, so another start
        // could arrive meanwhile.
        if (_isStartingGreen)
            return ResponseCode.Pending;

        _isStartingGreen = true;
        // Broadcast at once, in a separate message, so clients see the start button disabled while
        // the wind check is pending.
        using (var startMsg = BeginMessage())
            UpdateControl(startMsg);

        try
        {
            var code = ResponseCode.Ok;

            // Too early in yellow: the start is queued instead, and HandleTick fires it once
            // MinYellowReady is reached and nothing blocks.
            if (!MinYellowReady)
            {
                ScheduleStart = true;
                return ResponseCode.Ok;
            }

            try
            {
                // A block or a refusal from the wind client also queues the start rather than
                // failing, so it is retried on later ticks.
                if (Blocked || !await WindClientStart())
                {
                    ScheduleStart = true;
                    return ResponseCode.Ok;
                }

                // The stage may have changed during the await, for example through a stop or the
                // yellow time running out, so green is only set if Followup still holds.
                if (Stage != Stage.Followup)
                    return ResponseCode.Pending;
            }
            catch (Exception e)
            {
                Log.Error(e, "Start light wind start");
                code = e is OperationCanceledException
                    ? ResponseCode.OperationCanceled
                    : ResponseCode.OperationFailed;

                // With a wind corridor configured, a wind-client error cancels green; with level
                // None the light still turns green and the error code is returned alongside.
                if (_config.WindCorridor != Config.Level.None)
                    return code;
            }

            if (NextJump != null)
            {
                // Recording the green time before the stage change lets the jump's wind flags use
                // it.
                NextJump.GreenTime = DateTime.Now;
                NextJump.UpdateWindFlags();
                Log.Information("Green light bib '{Bib}', round '{Round}', time {Time:yyyy-MM-dd HH:mm:ss.fff}",
                    NextJump.Competitor.DisplayBib, NextJump.Round.Name, NextJump.GreenTime);
            }

            SetStage(msg, Stage.Green);
            // Clearing DataReady after each green means the next start waits until the next jump's
            // data is ready again.
            DataReady = false;
            return code;
        }
        finally
        {
            _isStartingGreen = false;
        }
    }

    /// <summary>
    /// Returns true when the start may go ahead. A disconnected client never blocks. When not
    /// blocking, the result is ignored. When blocking, a start is allowed only if the status is
    /// returned with Alarm explicitly false; a null status refuses.
    /// </summary>
    private async Task<bool> WindClientStart()
    {
        if (!_windClient.IsConnected)
            return true;

        var abort = _config.WindCorridor == Config.Level.Blocking;

        var cid = _state.Competition.Id;
        var round = _state.CurrentRound?.Name;
        var bib = _state.CurrentCompetitor?.DisplayBib;

        var status = await _windClient.StartAsync(abort, cid, round, bib);

        if (!abort || status?.Alarm == false)
            return true;

        Log.Warning("Start aborted due to wind conditions");
        return false;
    }

    private void Stop(AutoMessage msg)
    {
        SetStage(msg, Stage.Inactive);
    }

    /// <summary>
    /// The same client action has two roles: while Inactive it toggles the short start for the next
    /// sequence, otherwise it stops the running one.
    /// </summary>
    private void TogglePaused(AutoMessage msg)
    {
        if (Stage == Stage.Inactive)
        {
            ShortStart = !ShortStart;

            UpdateControl(msg);
            PopulateMessage(msg, true);
        }
        else
        {
            Stop(msg);
        }
    }

    /// <summary>
    /// Config changes alter the next-jump window and timings, so info, control and the full state
    /// are rebuilt and resent from the existing jump list.
    /// </summary>
    private void HandleSetConfig(AutoMessage msg, Config config)
    {
        _config.CopyFrom(config);
        SaveConfig();

        UpdateNextJumps(msg, false);
        UpdateControl(msg);
        PopulateAll(msg);
    }

    private void HandleGateRequest(AutoMessage msg, GateRequest gr)
    {
        // Null also covers the next jump while the lights are running, so a coach request cannot
        // change it mid-sequence.
        var jump = GetGateRequestJump(gr.Id);

        if (jump == null)
            return;

        // If needed, we set it again to inactive just in case (safety measure)
        if (jump == NextJump)
            Stop(msg);

        _state.Compute[jump].CrGateRequest = gr.Gate;

        // The sound goes out in its own message, broadcast when this block ends, ahead of the
        // caller's shared message.
        using (var sndMsg = BeginMessage())
            sndMsg.Message.Sound = new Sound(3, Receiver.Info | Receiver.Control);
    }

    /// <summary>
    /// An accepted response moves the jump to the requested gate; a rejection restores the jury's
    /// pending gate. In both cases the jump is recomputed before listeners are told of an
    /// acceptance.
    /// </summary>
    private void HandleGateResponse(GateResponse gr)
    {
        var jump = GetGateRequestJump(gr.Id);

        if (jump == null)
            return;

        var computed = _state.Compute[jump];

        computed.CrGateRequest = gr.Gate;
        jump.Gate = gr.Accept
            ? gr.Gate
            : computed.PendingGate;

        _state.Compute.RecomputeByJump(jump);

        if (gr.Accept)
        {
            if (jump.Gate.HasValue)
            {
                CoachRequestAccepted?.Invoke(this,
                    new CoachRequestAcceptedEventArgs
                    {
                        Gate = jump.Gate.Value,
                        Bib = jump.Competitor.DisplayBib
                    });
            }
        }
    }

    private Jump GetGateRequestJump(int id)
    {
        var jump = _state.EntityLayer.Jumps.FirstOrDefault(x => x.Id == id);

        if (jump == null)
            return null;

        var isNext = jump == NextJump;

        // The next jump's gate may only be changed while the stage is paused or red.
        if (isNext && !Stage.IsPausedOrRed())
            return null;

        return jump;
    }

    /// <summary>
    /// Every stage change goes through here. A missing next jump, or a pending coach gate request
    /// on it, forces Inactive whatever was requested.
    /// </summary>
    private void SetStage(AutoMessage msg, Stage stage)
    {
        if (NextJump == null)
            stage = Stage.Inactive;

        if (UseCoachRequest && stage != Stage.Inactive)
        {
            if (_state.Compute.GetNull(NextJump)?.HasPendingGateRequest ?? false)
                stage = Stage.Inactive;
        }

        // A short start replaces the duration of the stage being entered, Prepare in practice, and
        // is then cleared. With defaults that gives Prepare 2 ticks instead of 15.
        StageTime = ShortStart
            ? _config.Short1
            : GetStageTime(stage);

        Stage = stage;

        ShortStart = false;
        // Any queued start belongs to the previous stage and is dropped.
        ScheduleStart = false;

        var soundId = stage == Stage.Green
            ? 2
            : new int?();

        // Only changes the jump when the new stage is Inactive, since AutoSetNextJump returns
        // otherwise.
        if (DataReady)
            AutoSetNextJump(msg);

        UpdateControl(msg);
        PopulateMessage(msg, true, soundId: soundId);

        // Restarting the state's timer aligns the next tick with the stage start so the first
        // countdown step is a full interval.
        _state.RestartTimer();
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Inactive and any other stage have no countdown and get 0.
    /// </summary>
    private int GetStageTime(Stage stage)
    {
        switch (stage)
        {
            case Stage.Green: return _config.Time3;
            case Stage.Followup: return _config.Time2;
            case Stage.Prepare: return _config.Time1;
        }

        return 0;
    }

    /// <summary>
    /// Runs once per competition tick. It expires the edited-jump info, refreshes the info only
    /// when the start-time state changes, counts the active stage down, advances it at zero, and
    /// during Followup plays the minimum-yellow sound and fires any queued start.
    /// </summary>
    private void HandleTick()
    {
        using var msg = BeginMessage();

        if (_editedJump != null)
        {
            var time = (DateTime.Now - _jumpEditTime).TotalSeconds;

            if (InfoTimeout is { } seconds && time > seconds)
            {
                _editedJump = null;
                UpdateInfo(msg);
            }
        }

        UpdateInfo(msg, false);

        if (Stage == Stage.Inactive)
        {
            PopulateMessage(msg, true);
            return;
        }

        // Decrements through the property so DisplayStageTime and MinYellowReady notify on every
        // tick.
        StageTime--;

        if (StageTime <= 0)
        {
            NextStage(msg);
        }
        else if (Stage == Stage.Followup)
        {
            // Plays on the exact tick Min2 is reached; with Time2 = 60 and Min2 = 10, that is when
            // StageTime is 50.
            if (StageTime == _config.Time2 - _config.Min2)
                msg.Message.Sound = new Sound(1);

            if (!_isStartingGreen && ScheduleStart && MinYellowReady && !Blocked)
                Task.Run(AutoStartGreenAsync);
        }

        UpdateControl(msg);
        PopulateMessage(msg, true);
    }

    private async Task AutoStartGreenAsync()
    {
        try
        {
            // Continues on the application dispatcher, since StartGreen and the state it changes
            // are meant for the dispatcher thread.
            await Application.Current.Dispatcher.SwitchTo();

            using var msg = BeginMessage();
            var code = await StartGreen(msg);

            ScheduleStart = false;
            UpdateControl(msg);

            // A failed automatic start is reported only to info receivers as PreconditionFailed,
            // since no client request is waiting for a reply.
            if (code != ResponseCode.Ok)
            {
                msg.Message.Code = ResponseCode.PreconditionFailed;
                msg.Message.CodeReceivers = Receiver.Info;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Auto green light");
            ScheduleStart = false;
        }
    }

    private void NextStage(AutoMessage msg)
    {
        switch (Stage)
        {
            // Prepare leads to yellow; a yellow that runs out without green returns to Inactive.
            case Stage.Prepare:
                SetStage(msg, Stage.Followup);
                break;

            case Stage.Followup:
                SetStage(msg, Stage.Inactive);
                break;

            case Stage.Green:
                // After green the lights advance to the competitor the state says jumps next and
                // start a new Prepare.
                var cjump = _state.NextCompetitorJump;

                // A gate change between the finished jump and the next one is flagged so the
                // notification audio can warn about it.
                var mismatch = cjump != null &&
                    NextJump != null &&
                    _state.Compute[cjump].GateOrPending !=
                    _state.Compute[NextJump].GateOrPending;

                ForceSetNextJump(msg, cjump);
                SetStage(msg, Stage.Prepare);

                if (mismatch)
                    msg.Message.Sound = new Sound(4, Receiver.NotificationAudio);

                break;

            default:
                SetStage(msg, Stage.Inactive);
                break;
        }
    }

    /// <summary>
    /// Drops references to removed jumps so no message refers to them, then rebuilds the next-jump
    /// list once for the whole batch.
    /// </summary>
    private void EntityLayer_RemovingJumps(object sender, EntitiesEventArgs<Jump> e)
    {
        var update = false;

        foreach (var item in e.Items)
        {
            if (item == _editedJump)
            {
                _editedJump = null;
                update = true;
            }

            if (item == NextJump)
            {
                NextJump = null;
                update = true;
            }
        }

        if (!update)
            return;

        using var msg = BeginMessage();
        UpdateNextJumps(msg, true);
    }

    private void State_PreTick(object sender, EventArgs e)
    {
        if (!Enabled)
            return;

        try
        {
            HandleTick();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Start lights tick");
        }
    }

    /// <summary>
    /// With AutoDataReady on, data counts as ready when the competition reaches the jump the lights
    /// are set for, or when the two differ in forejump status. In that case the lights follow the
    /// current jump instead of waiting for a match.
    /// </summary>
    private void State_CurrentJumpChanged(object sender, JumpChangedEventArgs e)
    {
        if (!Enabled)
            return;

        SetPropertyChanged(nameof(NextJumpCurrentMismatch));

        using var msg = BeginMessage();

        try
        {
            var forejumpMismatch = _state.CurrentJump != null &&
                NextJump != null &&
                _state.CurrentJump.IsForejump != NextJump.IsForejump;

            if (AutoDataReady)
                DataReady = _state.CurrentJump == NextJump
                    || forejumpMismatch;

            if (DataReady || forejumpMismatch)
                AutoSetNextJump(msg);

            UpdateControl(msg);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Update start lights");
        }
    }

    private void State_JumpEdited(object sender, TypedEditEventArgs<Jump> args)
    {
        if (!Enabled)
            return;

        using var msg = BeginMessage();

        try
        {
            // Only rebuilds info entries from the existing list, since the edits may change gates
            // or names but not which jumps come next.
            if (NextJumpsPlusOne.Any(x => args.EditsMap.ContainsKey(x)))
                UpdateNextJumps(msg, false);

            if (_state.CurrentJump != null && args.EditsMap.TryGetValue(_state.CurrentJump, out var ejump))
            {
                // Only result fields trigger the timed result display in the info; other edits to
                // the current jump are ignored here.
                if (ejump.Has(PropertyName.Distance,
                        PropertyName.Speed,
                        PropertyName.ComputedPoints,
                        PropertyName.ComputedRank))
                {
                    _editedJump = _state.CurrentJump;
                    _jumpEditTime = DateTime.Now;

                    UpdateInfo(msg);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Update start lights");
        }
    }

    /// <summary>
    /// The next jump is never changed while a sequence runs, so a current-jump change mid-countdown
    /// cannot retarget the lights.
    /// </summary>
    private void AutoSetNextJump(AutoMessage msg)
    {
        if (Stage != Stage.Inactive)
            return;

        ForceSetNextJump(msg, _state.CurrentJump);
    }

    private void ForceSetNextJump(AutoMessage msg, Jump nextJump)
    {
        NextJump = nextJump;
        UpdateNextJumps(msg, true);
    }

    private void UpdateNextJumps(AutoMessage msg, bool updateNextJumps)
    {
        if (updateNextJumps)
            NextJumpsPlusOne = GetNextJumps();

        NextInfoJumps = GetNextInfoJumps(NextJumpsPlusOne).ToArray();

        UpdateInfo(msg);
        UpdateControl(msg);
    }

    /// <summary>
    /// Rebuilds the info snapshot. When force is false it returns early if neither the round start
    /// time nor the started flag changed, which keeps per-tick calls cheap. The snapshot combines
    /// the edited jump's results, the next jump, and the upcoming list.
    /// </summary>
    private void UpdateInfo(AutoMessage msg, bool force = true)
    {
        var start = _state.CurrentRound?.StartTime;
        var dur = TimeSpan.FromSeconds(_config.Time1 + _config.Time2);

        // Counts as started before the scheduled time by the length of one Prepare plus one
        // Followup. With start 10:00:00, Time1 = 15 and Time2 = 60, it is started from 09:58:45.
        // Forejumps and rounds without a start time always count as started.
        var started = (NextJump?.IsForejump ?? false) || !start.HasValue || DateTime.Now.TimeOfDay > start.Value.TimeOfDay.Subtract(dur);

        if (!force && start == _infoStartTime && started == _infoStarted)
            return;

        _infoStartTime = start;
        _infoStarted = started;

        var csj = _state.Compute.GetNull(_editedJump);
        var cnj = _state.Compute.GetNull(NextJump);

        int? rank = null;
        decimal? points = null;

        // Points and rank appear only once the edited jump is finished; in team mode they come
        // from the jumping team's round totals, and a competitor with no team gets none.
        if (_editedJump?.HasFinished(true) == true)
        {
            if (_state.Competition.EnableTeams)
            {
                var team = _editedJump.Competitor.JumpingTeam;

                if (team != null)
                {
                    var cteam = _state.Compute[team, _editedJump.Round];

                    rank = cteam.TotalRank;
                    points = cteam.TotalPoints;
                }
            }
            else
            {
                rank = csj?.TotalRank;
                points = csj?.TotalPoints;
            }
        }

        _currentInfo = new Info
        {
            StartTime = (long?)start?.TimeOfDay.TotalMilliseconds,
            Started = started,

            Bib = _editedJump?.Competitor.DisplayBib,
            Gate = csj?.GateOrPending,
            Speed = _editedJump?.Speed,
            Distance = _editedJump?.Distance,
            Points = points,
            Rank = rank,

            NextId = NextJump?.Id,
            NextBib = NextJump?.Competitor.DisplayBib,
            NextGate = cnj?.GateOrPending,

            NextJumps = NextInfoJumps?.Any() == true ? NextInfoJumps : null,
        };

        msg.Message.Info = _currentInfo;
    }

    private void UpdateControl(AutoMessage msg)
    {
        // The lights are offline while green is being started, with no next jump, or while a coach
        // gate request for the next jump is pending.
        var online = !_isStartingGreen && NextJump != null &&
            (!UseCoachRequest || !_state.Compute[NextJump].HasPendingGateRequest);

        // Start means begin Prepare from Inactive, or go green in Followup once minimum yellow has
        // passed and nothing blocks. Scheduling is offered only in Followup before minimum yellow,
        // and only once.
        var canStart = online && (Stage == Stage.Inactive || Stage == Stage.Followup && MinYellowReady && !Blocked);
        var canSchedule = online && !ScheduleStart && Stage == Stage.Followup && !MinYellowReady;

        // Reported only when data is marked ready, so clients can show which bib the competition
        // is actually on.
        var mismatch = DataReady && NextJump != _state.CurrentJump;

        // Readiness flags are null when their level is None, which tells clients the check is not
        // in use.
        _currentControl = new Control
        {
            CanStart = canStart,
            CanStop = Stage != Stage.Inactive,
            CanToggleShort = Stage == Stage.Inactive,
            CanScheduleStart = canSchedule,

            ShortStart = ShortStart,
            ScheduleStart = ScheduleStart,

            DataReady = _config.DataReady == Config.Level.None
                ? null
                : DataReady,

            WindReady = _config.WindCorridor == Config.Level.None
                ? null
                : WindReady,

            CoachRequest = UseCoachRequest,
            NextMismatch = mismatch,
            MismatchBib = mismatch ? _state.CurrentJump?.Competitor.DisplayBib : null,
        };

        msg.Message.Control = _currentControl;
    }

    private List<Jump> GetNextJumps()
    {
        // The window starts after the saved or current jump's competitor in that jump's round. A
        // forejump set as next is put in front because it is not part of the regular order.
        var cur = _state.SavedOrCurrentJump;

        if (cur == null)
            return [];

        var jumps = _state.Compute.Helpers.ValidJumps(cur.Round)
            .OrderBy(x => _state.Compute[x].Order);

        var list = _state.Compute.Helpers.GetNextJumps(jumps, cur.Competitor, NextCount + 1);

        if (NextJump?.IsForejump ?? false)
            list = list.Prepend(NextJump);

        return list.ToList();
    }

    /// <summary>
    /// Lazy; UpdateNextJumps materializes it at once so later list changes do not affect the sent
    /// array.
    /// </summary>
    private IEnumerable<Info.InfoJump> GetNextInfoJumps(List<Jump> nextJumps)
    {
        for (var i = 0; i < NextCount && i < nextJumps.Count; i++)
        {
            var jump = nextJumps[i];
            var computed = _state.Compute[jump];

            yield return new Info.InfoJump
            {
                Id = jump.Id,
                Bib = jump.Competitor.DisplayBib,
                Lastname = jump.Competitor.DataCompetitor?.Lastname,
                Gate = jump.Gate,
                JuryGate = computed.PendingGate,
                GateRequest = UseCoachRequest
                    ? computed.CrGateRequest
                    : null,
                Last = nextJumps.ElementAtOrDefault(i + 1)?.Competitor.Class != jump.Competitor.Class
            };
        }
    }

    /// <summary>
    /// Every message built through here is broadcast when disposed, if any part of it was set.
    /// </summary>
    private AutoMessage BeginMessage() => new(BroadcastMessage);

    private void BroadcastMessage(Message message)
    {
        if (!Enabled)
            return;

        try
        {
            Broadcast?.Invoke(this, new MessageEventArgs { Message = message });
        }
        catch (Exception e)
        {
            Log.Error(e, "Broadcast start lights");
        }
    }

    private void PopulateAll(AutoMessage msg)
    {
        // Sets every section, re-sending the cached control and info snapshots rather than
        // rebuilding them.
        PopulateMessage(msg, true, true, true, true, true);
    }

    private void PopulateMessage(AutoMessage msg,
        bool status = false,
        bool control = false,
        bool info = false,
        bool config = false,
        bool views = false,
        int? soundId = null)
    {
        if (!Enabled)
            return;

        if (status)
        {
            // Sends the three stage durations, with the running stage's value taken from
            // StageTime. Prepare sends the remaining count, Followup the elapsed yellow (Time2 -
            // StageTime), Green the remaining count. A pending short start shows Short1 as the
            // prepare length.
            msg.Message.Status = new Status(
                (long)DateTime.Now.TimeOfDay.TotalMilliseconds,
                Stage,
                Stage == Stage.Prepare
                    ? StageTime
                    : ShortStart
                        ? _config.Short1
                        : _config.Time1,
                Stage == Stage.Followup
                    ? _config.Time2 - StageTime
                    : _config.Time2,
                Stage == Stage.Green
                    ? StageTime
                    : _config.Time3);
        }

        if (control)
        {
            msg.Message.Control = _currentControl;
        }

        if (info)
        {
            msg.Message.Info = _currentInfo;
        }

        if (config)
        {
            msg.Message.Config = _config;
        }

        if (views)
        {
            msg.Message.Views = Views;
        }

        if (soundId != null)
        {
            msg.Message.Sound = new Sound(soundId.Value);
        }
    }

    public Config GetConfig() => _config;

    private void SaveConfig()
    {
        Settings.Default.StartLightsConfig = _config;
        Settings.Default.Save();
    }

    private void SaveViews()
    {
        Settings.Default.StartLightsViews = Views;
        Settings.Default.Save();
    }

    /// <summary>
    /// Falls back to defaults when nothing is saved or reading the settings throws: prepare 15,
    /// yellow 60, green 10, short prepare 2 and minimum yellow 10 ticks, with data readiness
    /// blocking and no wind corridor.
    /// </summary>
    private Config LoadConfig()
    {
        try
        {
            if (Settings.Default.StartLightsConfig != null)
                return Settings.Default.StartLightsConfig;
        }
        catch (Exception e)
        {
            Log.Error(e, "Load start lights config");
        }

        return new Config
        {
            Time1 = 15,
            Time2 = 60,
            Time3 = 10,
            Short1 = 2,
            Min2 = 10,
            DataReady = Config.Level.Blocking,
            WindCorridor = Config.Level.None
        };
    }

    /// <summary>
    /// Falls back to default views with the same error handling as LoadConfig.
    /// </summary>
    private Views LoadViews()
    {
        try
        {
            if (Settings.Default.StartLightsViews != null)
                return Settings.Default.StartLightsViews;
        }
        catch (Exception e)
        {
            Log.Error(e, "Load start lights views");
        }

        return new Views
        {
            ViewControl =
            {
                ShowInfo = true
            },
            ViewGate =
            {
                ShowInfo = true,
                ShowCountdown = true,
                ShowClock = true
            },
            View1 =
            {
                ShowCurrent = false,
                ShowNext = true,
                ShowInfo = false,
                ShowCountdown = true,
                ShowClock = true
            },
            View2 =
            {
                ShowCurrent = true,
                ShowNext = true,
                ShowInfo = true,
                ShowCountdown = true,
                ShowClock = true
            },
            View3 =
            {
                ShowCurrent = true,
                ShowNext = true,
                ShowInfo = true,
                ShowCountdown = true,
                ShowClock = true
            }
        };
    }

    public void Dispose()
    {
        _state.EntityLayer.RemovingJumps -= EntityLayer_RemovingJumps;
        _state.PreTick -= State_PreTick;
        _state.CurrentJumpChanged -= State_CurrentJumpChanged;
        _state.JumpEditListener.Edited -= State_JumpEdited;
    }

    /// <summary>
    /// Collects the parts of one outgoing message. The Message is created only when a part is first
    /// accessed, so disposing an untouched instance sends nothing. Nested instances produce
    /// separate messages, each sent when its own using block ends.
    /// </summary>
    private class AutoMessage : IDisposable
    {
        private readonly Action<Message> _action;
        private Message _message;

        public AutoMessage(Action<Message> action = null)
        {
            _action = action;
        }

        public Message Message => _message ??= new Message();

        public void Dispose()
        {
            if (_message != null)
                _action?.Invoke(_message);
        }
    }
}
