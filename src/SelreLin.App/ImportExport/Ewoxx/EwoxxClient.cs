/*
 * Mirrors the live competition to the ewoxx results service by listening to competition state
 * events and turning them into typed ExmMessage objects sent through an EwoxxSender. The client
 * keeps its own CurrentJump and NextJump, which can lag the state's current jump. A jump becomes
 * current when the start lights turn green, through ForceCurrent, or, with start lights disabled,
 * when a result field of the state's current jump is edited. Jump edits are split into one update
 * message per changed field, flagged as corrections unless they concern the tracked current jump.
 * Fetch methods and SendBulkAsync await a response, while live updates are posted without waiting,
 * and StopAsync detaches every handler the constructor attached.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.Net;
using SelreLin.Core.Data;
using SelreLin.Live.Types;
using SelreLin.Live.Types.StartLights;
using SelreLin.Servers;
using SelreLin.Servers.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SelreLin.App.ImportExport.Ewoxx;

public class EwoxxClient : ServerBase
{
    /// <summary>
    /// Shared competition state whose events drive every live message; also the source of the
    /// computed jump data and the current wind.
    /// </summary>
    private readonly CompetitionState _state;
    /// <summary>
    /// Created by this client and stopped in StopAsync, so its connection lives exactly as long as
    /// the client.
    /// </summary>
    private readonly EwoxxSender _sender;

    /// <summary>
    /// Raised once per message with the resolver that tracks it: before sending for awaited
    /// requests, after queuing for posted ones.
    /// </summary>
    public event EventHandler<ExmMessageEventArgs>? MessageCreated;
    public event EventHandler? JumpsChanged;
    public event EventHandler? ConnectedChanged;

    public bool Connected => _sender.Connected;
    /// <summary>
    /// Last jump announced to ewoxx as the current one; null after a round change, after a finished
    /// jump is reported, or when the jump is removed.
    /// </summary>
    public Jump? CurrentJump { get; private set; }
    public Jump? NextJump { get; private set; }

    public EwoxxClient(CompetitionState state, EwoxxConfig config)
    {
        _state = state;
        _sender = new EwoxxSender(config);
        _sender.ConnectedChanged += Sender_ConnectedChanged;

        _state.EntityLayer.RemovingJumps += EntityLayer_RemovingJumps;

        _state.PostTick += State_PostTick;
        _state.CurrentRoundChanged += State_CurrentRoundChanged;
        _state.CurrentJumpChanged += State_CurrentJumpChanged;
        _state.JumpEditListener.Edited += State_JumpEdited;
        _state.StartLightsManager.StateChanged += StartLightsManager_StateChanged;

        // Seeds NextJump without sending anything: CurrentJump is still null here, so NextJump
        // becomes the state's current jump.
        UpdateNextJump(false);
    }

    // Events
    private void Sender_ConnectedChanged(object? sender, EventArgs e)
    {
        // Queues the event on the WPF application dispatcher without waiting, so listeners always
        // run on the UI thread.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            ConnectedChanged?.Invoke(this, e);
        });
    }

    private void EntityLayer_RemovingJumps(object? sender, EntitiesEventArgs<Jump> e)
    {
        // Drops tracked references to jumps being deleted so later Current messages never name
        // them; the loop stops early once both are already null.
        foreach (var jump in e.Items)
        {
            if (CurrentJump is null && NextJump is null)
            {
                break;
            }

            if (jump == CurrentJump)
            {
                CurrentJump = null;
            }
            if (jump == NextJump)
            {
                NextJump = null;
            }
        }

        // Raised after every removal batch, even when neither tracked jump was in it.
        JumpsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void State_PostTick(object? sender, EventArgs e)
    {
        // Base info goes out on every tick, but only while wind data is connected or start lights
        // are in use.
        if (!_state.WindClient.IsConnected && !_state.StartLightsManager.Enabled)
        {
            return;
        }

        SendBaseInfo();
    }

    private void State_CurrentRoundChanged(object? sender, EventArgs e)
    {
        // A new round starts with no jump in progress; the state's current jump is only announced
        // as next, and the Current message carries a null current athlete.
        CurrentJump = null;
        NextJump = _state.CurrentJump;
        SendCurrent();
        JumpsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void State_CurrentJumpChanged(object? sender, JumpChangedEventArgs e)
    {
        UpdateNextJump();
        JumpsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void State_JumpEdited(object? sender, Business.Edits.TypedEditEventArgs<Jump> e)
    {
        // Handle any style, distance, speed or wind change by overwriting current jump to reflect actual data
        if (!_state.StartLightsManager.Enabled && _state.CurrentJump is not null && e.EditsMap.TryGetValue(_state.CurrentJump, out var currentEdit))
        {
            if (currentEdit.HasStyle() || currentEdit.Has(PropertyName.Speed, PropertyName.Distance, PropertyName.LandingValue, PropertyName.Wind))
            {
                // Current jump is last manual sent information, so overwrite with edited info
                SetCurrentJump();
            }
        }

        // Makes sure at most one Current message is sent per edit batch, even if gates of both the
        // current and next jump change.
        bool hasCurrent = false;
        foreach (var (jump, edit) in e.EditsMap)
        {
            bool isCurrent = jump == CurrentJump;
            bool isNext = jump == NextJump;
            // Evaluated after the promotion above, so a jump that has just become current is sent
            // as a live value, while edits to any other jump go out flagged as corrections.
            bool isCorrection = !isCurrent;

            // This edit affects the current athlete
            if (!hasCurrent && (isCurrent || isNext) && edit.Has(PropertyName.ComputedGateOrPending, PropertyName.ComputedJuryGateOrPending))
            {
                // Only send one time
                hasCurrent = true;
                // Gate changes alter the gate fields built by CreateAthlete, so the whole Current
                // message is sent again.
                SendCurrent();
            }

            if (edit.Has(PropertyName.Speed))
            {
                SendSpeed(jump, isCorrection);
            }
            if (edit.Has(PropertyName.Distance))
            {
                SendDistance(jump, isCorrection);
            }

            // The following do not apply to FoJu
            if (!jump.IsForejump)
            {
                if (edit.Has(PropertyName.Wind))
                {
                    SendWind(jump, isCorrection);
                }
                if (edit.Has(PropertyName.StyleA))
                {
                    // Judge indices 0 to 4 match StyleA to StyleE; CreateJudgePoints turns them
                    // into positions 1 to 5.
                    SendJudgePoints(jump, 0, isCorrection);
                }
                if (edit.Has(PropertyName.StyleB))
                {
                    SendJudgePoints(jump, 1, isCorrection);
                }
                if (edit.Has(PropertyName.StyleC))
                {
                    SendJudgePoints(jump, 2, isCorrection);
                }
                if (edit.Has(PropertyName.StyleD))
                {
                    SendJudgePoints(jump, 3, isCorrection);
                }
                if (edit.Has(PropertyName.StyleE))
                {
                    SendJudgePoints(jump, 4, isCorrection);
                }
                // A status or reason change sends the full IRM block, since the reason depends on
                // the status.
                if (edit.Has(PropertyName.Status, PropertyName.Reason))
                {
                    SendIrm(jump, isCorrection);
                }
                if (edit.Has(PropertyName.Fall))
                {
                    SendFall(jump, isCorrection);
                }
            }
        }
    }

    private void StartLightsManager_StateChanged(object? sender, EventArgs e)
    {
        // Red, yellow and intro stages leave the tracked jumps unchanged; only green marks the
        // start of the jump.
        if (_state.StartLightsManager.Stage != Stage.Green)
        {
            return;
        }

        // Current jump will actually start now
        SetCurrentJump();
    }

    // Implementation
    private void UpdateNextJump(bool send = true)
    {
        bool updated = false;

        // Runs only once the state has moved past the tracked current jump. A finished jump is
        // reported and cleared; an unfinished one stays current.
        if (_state.CurrentJump != CurrentJump)
        {
            // Check if the current jump is finished, and send
            if (CurrentJump?.HasFinished(true) ?? false)
            {
                SendFinished(CurrentJump);
                CurrentJump = null;
                updated = true;
            }
        }

        Jump? nextJump;
        // If the tracked current jump is still the state's current one, the jump is in progress
        // and the following competitor is next. Otherwise the state's current jump has not started
        // yet and is itself next. Example: A is running, so NextJump is B; after the state moves
        // to B and A has finished, Finished(A) is sent, CurrentJump becomes null and NextJump
        // becomes B.
        if (_state.CurrentJump is not null && _state.CurrentJump == CurrentJump)
        {
            nextJump = _state.NextCompetitorJump;
        }
        else
        {
            nextJump = _state.CurrentJump;
        }

        if (nextJump != NextJump)
        {
            NextJump = nextJump;
            updated = true;
        }

        // No Current message is sent unless the tracked current jump was cleared or the next jump
        // changed.
        if (!updated)
        {
            return;
        }

        if (send)
        {
            SendCurrent();
        }
    }

    private void SetCurrentJump(bool force = false)
    {
        var jump = _state.CurrentJump;
        // With force set, the same jump is announced again and NextJump is refreshed, which is how
        // ForceCurrent resends an unchanged state.
        if (!force && jump == CurrentJump)
        {
            return;
        }

        CurrentJump = jump;
        NextJump = _state.NextCompetitorJump;
        JumpsChanged?.Invoke(this, EventArgs.Empty);
        SendCurrent();
    }

    public void ForceCurrent()
    {
        SetCurrentJump(true);
    }

    /// <summary>
    /// Detaches every handler attached in the constructor before stopping the sender, so no state
    /// event can trigger a message during or after shutdown.
    /// </summary>
    public override Task StopAsync()
    {
        _state.EntityLayer.RemovingJumps -= EntityLayer_RemovingJumps;
        _state.PostTick -= State_PostTick;
        _state.CurrentRoundChanged -= State_CurrentRoundChanged;
        _state.CurrentJumpChanged -= State_CurrentJumpChanged;
        _state.JumpEditListener.Edited -= State_JumpEdited;
        _state.StartLightsManager.StateChanged -= StartLightsManager_StateChanged;
        _sender.ConnectedChanged -= Sender_ConnectedChanged;

        return _sender.StopAsync();
    }

    // Specific messages
    public async Task<ExmEventData> FetchEventDataAsync()
    {
        // MessageType = 1
        var message = CreateMessage(ExmMessageType.Event_data);
        var response = await SendMessage(message);
        // A response without the expected payload is reported as an exception rather than returned
        // as null.
        return response.EventData ?? throw new Exception("Invalid response from ewoxx");
    }

    public async Task<ExmSchedule[]> FetchScheduleAsync()
    {
        // MessageType = 5
        var message = CreateMessage(ExmMessageType.Fetch_schedule);
        var response = await SendMessage(message);
        return response.Schedule ?? throw new Exception("Invalid response from ewoxx");
    }

    public Task<ExmStartlistEntry[]> FetchStartlistAsync()
    {
        return FetchStartlistInternalAsync(null);
    }

    public Task<ExmStartlistEntry[]> FetchStartlistAsync(Round round)
    {
        return FetchStartlistInternalAsync(round);
    }

    private async Task<ExmStartlistEntry[]> FetchStartlistInternalAsync(Round? round)
    {
        // MessageType = 2
        var message = CreateMessage(ExmMessageType.Fetch_startlist);
        // Without a round the heat code "r1" is requested; a round lacking an EwoxxCode sends an
        // empty heat code.
        message.Heat = round is not null ? round.EwoxxCode ?? "" : "r1";
        var response = await SendMessage(message);
        return response.Startlist ?? throw new Exception("Invalid response from ewoxx");
    }

    public async Task<ExmHillData> FetchHillDataAsync()
    {
        // MessageType = 3
        var message = CreateMessage(ExmMessageType.Fetch_hill_data);
        var response = await SendMessage(message);
        return response.HillData ?? throw new Exception("Invalid response from ewoxx");
    }

    public async Task<(ExmOfficial[] juryJp, ExmOfficial[] juryCC, ExmOfficial[] judges)> FetchOfficialsAsync()
    {
        // MessageType = 4
        var message = CreateMessage(ExmMessageType.Fetch_officials);
        var response = await SendMessage(message);
        // Missing official lists become empty arrays instead of failing, unlike the other fetch
        // methods.
        return (response.JuryJP ?? [], response.JuryCC ?? [], response.Judges ?? []);
    }

    /// <summary>
    /// Sends one heat entry per jump of the class round with every value it has, leaving out null
    /// fields. Unlike the live updates it is awaited and tagged only with the heat, not with an
    /// athlete.
    /// </summary>
    public async Task SendBulkAsync(ClassRound classRound)
    {
        // MessageType = 6
        var heatData = new List<ExmHeatData>();
        foreach (var jump in classRound.Jumps)
        {
            heatData.Add(new ExmHeatData
            {
                Athlete = CreateAthlete(_state.Compute[jump]),
                Speed = jump.Speed is not null
                    ? new ExmDecimal { Value = (decimal)jump.Speed }
                    : null,
                Distance = jump.Distance is not null
                    ? CreateDistance((decimal)jump.Distance)
                    : null,
                Fall = jump.Fall ? CreateFall(jump) : null,
                JudgePoints = CreateJudgePoints(jump),
                Wind = jump.Wind is not null
                    ? CreateWind((decimal)jump.Wind)
                    : null,
                IRM = HasIrm(jump) ? CreateIrm(jump) : null,
            });
        }

        var message = CreateMessage(ExmMessageType.Bulk_update_heat_data, classRound.Round);
        message.HeatData = heatData;
        await SendMessage(message);
    }

    /// <summary>
    /// Resends every field of a jump; speed, distance, wind and missing judges are skipped when
    /// absent, while IRM and fall are always sent.
    /// </summary>
    public void ResendJump(Jump jump, bool isCorrection)
    {
        SendSpeed(jump, isCorrection);
        SendDistance(jump, isCorrection);
        SendWind(jump, isCorrection);
        SendJudgePoints(jump, 0, isCorrection);
        SendJudgePoints(jump, 1, isCorrection);
        SendJudgePoints(jump, 2, isCorrection);
        SendJudgePoints(jump, 3, isCorrection);
        SendJudgePoints(jump, 4, isCorrection);
        SendIrm(jump, isCorrection);
        SendFall(jump, isCorrection);
    }

    public void SendInitial()
    {
        SendCurrent();
        SendBaseInfo();
    }

    // MessageType = 7
    private void SendBaseInfo()
    {
        var slm = _state.StartLightsManager;
        var classRound = _state.CurrentClassRound;
        // Without a current class round no base info is sent at all.
        if (classRound is null)
        {
            return;
        }
        var config = slm.GetConfig();

        // The intro stage counts as a start light phase only while start lights are enabled;
        // stages not listed report no phase.
        var phase = slm.Stage switch
        {
            Stage.Intro => _state.StartLightsManager.Enabled
                ? ExmBaseInfo.PhaseType.Startlights
                : ExmBaseInfo.PhaseType.None,
            Stage.Red => ExmBaseInfo.PhaseType.Startlights,
            Stage.Yellow => ExmBaseInfo.PhaseType.Yellow,
            Stage.Green => ExmBaseInfo.PhaseType.Jump,
            _ => ExmBaseInfo.PhaseType.None,
        };
        // During the intro the value is the configured red time, or Short1 when ShortStart is set;
        // other stages use the manager's displayed stage time. The value is left out when the
        // phase is None.
        int? phaseTime = slm.Stage == Stage.Intro
            ? slm.ShortStart ? config.Short1 : config.Time1
            : slm.DisplayStageTime;

        var message = CreateMessage(ExmMessageType.Base_info, classRound.Round);
        message.BaseInfo = new()
        {
            Startlight = new()
            {
                Phase = phase,
                Value = phase != ExmBaseInfo.PhaseType.None
                    ? phaseTime
                    : null,
            },
            StartlightTimes = new()
            {
                Red = config.Time1,
                YellowMin = config.Min2,
                YellowMax = config.Time2,
                Green = config.Time3,
            },
            Wind = new()
            {
                TanWind3 = _state.CurrentWind?.Tws ?? 0m,
            },
            BaseGate = classRound.BaseGate ?? 0,
        };
        PostMessage(message);
    }

    // MessageType = 8
    private void SendCurrent()
    {
        // Reads the state's round rather than the tracked jumps' round; nothing is sent without
        // one.
        var round = _state.CurrentRound;
        if (round is null)
        {
            return;
        }

        var message = CreateMessage(ExmMessageType.Current, round);
        message.Current = new()
        {
            CurrentAthlete = CurrentJump is null ? null : CreateAthlete(_state.Compute[CurrentJump]),
            NextAthlete = NextJump is null ? null : CreateAthlete(_state.Compute[NextJump]),
        };
        PostMessage(message);
    }

    // MessageType = 9
    private void SendFinished(Jump jump)
    {
        var message = CreateMessage(ExmMessageType.Finished, jump);
        message.Finished = new() { Value = true };
        PostMessage(message);
    }

    private static ExmAthlete CreateAthlete(Computation.Entities.JumpComputed jump)
    {
        // The jury gate is always sent, defaulting to 0, and the coach gate is added only when it
        // differs. Example: jury gate 12 and gate 10 give GateJury 12, GateCoach 10 and
        // IsCoachRequest true; equal gates leave both coach fields null.
        int gate = jump.JuryGateOrPending ?? 0;
        bool isDiffGate = jump.GateOrPending is not null && jump.GateOrPending != gate;
        return new()
        {
            Code = GetCompetitorCode(jump.Model.Competitor),
            GateJury = gate,
            GateCoach = isDiffGate ? jump.GateOrPending : null,
            IsCoachRequest = isDiffGate ? true : null,
        };
    }

    // MessageType = 10
    private void SendSpeed(Jump jump, bool isCorrection)
    {
        if (jump.Speed is null)
        {
            return;
        }

        var message = CreateMessage(ExmMessageType.Update_speed, jump, isCorrection);
        message.Speed = CreateSpeed((decimal)jump.Speed);
        PostMessage(message);
    }

    // MessageType = 11
    private void SendDistance(Jump jump, bool isCorrection)
    {
        if (jump.Distance is null)
        {
            return;
        }

        var message = CreateMessage(ExmMessageType.Update_distance, jump, isCorrection);
        message.Distance = CreateDistance((decimal)jump.Distance);
        PostMessage(message);
    }

    // MessageType = 13
    private void SendWind(Jump jump, bool isCorrection)
    {
        if (jump.Wind is null)
        {
            return;
        }

        var message = CreateMessage(ExmMessageType.Update_wind, jump, isCorrection);
        message.Wind = CreateWind((decimal)jump.Wind);
        PostMessage(message);
    }

    // MessageType = 14
    private void SendJudgePoints(Jump jump, int index, bool isCorrection)
    {
        // Nothing is sent for a judge whose style score is missing.
        var judgePoints = CreateJudgePoints(jump, index);
        if (judgePoints is null)
        {
            return;
        }

        var message = CreateMessage(ExmMessageType.Update_judge_points, jump, isCorrection);
        message.JudgePoints = [judgePoints];
        PostMessage(message);
    }

    // MessageType = 15
    private void SendIrm(Jump jump, bool isCorrection)
    {
        // Sent even when the status maps to ExmIrmType.None, so a status that was reset also
        // reaches ewoxx.
        var message = CreateMessage(ExmMessageType.Update_IRM, jump, isCorrection);
        message.IRM = CreateIrm(jump);
        PostMessage(message);
    }

    // MessageType = 12
    private void SendFall(Jump jump, bool isCorrection)
    {
        var message = CreateMessage(ExmMessageType.Update_fall, jump, isCorrection);
        message.Fall = CreateFall(jump);
        PostMessage(message);
    }

    private static ExmDecimal CreateSpeed(decimal speed)
    {
        return new ExmDecimal { Value = speed };
    }

    private static ExmDistance CreateDistance(decimal distance)
    {
        return new ExmDistance { Value = distance, IsManual = null };
    }

    private static ExmDecimal CreateWind(decimal wind)
    {
        return new ExmDecimal { Value = wind };
    }

    private static bool HasIrm(Jump jump)
    {
        // Only used by the bulk upload, where jumps with other statuses carry no IRM block.
        return jump.Status is StatusFlag.OK or StatusFlag.DSQ or StatusFlag.NPS;
    }

    private static ExmIrm CreateIrm(Jump jump)
    {
        var irmType = jump.Status switch
        {
            StatusFlag.OK => ExmIrmType.Approved,
            StatusFlag.DSQ => ExmIrmType.Disqualified,
            StatusFlag.NPS => ExmIrmType.NotRated,
            _ => ExmIrmType.None,
        };
        string? reason = jump.Reason;

        // A disqualification always carries a reason; an empty one is replaced by the placeholder
        // text.
        if (irmType == ExmIrmType.Disqualified && string.IsNullOrEmpty(reason))
        {
            reason = "<empty>";
        }

        return new ExmIrm
        {
            IRMType = irmType,
            Rule = null,
            Reason = irmType is ExmIrmType.Disqualified or ExmIrmType.NotRated
                ? reason
                : null,
        };
    }

    private static ExmFall CreateFall(Jump jump)
    {
        return new ExmFall { IsFall = jump.Fall };
    }

    private static List<ExmJudgePoints> CreateJudgePoints(Jump jump)
    {
        // Missing judges are skipped, but positions are kept. Example: scores only from judges 0
        // and 2 give entries with Pos 1 and Pos 3.
        const int maxJudges = 5;
        var judgePoints = new List<ExmJudgePoints>(maxJudges);

        for (int i = 0; i < maxJudges; i++)
        {
            var judgePoint = CreateJudgePoints(jump, i);
            if (judgePoint is not null)
            {
                judgePoints.Add(judgePoint);
            }
        }
        return judgePoints;
    }

    private static ExmJudgePoints? CreateJudgePoints(Jump jump, int index)
    {
        var style = jump.GetStyle(index);
        if (style is null)
        {
            return null;
        }

        // Missing deductions are sent as 0.
        var (deductionFlight, deductionLanding, deductionOutrun) = jump.GetDeductions(index);
        return new ExmJudgePoints
        {
            Pos = index + 1,
            Value = style.Value,
            DeductionFlight = deductionFlight ?? 0,
            DeductionLanding = deductionLanding ?? 0,
            DeductionOutrun = deductionOutrun ?? 0,
        };
    }

    private static string GetCompetitorCode(Competitor competitor)
    {
        // Forejumpers share the fixed code "F"; other competitors use the EwoxxCode of their data
        // competitor, or an empty string when there is none.
        string? code = competitor.IsForejumper
            ? "F"
            : competitor.DataCompetitor?.EwoxxCode;
        return code ?? "";
    }

    private ExmMessage CreateMessage(ExmMessageType type, Jump jump, bool isCorrection = false)
    {
        // Messages about a jump carry both the heat code of the jump's round and the athlete code.
        return CreateMessage(type, jump.Round.EwoxxCode ?? "", GetCompetitorCode(jump.Competitor), isCorrection);
    }

    private ExmMessage CreateMessage(ExmMessageType type, Round round)
    {
        return CreateMessage(type, round.EwoxxCode ?? "");
    }

    private ExmMessage CreateMessage(ExmMessageType type, string? heat = null, string? athleteCode = null, bool isCorrection = false)
    {
        return new()
        {
            MessageType = type,
            CompetitionCode = _state.Competition.Code ?? "",
            MessageId = type == ExmMessageType.Ping ? null : Guid.NewGuid().ToString(),
            IsCorrection = isCorrection ? true : null,
            AthleteCode = athleteCode,
            Heat = heat,
        };
    }

    private async Task<ExmResponse> SendMessage(ExmMessage message)
    {
        // The resolver is resolved in the finally block whether the send succeeds or throws, so
        // listeners holding it are always released.
        var tracked = new ExmResolver(message);
        try
        {
            MessageCreated?.Invoke(this, new ExmMessageEventArgs(tracked));
            return await _sender.SendAsync(tracked);
        }
        finally
        {
            tracked.Resolve();
        }
    }

    private void PostMessage(ExmMessage message)
    {
        // Posting errors are swallowed; if Post throws, MessageCreated is not raised for that
        // message.
        try
        {
            var tracked = new ExmResolver(message);
            _sender.Post(tracked);
            MessageCreated?.Invoke(this, new ExmMessageEventArgs(tracked));
        }
        catch (Exception)
        {
        }
    }
}

/// <summary>
/// Connection settings handed to EwoxxSender; Host starts out as an empty string.
/// </summary>
public class EwoxxConfig
{
    public string Host { get; set; } = "";
    public int Port { get; set; }
    public bool Logging { get; set; }
}
