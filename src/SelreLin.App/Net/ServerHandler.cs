/*
 * Takes judge data (distance, speed, wind, style, equipment, landing, measurements, photo finish)
 * and cross-country timing events arriving from server sources, buffers them, and applies them to
 * the competition entities on the WPF dispatcher thread. Judge events go through an item buffer.
 * Its callback resolves each event to a jump, writes the fields and then recomputes jumping
 * results once for the classes it touched. Timing events collect in a locked list, are flushed in
 * batches, matched to a competitor or lap, checked against start times and existing times,
 * written, recomputed as cross-country and announced through ReceivedAnyTiming. A periodic runner
 * refreshes start flags in combined competitions, and DisposeAsync sets _disposed first so that
 * dispatcher callbacks already queued return without doing work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Core.Data;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Servers.Types;
using SelreLin.Timing;
using Serilog;

namespace SelreLin.App.Net;

public class ServerHandler : IAsyncDisposable
{
    /// <summary>
    /// Shared competition state: the competition, the current jump and class, the compute service
    /// and the entity layer used by every handler below.
    /// </summary>
    private readonly CompetitionState _state;
    /// <summary>
    /// Collects judge events and hands them to HandleBufferedJudgeEventsAsync as an array.
    /// </summary>
    private readonly AutoItemBuffer<JudgeDataEventArgs> _judgeEventBuffer;
    /// <summary>
    /// Filled by AddTimingEvent on the caller's thread and drained on the dispatcher, so every
    /// access locks on the list itself.
    /// </summary>
    private readonly List<TimingEventArgs> _timingEventBuffer;
    /// <summary>
    /// Deferred flush of _timingEventBuffer; each AddTimingEvent defers it again by MinBufferTime.
    /// </summary>
    private readonly DeferredAction _timingEventAction;
    /// <summary>
    /// Runs UpdateDataAsync with an interval of DataUpdateInterval milliseconds.
    /// </summary>
    private readonly CancelableRunner _dataUpdater;

    /// <summary>
    /// UTC time of the last flush. It stays null until the first flush, and a null difference
    /// compared with MaxBufferTime is false, so the first burst of events is flushed only by the
    /// deferred action.
    /// </summary>
    private DateTime? _lastBufferTime;
    /// <summary>
    /// Set by DisposeAsync and read on the dispatcher by both buffered handlers and the data
    /// updater, so work queued before disposal is dropped.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Minimum and maximum time in milliseconds that timing events wait in the buffer before they
    /// are handled as one batch.
    /// </summary>
    private const int MinBufferTime = 100;
    private const int MaxBufferTime = 1_000;
    /// <summary>
    /// Window in milliseconds within which an existing time may be replaced by another reading when
    /// secondary tags are enabled; see CanSetTime.
    /// </summary>
    private const int SecondaryTagThreshold = 1_000;
    private const int DataUpdateInterval = 1_000;

    private EntityLayer EntityLayer => _state.EntityLayer;

    // Handle timing data as lap when the following setting are specified:
    // - CC competition with laps enabled
    // - When a specific timing point is specified
    private bool ShouldHandleTimingLaps => _state.Competition.EnableLaps && TimingLapIndex != -1;

    /// <summary>
    /// Wires each buffer to its handler. The instance must later be disposed with DisposeAsync to
    /// stop the runner and the buffers.
    /// </summary>
    public ServerHandler(CompetitionState state)
    {
        _state = state;
        _judgeEventBuffer = new AutoItemBuffer<JudgeDataEventArgs>(HandleBufferedJudgeEventsAsync);
        _timingEventBuffer = [];
        _timingEventAction = DeferredAction.CreateSimple(HandleBufferedTimingEvents);
        _dataUpdater = new CancelableRunner(UpdateDataAsync, TimeSpan.FromMilliseconds(DataUpdateInterval));
    }

    /// <summary>
    /// Raised after a flush that contained at least one event. It carries every event of the batch,
    /// including the ones that were only given a warning or error message.
    /// </summary>
    public event EventHandler<TimingEventArgs[]>? ReceivedAnyTiming;

    /// <summary>
    /// Raised only when a finish time is written in the non-lap path of SetTimingData.
    /// </summary>
    public event EventHandler<CompetitorEventArgs>? CcCompetitorFinished;

    public void AddJudgeEvent(JudgeDataEventArgs e)
    {
        _judgeEventBuffer.Add(e);
    }

    /// <summary>
    /// May be called from any thread. The event is queued under the list lock, and handling always
    /// happens later on the dispatcher.
    /// </summary>
    public void AddTimingEvent(TimingEventArgs e)
    {
        lock (_timingEventBuffer)
        {
            _timingEventBuffer.Add(e);
        }

        // Buffer time in case of split and lap events in CC
        var currentTime = DateTime.UtcNow;
        // Under steady traffic the deferred action keeps being pushed back, so this forces a flush
        // once more than MaxBufferTime has passed since the last one. For example, with the last
        // flush at 0 ms and events every 50 ms, the event at 1050 ms sees 1050 > 1000 and triggers
        // a flush.
        if ((currentTime - _lastBufferTime)?.TotalMilliseconds > MaxBufferTime)
        {
            HandleBufferedTimingEvents();
        }

        // Pushes the pending flush back by MinBufferTime, so a batch ends after a quiet gap or
        // when the check above fires.
        _timingEventAction.Defer(MinBufferTime);
    }

    private async Task HandleBufferedJudgeEventsAsync(JudgeDataEventArgs[] events)
    {
        // Switch to UI thread and handle events
        // Should not process new events after another thread has disposed after buffer time
        await Application.Current.Dispatcher.SwitchTo();
        if (_disposed)
        {
            return;
        }

        HandleBufferedJudgeEvents(events);
    }

    /// <summary>
    /// Applies a batch on the dispatcher thread. Each event has its own try/catch, so one failing
    /// event is logged and the rest of the batch still applies. The server-handling flag covers the
    /// whole batch and is reset in finally even when recompute throws.
    /// </summary>
    private void HandleBufferedJudgeEvents(JudgeDataEventArgs[] events)
    {
        try
        {
            _state.SetIsHandlingServer(true);

            // Used as a set: a class touched by several events appears once and is recomputed
            // once.
            Dictionary<Class, bool> dirtyClasses = [];
            foreach (var judgeEvent in events)
            {
                try
                {
                    switch (judgeEvent)
                    {
                        // Photo finish and measurement events do not target a jump, so continue
                        // skips the jump lookup, the hill check and the recompute set.
                        case PhotoFinishEventArgs photoFinishEvent:
                            SetJudgeEventData(judgeEvent);
                            continue;

                        case MeasurementsDataEventArgs measurementsEvent:
                            // Measurement data is matched by DisplayBib and goes to the first
                            // match only; an unknown bib is ignored without a log entry.
                            var competitor = _state.Competition.Competitors.FirstOrDefault(x =>
                                x.DisplayBib == judgeEvent.Bib
                            );
                            if (competitor != null)
                            {
                                SetCompetitorData(competitor, judgeEvent);
                            }

                            continue;
                    }

                    // Examples: bib "0" is accepted only on a forejump and then targets the
                    // current jump. Round "2" with bib "12" triggers a search. A missing round and
                    // a missing bib both use the current jump. Bib "12" without a round is logged
                    // and skipped.
                    var bibZero = judgeEvent.Bib == "0";
                    var roundSpecified = !bibZero && !string.IsNullOrEmpty(judgeEvent.Round);
                    var bibSpecified = !bibZero && !string.IsNullOrEmpty(judgeEvent.Bib);

                    Jump? jump = _state.CurrentJump;
                    var needSearch = roundSpecified || bibSpecified;
                    if (bibZero && jump?.IsForejump != true)
                    {
                        // Bib 0 is only accepted for a forejumper
                        continue;
                    }

                    if (needSearch)
                    {
                        // A search needs both a round and a valid bib; a half-specified event is
                        // rejected rather than falling back to the current jump.
                        if (roundSpecified && bibSpecified && DataHelpers.IsValidBib(judgeEvent.Bib))
                        {
                            jump = GetEventJump(judgeEvent);
                        }
                        else
                        {
                            Log.Warning("Round or bib not specified");
                            continue;
                        }
                    }

                    // The jump is null when there is no current jump or when GetEventJump found no
                    // round or no competitor.
                    if (jump == null)
                    {
                        Log.Warning(
                            "Round or competitor not found: {Round}, {Bib}",
                            judgeEvent.Round,
                            judgeEvent.Bib
                        );
                        continue;
                    }

                    // Check hill when judge data source can handle multiple hills
                    if (
                        judgeEvent is SpeedDataEventArgs speedEvent
                        && speedEvent.HillId != null
                        && jump.Competitor.Class?.Hill?.Id != speedEvent.HillId
                    )
                    {
                        continue;
                    }

                    // The data is written first, then the class is marked for recompute. A jump
                    // whose competitor has no class is still written but triggers no recompute.
                    SetJumpData(jump, judgeEvent);
                    if (jump.Competitor.Class != null)
                    {
                        dirtyClasses[jump.Competitor.Class] = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Handling judge data");
                }
            }

            // Recompute runs once per batch after all events are applied, and is called even when
            // no class was marked.
            _state.Compute.RecomputeByClasses(dirtyClasses.Select(x => x.Key), ComputeMode.Jumping);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Handle judge events");
        }
        finally
        {
            _state.SetIsHandlingServer(false);
        }
    }

    /// <summary>
    /// Return a jump by round name and competitor bib
    /// </summary>
    private Jump? GetEventJump(JudgeDataEventArgs e)
    {
        // Callers only get here when a round was given, so a null round breaks that precondition.
        if (e.Round == null)
        {
            throw new InvalidOperationException();
        }

        // The name comparison ignores case by lowering both sides; rounds without a name never
        // match.
        var roundName = e.Round.ToLower();
        var round = _state.Competition.Rounds.FirstOrDefault(x => x.Name?.ToLower() == roundName);
        var matchingJumps = round
            ?.Jumps.Where(x => x.Competitor.DisplayBib == e.Bib)
            .ToList();

        if (matchingJumps == null || !matchingJumps.Any())
        {
            return null;
        }

        // The same display bib can appear in several classes of one round. The current class is
        // preferred, otherwise the first match in the round's jump order is used.
        if (matchingJumps.Count > 1)
        {
            var currentClass = _state.CurrentClass;
            var jump = matchingJumps.FirstOrDefault(x => x.Competitor.Class == currentClass);
            if (jump != null)
            {
                return jump;
            }
        }

        return matchingJumps.FirstOrDefault();
    }

    /// <summary>
    /// MeasTime and MeasuredBy are always overwritten, even with null. The comment and each body
    /// measure are written only when the event carries them, so a partial event keeps the values
    /// from earlier events.
    /// </summary>
    private void SetCompetitorData(Competitor competitor, JudgeDataEventArgs args)
    {
        Log.Information("Set competitor data {@JudgeDataEventArgs}", args);

        if (competitor.DataCompetitor == null)
        {
            Log.Warning("DataCompetitor was null");
            return;
        }

        var dataCompetitor = competitor.DataCompetitor;
        // Its only caller passes measurement events, and any other event type leaves the data
        // competitor unchanged.
        if (args is MeasurementsDataEventArgs measEvent)
        {
            dataCompetitor.MeasTime = measEvent.Time;
            dataCompetitor.MeasuredBy = measEvent.MeasuredBy;
            if (!string.IsNullOrEmpty(measEvent.Comment))
            {
                dataCompetitor.MeasComment = measEvent.Comment;
            }
            if (measEvent.Height != null)
            {
                dataCompetitor.MeasHeight = measEvent.Height;
            }
            if (measEvent.Crotch != null)
            {
                dataCompetitor.MeasCrotch = measEvent.Crotch;
            }
            if (measEvent.Arm != null)
            {
                dataCompetitor.MeasArm = measEvent.Arm;
            }
            if (measEvent.Neck != null)
            {
                dataCompetitor.MeasNeck = measEvent.Neck;
            }
            if (measEvent.Foot != null)
            {
                dataCompetitor.MeasFoot = measEvent.Foot;
            }

            if (measEvent.Skis != null)
            {
                dataCompetitor.MeasSkis = measEvent.Skis;
            }
        }
    }

    /// <summary>
    /// Dispatches on the event type; each case writes only its own jump fields, so events of
    /// different types for the same jump combine.
    /// </summary>
    private void SetJumpData(Jump jump, JudgeDataEventArgs args)
    {
        Log.Information("Set round data {@JudgeDataEventArgs}", args);

        var settings = Settings.Default;
        switch (args)
        {
            case DistanceDataEventArgs distEvent:
                // Distance is always overwritten, while the two landing timestamps are replaced
                // together and only when the event has a primary one.
                jump.Distance = distEvent.Distance;
                if (distEvent.LandingTimestamp != null)
                {
                    jump.LandingTimestamp = distEvent.LandingTimestamp;
                    jump.LandingTimestampFallback = distEvent.LandingTimestampFallback;
                }

                break;

            case SpeedDataEventArgs speedEvent:
                // Null limits turn the check off. With SpeedMin 80 a speed of 75 is logged and
                // dropped, and the jump keeps its previous speed.
                if (settings.SpeedMin != null && speedEvent.Speed < settings.SpeedMin)
                {
                    Log.Warning("Speed to low {Value} < {Min}", speedEvent.Speed, settings.SpeedMin);
                    return;
                }

                if (settings.SpeedMax != null && speedEvent.Speed > settings.SpeedMax)
                {
                    Log.Warning("Speed to high {Value} > {Max}", speedEvent.Speed, settings.SpeedMax);
                    return;
                }

                jump.Speed = speedEvent.Speed;
                // A speed event without a time keeps the SpeedTime from an earlier event.
                if (speedEvent.Time != null)
                {
                    jump.SpeedTime = speedEvent.Time;
                }

                break;

            case SpeedTimeDataEventArgs speedTimeEvent:
                // A speed-time event replaces the timestamp and clears SpeedTime, so the two do
                // not disagree.
                jump.SpeedTimestamp = speedTimeEvent.Timestamp;
                jump.SpeedTime = null;
                break;

            case LandingDataEventArgs landingEvent:
                jump.LandingValue = landingEvent.Landing;
                break;

            case WindDataEventArgs windEvent:
                // The same rounded value is stored as the editable wind and as the received wind.
                var wind = windEvent.Wind.Round(2);
                jump.Wind = wind;
                jump.ReceivedWind = wind;
                jump.WindDistance = windEvent.Distance;
                jump.WindSpeedTimestamp = windEvent.Time1;
                jump.WindLandingTimestamp = windEvent.Time2;
                // Copies SpeedTime as it is when the wind arrives; a later speed event does not
                // change WindSpeedTime.
                jump.WindSpeedTime = jump.SpeedTime;

                // Use wind data for speed and landing timestamps when missing
                if (jump.SpeedTimestamp == null)
                {
                    jump.SpeedTimestamp = windEvent.Time1;
                }

                if (jump.LandingTimestamp == null)
                {
                    jump.LandingTimestamp = windEvent.Time2;
                }

                break;

            case EquipmentControlDataEventArgs equipmentEvent:
                // Maps the equipment flag to a jump status. An unlisted flag returns before Status
                // and Reason are touched.
                StatusFlag status;
                switch (equipmentEvent.Flag)
                {
                    case EquipmentFlag.Ok:
                        status = StatusFlag.OK;
                        break;
                    case EquipmentFlag.InvalidSkis:
                        status = StatusFlag.DSQ;
                        break;
                    case EquipmentFlag.InvalidSuit:
                        status = StatusFlag.Warning;
                        break;
                    case EquipmentFlag.Blocked:
                        status = StatusFlag.Advice;
                        break;
                    default:
                        return;
                }

                jump.Status = status;
                jump.Reason = equipmentEvent.Reason;
                break;

            case StyleDataEventArgs styleEvent:
                // Maps the judge type to the style slot index; an unlisted type yields -1, which
                // is passed to SetStyle as it is.
                var index = styleEvent.Type switch
                {
                    JudgeType.Telemark => 0,
                    JudgeType.Form => 1,
                    JudgeType.Flight => 2,
                    JudgeType.StyleD => 3,
                    JudgeType.Outrun => 4,
                    _ => -1,
                };
                jump.SetStyle(index, styleEvent.Style, styleEvent.Flight, styleEvent.Landing, styleEvent.Outrun);
                break;
        }
    }

    /// <summary>
    /// Photo finish orders are matched by CombinedDisplayBib. An unknown bib is logged and skipped,
    /// and the remaining bibs are still applied.
    /// </summary>
    private void SetJudgeEventData(JudgeDataEventArgs args)
    {
        switch (args)
        {
            case PhotoFinishEventArgs photoFinishEvent:
                foreach (var (bib, bibOrder) in photoFinishEvent.BibOrders)
                {
                    var athlete = _state.Competition.Competitors.FirstOrDefault(x => x.CombinedDisplayBib == bib);
                    if (athlete == null)
                    {
                        Log.Warning("Photo finish athlete not found {Bib}", bib);
                        continue;
                    }

                    athlete.PhotoFinishOrder = bibOrder;
                }

                break;
        }
    }

    /// <summary>
    /// Posts the flush to the dispatcher and returns at once, so it can run on any thread. Several
    /// posts may queue up before one runs, and a later one then finds an empty list and only resets
    /// _lastBufferTime.
    /// </summary>
    private void HandleBufferedTimingEvents()
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            // Should not process new events when disposing async
            if (_disposed)
            {
                return;
            }

            TimingEventArgs[] events;
            lock (_timingEventBuffer)
            {
                // Snapshot and clear happen under the same lock as AddTimingEvent, so an event
                // added during handling goes into the next batch and is never lost or handled
                // twice.
                events = _timingEventBuffer.ToArray();
                _timingEventBuffer.Clear();
                _lastBufferTime = DateTime.UtcNow;
            }

            try
            {
                HandleTimingEvents(events);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Handle timing events");
            }
        });
    }

    /// <summary>
    /// The batch runs under _handleEventsLock and inside one AutoContext. Each event is added to
    /// handledEvents before validation, so listeners also see events rejected with a warning or
    /// error. The classes that changed are recomputed once and saved once at the end.
    /// </summary>
    private void HandleTimingEvents(TimingEventArgs[] events)
    {
        var competition = _state.Competition;
        Dictionary<Class, bool> dirtyClasses = [];

        lock (_handleEventsLock)
        {
            List<TimingEventArgs> handledEvents = [];
            using (new AutoContext(EntityLayer, false))
            {
                foreach (var timingEvent in events)
                {
                    Log.Information("Handling timing data {@JudgeDataEventArgs}", timingEvent);
                    handledEvents.Add(timingEvent);

                    // An event stamped before the competition start gets a warning showing the
                    // start time and is skipped.
                    if (!IsEventTimeValid(timingEvent))
                    {
                        timingEvent.SetWarning(
                            string.Format(R.E_TimingEventOldDateWarning.Get(), competition.StartTime?.ToShortTimeString())
                        );
                        continue;
                    }

                    // An event that arrives with an error is skipped; if it has no message, it
                    // gets a generic import error text.
                    if (timingEvent.HasError)
                    {
                        if (string.IsNullOrEmpty(timingEvent.Message))
                        {
                            timingEvent.SetMessage(R.S_TimingImportError.Get());
                        }

                        continue;
                    }

                    var bib = competition.EnableTeams
                        ? DataHelpers.NumberToTeamBib(timingEvent.Bib)
                        : timingEvent.Bib;
                    Competitor? nextCompetitor = null;
                    Lap? lap = null;
                    Competitor? competitor;

                    // (Start) Find matching competitor or lap
                    if (competition.EnableCombinedTeams)
                    {
                        // For combined teams the tag falls back to the bib. The next competitor is
                        // the team member with the smallest CombinedGroupBib above this one: with
                        // group bibs 1, 2 and 3 the member with 1 gets 2, and the member with 3
                        // gets none.
                        competitor = _state.Compute.Helpers.GetCombinedCompetitor(bib, timingEvent.Tag ?? bib);
                        nextCompetitor = competitor?.JumpingTeam?.Competitors.OrderBy(x => x.CombinedGroupBib)
                            .FirstOrDefault(x => x.CombinedGroupBib > competitor.CombinedGroupBib);
                    }
                    else if (ShouldHandleTimingLaps)
                    {
                        // In lap mode the lap at TimingLapIndex is looked up and its competitor is
                        // used, so a missing lap means no competitor.
                        lap = _state.Compute.Helpers.GetCombinedLap(bib, timingEvent.Tag, TimingLapIndex);
                        competitor = lap?.Competitor;
                    }
                    else
                    {
                        competitor = _state.Compute.Helpers.GetCombinedCompetitor(bib, timingEvent.Tag);
                    }
                    // (End) Find matching competitor or lap

                    if (competitor == null || !competitor.IsCombinedCompetitor)
                    {
                        // The warning names the tag when the event had one, otherwise the bib.
                        var bibType = timingEvent.Tag == null ? R.S_Bib.Get() : R.S_Tag.Get();
                        var bibValue = timingEvent.Tag ?? bib;

                        timingEvent.SetWarning(
                            string.Format(R.E_CompetitorsNotFound.Get(), $"{bibType.ToLower()} '{bibValue}'")
                        );
                        continue;
                    }

                    // Only a successful write marks the class. For split events the next member's
                    // class is also marked, because SetTimingData may have set that member's start
                    // time.
                    if (SetTimingData(timingEvent, competition, competitor, nextCompetitor, lap))
                    {
                        var ccClass = competitor.CcClass;
                        if (ccClass != null)
                        {
                            dirtyClasses[ccClass] = true;

                            if (timingEvent.Type is TimingType.Split or TimingType.SplitRunTime)
                            {
                                var nextClass = nextCompetitor?.CcClass;
                                if (nextClass != null)
                                {
                                    dirtyClasses[nextClass] = true;
                                }
                            }
                        }
                    }
                }
            }

            // Recalculate when any event was handled
            if (handledEvents.Count > 0)
            {
                var changedClasses = dirtyClasses.Select(x => x.Key);
                _state.Compute.RecomputeByClasses(changedClasses, ComputeMode.CrossCountry);
                ReceivedAnyTiming?.Invoke(this, handledEvents.ToArray());
            }

            // Saves only when at least one write succeeded in a class; rejected events cause no
            // save.
            if (dirtyClasses.Count > 0)
            {
                // Save changes in case of DB format
                EntityLayer.SaveChanges();
            }
        }
    }

    /// <summary>
    /// Set data based on TimingEvent and CompetitionMode and CompetitionType.
    /// Returns false when data could not be handled or received timing data does not match competition.
    /// Sets a warning message to event when not null.
    /// </summary>
    private bool SetTimingData(
        TimingEventArgs e,
        Competition competition,
        Competitor competitor,
        Competitor? nextCompetitor,
        Lap? lap
    )
    {
        // The non-lap path works on the competitor's overall times; the lap path after this block
        // needs the lap found in HandleTimingEvents.
        var prologue = !ShouldHandleTimingLaps;

        if (prologue)
        {
            // Without combined start and finish, only run-time and finish-offset events are
            // accepted, and they are stored as the competitor's custom run time.
            if (!competition.EnableCombinedStartFinish)
            {
                if (e.Type is not (TimingType.RunTime or TimingType.FinishOffset))
                {
                    Log.Warning("Prologue timing mode not set to start and finish time");
                    e.SetError(R.S_ErrorCCTimingFormatMismatch.Get());
                    return false;
                }

                if (!CanSetTime(competitor.ConvertedCustomRunTime?.ToTimeOnly(), e.Time))
                {
                    e.SetWarning(R.S_ErrorCCCannotOverwriteTime.Get());
                    return false;
                }

                competitor.ConvertedCustomRunTime = e.Time;
                return true;
            }

            // Decides whether the event is the finish. With three entries in LapsInfo, a Lap event
            // with LapIndex 3 is the finish and LapIndex 1 is a split. A Split event also counts
            // as the finish when laps are enabled.
            var isFinish = e.Type is TimingType.Finish or TimingType.RunTime or TimingType.FinishOffset
                || ((e.Type is TimingType.Split or TimingType.SplitRunTime) && competition.EnableLaps)
                || (e.Type is TimingType.Lap or TimingType.SplitOrFinish && e.LapIndex == competitor.CcClass?.LapsInfo.Count);

            // Finish time of the competitor
            if (isFinish)
            {
                var time = e.Time?.ToTimeOnly();
                // Relative times are turned into a time of day by adding them to the reference
                // time or the class start. A start of 10:00:00 plus a run time of 12:34.5 gives
                // 10:12:34.5; with no start, the time becomes null.
                if (e.Type is TimingType.RunTime or TimingType.FinishOffset or TimingType.SplitRunTime)
                {
                    var startTime = e.ReferenceTime ?? competitor.ClassStartTime;
                    time = startTime != null
                        ? startTime.Value.AddNull(e.Time)
                        : null;
                }

                // The time is rejected if it lies before either the combined start or the class
                // start; a missing start skips that check.
                if (IsTimeBeforeStart(competitor.CombinedStartTime, time)
                    || IsTimeBeforeStart(competitor.ClassStartTime, time))
                {
                    e.SetWarning(R.S_ErrorCCCannotSetTimeAfterStart.Get());
                    return false;
                }

                // An existing finish time is replaced only under the rules in CanSetTime.
                if (!CanSetTime(competitor.CombinedFinishTime, time))
                {
                    e.SetWarning(R.S_ErrorCCCannotOverwriteTime.Get());
                    return false;
                }

                competitor.CombinedFinishTime = time;
                CcCompetitorFinished?.Invoke(this, new CompetitorEventArgs(competitor));
                return true;
            }

            // Split time of a lap
            if (e.Type is TimingType.Split or TimingType.SplitRunTime
                || (e.Type is TimingType.Lap or TimingType.SplitOrFinish && e.LapIndex != competitor.CcClass?.LapsInfo.Count))
            {
                // Split handling converts a SplitRunTime to a time of day the same way as the
                // finish branch above.
                var time = e.Time?.ToTimeOnly();
                if (e.Type == TimingType.SplitRunTime)
                {
                    var startTime = e.ReferenceTime ?? competitor.ClassStartTime;
                    time = startTime != null
                        ? startTime.Value.AddNull(e.Time)
                        : null;
                }

                if (IsTimeBeforeStart(competitor.CombinedStartTime, time)
                    || IsTimeBeforeStart(competitor.ClassStartTime, time))
                {
                    e.SetWarning(R.S_ErrorCCCannotSetTimeAfterStart.Get());
                    return false;
                }

                Lap? lastLap;
                if (e.Type is TimingType.Lap or TimingType.SplitOrFinish)
                {
                    lastLap = competitor.Laps.FirstOrDefault(x => x.OrderIndex == e.LapIndex);
                }
                else
                {
                    // For a plain Split the lap is inferred among the laps before the final one.
                    // The last lap whose split time is clearly different from the new time counts
                    // as completed, and the first later lap that can take the time is chosen. With
                    // tags enabled and lap 0 at 10:05:00, a time of 10:10:00 goes to lap 1. A time
                    // of 10:05:00.4 picks lap 0 again and is then rejected below as a later
                    // duplicate.
                    var laps = competitor.Laps.OrderBy(x => x.OrderIndex)
                        .Where(x => x.OrderIndex < competitor.CcClass?.LapsInfo.Count)
                        .ToList();

                    var lastCompletedIndex = laps.LastOrDefault(x => !CanSetTime(x.SplitTime, time, false))?.OrderIndex ?? -1;

                    lastLap = laps.FirstOrDefault(x => x.OrderIndex > lastCompletedIndex && CanSetTime(x.SplitTime, time, false));
                }

                // No lap qualifies when every eligible lap already holds a split time far from the
                // new one.
                if (lastLap == null)
                {
                    e.SetWarning(R.S_ErrorCCCannotSetTimeOverflow.Get());
                    return false;
                }

                if (!CanSetTime(lastLap.SplitTime, time))
                {
                    e.SetWarning(R.S_ErrorCCCannotOverwriteOrSetTimeForLap.Get());
                    return false;
                }

                lastLap.SplitTime = time;

                // Start the next team member when the first lap is completed
                if (competition.EnableCombinedTeams && nextCompetitor != null && nextCompetitor.CombinedStartTime == null && lastLap.OrderIndex == 0)
                {
                    nextCompetitor.CombinedStartTime = time;
                }
                return true;
            }

            // Any event type not matched by the finish or split rules ends here as an error.
            Log.Warning("Could not handle timing event");
            e.SetError(R.S_TimingImportError.Get());
            return false;
        }

        // HandleTimingEvents skips an event when no lap is found, so lap mode always arrives here
        // with a lap.
        if (lap == null)
        {
            throw new InvalidOperationException();
        }

        // In ranking mode the event's time is ignored and only an arrival rank is assigned.
        if (competition.LapTimingMode == TimingMode.Ranking)
        {
            return HandleRankEvent(e, lap);
        }

        // Finish and Split are absolute times of day, accepted only in start/finish mode, and
        // stored as the lap's finish time.
        if (e.Type is TimingType.Finish or TimingType.Split)
        {
            if (competition.LapTimingMode != TimingMode.StartFinish)
            {
                Log.Warning("Lap timing mode not set to start and finish time");
                e.SetError(R.S_ErrorCCTimingFormatMismatch.Get());
                return false;
            }

            if (IsTimeBeforeStart(lap.StartTime, e.Time))
            {
                e.SetWarning(R.S_ErrorCCCannotSetTimeAfterStart.Get());
                return false;
            }

            if (!CanSetTime(lap.FinishTime, e.Time))
            {
                e.SetWarning(R.S_ErrorCCCannotOverwriteTime.Get());
                return false;
            }

            lap.FinishTime = e.Time?.ToTimeOnly();
            return true;
        }

        // Relative events: in time-only mode the raw duration is stored. Otherwise it is added to
        // the reference time or the lap info start to give a finish time of day.
        if (e.Type is TimingType.RunTime or TimingType.FinishOffset or TimingType.SplitRunTime)
        {
            var lapInfo = lap.GetLapInfo();

            if (competition.LapTimingMode == TimingMode.TimeOnly)
            {
                if (CanSetTime(lap.ConvertedCustomRunTime?.ToTimeOnly(), e.Time))
                {
                    lap.ConvertedCustomRunTime = e.Time;
                    return true;
                }
            }
            else
            {
                var startTime = e.ReferenceTime ?? lapInfo?.StartTime;
                var time = startTime != null ? startTime.Value.AddNull(e.Time) : null;

                if (time == null)
                {
                    e.SetWarning(R.S_ErrorCCLapTimeEmpty.Get());
                    return false;
                }

                if (IsTimeBeforeStart(lap.StartTime, time))
                {
                    e.SetWarning(R.S_ErrorCCCannotSetTimeAfterStart.Get());
                    return false;
                }

                if (CanSetTime(lap.FinishTime, time))
                {
                    lap.FinishTime = time;
                    return true;
                }
            }

            e.SetWarning(R.S_ErrorCCCannotOverwriteTime.Get());
            return false;
        }

        Log.Warning("Could not handle timing event for lap");
        e.SetError(R.S_ErrorCCTimingFormatMismatch.Get());
        return false;
    }

    /// Sets rank manually when LapTimingMode is Ranking
    private static bool HandleRankEvent(TimingEventArgs e, Lap lap)
    {
        // Ranks are handed out in arrival order among laps with the same order index and heat
        // group across the class. If the grouped laps hold ranks 1 and 2, the new lap gets 3; if
        // none holds a rank, Max gives 0 and the lap gets 1.
        var lapInfo = lap.GetLapInfo();
        if (lapInfo == null)
        {
            Log.Warning("Could not find LapInfo for lap {Id}", lap.Id);
            e.SetError(R.S_TimingImportError.Get());
            return false;
        }

        // A lap keeps its first rank; a second event for it only produces a warning.
        if (lap.CustomRank != null)
        {
            e.SetWarning(R.S_ErrorCCRankAlreadySet.Get());
            return false;
        }

        var groupedLaps = lapInfo.Class.AllCcCompetitors
            .Select(x => x.Laps.FirstOrDefault(l => l.OrderIndex == lapInfo.OrderIndex && l.HeatGroup == lap.HeatGroup))
            .WhereNotNull()
            .ToList();

        var rank = 1;
        if (groupedLaps.Any())
        {
            rank = groupedLaps.Max(x => x.CustomRank ?? 0) + 1;
        }

        lap.CustomRank = rank;
        return true;
    }

    /// Checks if timing event time is after the start time of competition
    private bool IsEventTimeValid(TimingEventArgs e)
    {
        // Both times must be present for the check; the event must be strictly later than the
        // start, and a missing value on either side counts as valid.
        var competitionStartTime = _state.Competition.StartTime;
        var eventTime = e.EventTime;
        if (eventTime != null && competitionStartTime != null)
        {
            return eventTime > competitionStartTime;
        }

        return true;
    }

    private bool IsTimeBeforeStart(TimeOnly? startTime, TimeSpan? finishTime)
    {
        // Converts the TimeSpan so both overloads share the comparison below.
        TimeOnly? finishTimeOnly = finishTime == null ? null : finishTime.Value.ToTimeOnly();
        return IsTimeBeforeStart(startTime, finishTimeOnly);
    }

    private bool IsTimeBeforeStart(TimeOnly? startTime, TimeOnly? finishTime)
    {
        // A missing start or missing time never counts as before start, so the check passes.
        if (startTime == null || finishTime == null)
        {
            return false;
        }

        return finishTime < startTime.Value;
    }

    private bool CanSetTime(TimeOnly? time, TimeSpan? newTime, bool checkBeforeOnly = true)
    {
        TimeOnly? newTimeOnly = newTime == null ? null : newTime.Value.ToTimeOnly();
        return CanSetTime(time, newTimeOnly, checkBeforeOnly);
    }

    /// <summary>
    /// Rules for writing a time. An empty slot always accepts. With secondary tags off, an existing
    /// time is never replaced, and a null new time never replaces one. With old 10:00:00.000, a new
    /// 09:59:59.500 (diff -500) is accepted. A new 10:00:00.500 (diff 500) is rejected when
    /// checkBeforeOnly is true and accepted when it is false. A new 09:59:58 (diff -2000) is
    /// outside the window and rejected.
    /// </summary>
    private bool CanSetTime(TimeOnly? oldTime, TimeOnly? newTime, bool checkBeforeOnly = true)
    {
        // No time set yet
        if (oldTime == null)
        {
            return true;
        }

        // Check if secondary tags are enabled when setting an already existing time
        if (!_state.Competition.EnableSecondaryTags)
        {
            return false;
        }

        if (newTime == null)
        {
            return false;
        }

        var diffOld = (newTime.Value.ToTimeSpan() - oldTime.Value.ToTimeSpan()).TotalMilliseconds;
        if (checkBeforeOnly && diffOld >= 0)
        {
            return false;
        }

        // Out of secondary tag bounds
        return Math.Abs(diffOld) < SecondaryTagThreshold;
    }

    /// <summary>
    /// After disposal it throws OperationCanceledException instead of updating.
    /// </summary>
    private async Task UpdateDataAsync()
    {
        // Switch to UI thread and compute values
        // We have do do it in a dispatcher, as CompetitionState.CurrentCompetitor needs access to the DB
        await Application.Current.Dispatcher.SwitchTo();
        if (_disposed)
        {
            throw new OperationCanceledException();
        }

        UpdateData();
    }

    /// <summary>
    /// Only combined competitions get start flags. In each grouped class, a competitor counts as
    /// started once local time reaches its start time. The first competitor not yet started but
    /// with a start time, plus any directly following ones with the exact same start time, are
    /// flagged as next. With starts 10:00, 10:00:30, 10:00:30 and 10:01 at 10:00:10, the second and
    /// third are flagged.
    /// </summary>
    private void UpdateData()
    {
        if (_state.Competition.Type != CompetitionType.Combined)
        {
            return;
        }

        var classes = _state.Compute.Helpers.GroupCcStarting(_state.Compute);
        foreach (var modelClass in classes)
        {
            TimeOnly? lastStartTime = null;
            foreach (var competitor in modelClass.Competitors)
            {
                // A competitor without a start time compares as false here and so never counts as
                // started.
                competitor.FisHasStarted = TimeOnly.FromDateTime(DateTime.Now) >= competitor.Model.CombinedStartTime;
                if (!competitor.FisHasStarted && competitor.Model?.CombinedStartTime != null)
                {
                    if (lastStartTime == null || competitor.Model.CombinedStartTime == lastStartTime)
                    {
                        competitor.FisIsNextStarting = true;
                        lastStartTime = competitor.Model.CombinedStartTime;
                        continue;
                    }
                }

                competitor.FisIsNextStarting = false;
            }
        }
    }

    /// <summary>
    /// The flag is set before anything is awaited, so callbacks already queued on the dispatcher
    /// see it and return. Then the judge buffer, the deferred timing flush and the data updater are
    /// shut down.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        await _judgeEventBuffer.DisposeAsync();
        _timingEventAction.Dispose();
        await _dataUpdater.DisposeAsync();
    }

    /// <summary>
    /// The default -1 turns lap handling off. Any other value selects the lap index that timing
    /// events are written to when laps are enabled.
    /// </summary>
    public int TimingLapIndex { get; set; } = -1;

    /// <summary>
    /// Carries the competitor whose finish time was just written, for CcCompetitorFinished.
    /// </summary>
    public class CompetitorEventArgs(Competitor competitor) : EventArgs
    {
        public Competitor Competitor { get; } = competitor;
    }

    /// <summary>
    /// Serializes HandleTimingEvents, so two timing batches never update competitors or save at the
    /// same time.
    /// </summary>
    private readonly object _handleEventsLock = new ();
}
