/*
 * Streams the live results of one class to a remote live-timing feed, as Livetiming messages
 * queued on a LiveFisSender. A server is built only through CreateAsync, which connects first. On
 * construction it subscribes to the CompetitionState events and does a full clear-and-resend.
 * After that, round changes, current-jump changes and jump, competitor and lap edits each become
 * small incremental raceevent messages. The connection mode decides which path runs: jumping sends
 * start lists, jumps, judges and points, and cross-country sends start times, statuses, finishes
 * and intermediate times. Every event is filtered to the chosen class, and StopAsync must be
 * called to detach the handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Export;
using Competitor = SelreLin.App.Data.Entities.Competitor;
using Jump = SelreLin.App.Data.Entities.Jump;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using SelreLin.Servers;
using Serilog;

namespace SelreLin.App.ImportExport.FIS.Live;

public class LiveFisServer : ServerBase
{
    private readonly CompetitionState _state;
    private readonly LiveFisSettings _settings;
    private readonly ComputeContext _compute;
    private readonly Competition _competition;
    /// <summary>
    /// The single class this server reports; when null, ClearAndResend sends nothing and the class
    /// filters only match competitors whose Class is null.
    /// </summary>
    private readonly Class? _class;
    /// <summary>
    /// Owns the live connection and queues posts; the current mode is read from it, so replacing
    /// its connection also changes IsJumping and IsCrossCountry.
    /// </summary>
    private readonly LiveFisSender _sender;

    /// <summary>
    /// Opens a throwaway connection in the given mode only to check that it connects, then disposes
    /// it when the method returns; connection failures reach the caller.
    /// </summary>
    public static async Task TestConnectionAsync(LiveFisSettings settings, LiveFisMode mode)
    {
        using var connection = new LiveFisConnection(settings, mode);
        await connection.ConnectAsync();
    }

    /// <summary>
    /// Connects before constructing, so a server never exists without a working connection; the
    /// mode given here becomes the sender's Mode.
    /// </summary>
    public static async Task<LiveFisServer> CreateAsync(CompetitionState state, LiveFisSettings settings,
        LiveFisMode mode, Class? cls)
    {
        var connection = new LiveFisConnection(settings, mode);
        try
        {
            await connection.ConnectAsync();
        }
        catch
        {
            // Disposes the connection when the connect attempt fails, because ownership only
            // passes to the sender on success.
            connection.Dispose();
            throw;
        }

        return new LiveFisServer(state, settings, cls, connection);
    }

    private LiveFisServer(CompetitionState state, LiveFisSettings settings, Class? cls, LiveFisConnection connection)
    {
        _state = state;
        _settings = settings;
        _compute = state.Compute;
        _competition = state.Competition;
        _class = cls;
        _sender = new LiveFisSender(connection);

        // Subscriptions stay in place until StopAsync removes them; the state keeps this server
        // alive as long as they are attached.
        _state.CurrentJumpChanged += State_CurrentJumpChanged;
        _state.CurrentRoundChanged += State_CurrentRoundChanged;
        _state.JumpEditListener.Edited += State_JumpEdited;
        _state.CompetitorEditListener.Edited += State_CompetitorEdited;
        _state.LapEditListener.Edited += State_LapEdited;

        // Runs after the subscriptions so the initial snapshot is queued before any incremental
        // update this server could send.
        ClearAndResend();
    }

    private LiveFisMode Mode => _sender.Mode;
    private bool IsJumping => Mode == LiveFisMode.Jumping;
    private bool IsCrossCountry => Mode == LiveFisMode.CrossCountry;

    /// <summary>
    /// Each edit and jump handler catches and logs its own exceptions so a send failure does not
    /// propagate back into the state's event raising.
    /// </summary>
    private void State_CurrentJumpChanged(object? sender, JumpChangedEventArgs e)
    {
        try
        {
            SendCurrentStart();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Live FIS event");
        }
    }

    private void State_CurrentRoundChanged(object? sender, EventArgs e)
    {
        var classRound = GetClassRound(_state.CurrentRound);
        if (classRound != null)
            SendStartList(classRound);
    }

    private void State_JumpEdited(object? sender, TypedEditEventArgs<Jump> e)
    {
        try
        {
            SendJumps(e.Edits);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Live FIS event");
        }
    }

    private void State_CompetitorEdited(object? sender, TypedEditEventArgs<Competitor> e)
    {
        try
        {
            SendCcStatuses(e.Edits);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Live FIS event");
        }
    }

    private void State_LapEdited(object? sender, TypedEditEventArgs<Lap> e)
    {
        try
        {
            SendCcInters(e.Edits);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Live FIS event");
        }
    }

    public override Task StopAsync()
    {
        // Detaches the same five handlers attached in the constructor, then lets the sender
        // finish, so no new posts are queued while it stops.
        _state.LapEditListener.Edited -= State_LapEdited;
        _state.CompetitorEditListener.Edited -= State_CompetitorEdited;
        _state.JumpEditListener.Edited -= State_JumpEdited;
        _state.CurrentRoundChanged -= State_CurrentRoundChanged;
        _state.CurrentJumpChanged -= State_CurrentJumpChanged;

        return _sender.StopAsync();
    }

    /// <summary>
    /// Swaps in a fresh connection, possibly in a different mode, and then resends everything,
    /// because the new feed starts without the earlier messages.
    /// </summary>
    public void Restart(LiveFisMode mode)
    {
        _sender.SetConnection(new LiveFisConnection(_settings, mode));
        ClearAndResend();
    }

    /// <summary>
    /// Posts a clear command so the receiving side drops all previously sent data for this feed.
    /// </summary>
    public void SendClear()
    {
        _sender.Post(new Livetiming { command = new Command { clear = new Empty() } });
    }

    /// <summary>
    /// Full snapshot: clear, then every start list in round order, or the cross-country start list,
    /// depending on the mode.
    /// </summary>
    private void ClearAndResend()
    {
        if (_class is not null)
        {
            SendClear();

            if (IsJumping)
            {
                // Sends a start list with raceinfo for every round of the class, ordered by
                // Round.OrderIndex.
                foreach (var round in _class.ClassRounds.OrderBy(x => x.Round.OrderIndex))
                    SendStartList(round);

                // The current round's start list is posted again so it is the last one sent, and
                // the current and next jumper follow it.
                var classRound = GetClassRound(_state.CurrentRound);
                if (classRound != null)
                {
                    SendStartList(classRound);
                    SendCurrentStart();
                }
            }
            else if (IsCrossCountry)
            {
                SendCcStartList(_class);
            }
        }
    }

    /// <summary>
    /// Ends the run on the feed; it does nothing outside jumping mode.
    /// </summary>
    public void SendEnd()
    {
        if (!IsJumping)
            return;
        _sender.Post(new Livetiming { command = new Command { endrun = new Empty() } });
    }

    /// <summary>
    /// Announces the jumper currently on the hill, plus the next one if that jump is in the same
    /// class; nothing is sent if the round has ended or the current jump belongs to another class.
    /// </summary>
    private void SendCurrentStart()
    {
        if (!IsJumping)
            return;

        if (_state.CurrentRound?.HasEnded ?? false)
            return;

        var jump = _state.CurrentStartedJump;
        if (jump is null || jump.Competitor.Class != _class)
            return;

        // Asks the compute helpers for the jump after the current one, which is sent as the next
        // starter.
        var nextJump = _state.Compute.Helpers.GetNextJump(jump, true);

        var jumps = new List<Jump> { jump };
        if (nextJump is not null && nextJump.Competitor.Class == _class)
            jumps.Add(nextJump);

        // Passes computed jumps and no edits, so FillJumpRaceEvent sends every available section
        // for both jumps.
        SendAllResults(_state.Compute[jumps], null);
    }

    /// <summary>
    /// Only edits to jumps of the current round and of this class are forwarded; edits to other
    /// rounds are ignored until their start list is sent again.
    /// </summary>
    private void SendJumps(List<TypedEdit<Jump>> edits)
    {
        if (!IsJumping)
            return;
        SendAllResults(null,
            edits.Where(x => x.Item.Round == _state.CurrentRound && x.Item.Competitor.Class == _class));
    }

    /// <summary>
    /// Forwards competitor edits of this class as cross-country status updates; it does nothing in
    /// jumping mode.
    /// </summary>
    private void SendCcStatuses(List<TypedEdit<Competitor>> edits)
    {
        if (!IsCrossCountry)
            return;
        SendCcStatuses(edits.Where(x => x.Item.Class == _class));
    }

    /// <summary>
    /// Forwards lap edits of this class as intermediate-time updates; it does nothing in jumping
    /// mode.
    /// </summary>
    private void SendCcInters(List<TypedEdit<Lap>> edits)
    {
        if (!IsCrossCountry)
            return;
        SendCcInters(edits.Where(x => x.Item.Competitor.Class == _class));
    }

    /// <summary>
    /// Sends a caller-supplied XML fragment wrapped in a livetiming root built from the settings,
    /// with the sequence attribute always 0 and a UTC time of day.
    /// </summary>
    public Task SendRawAsync(string xml)
    {
        var header = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><livetiming codex=\"{_settings.Codex}\" passwd=\"{_settings.Password}\" sequence=\"{0}\" timestamp=\"{DateTime.UtcNow:HH:mm:ss}\">";
        var end = "</livetiming>";
        xml = header + xml + end;
        return _sender.SendRawAsync(xml);
    }

    /// <summary>
    /// Maps a competition round to this class's ClassRound; it returns null when the round is null,
    /// there is no class, or the class does not take part in that round.
    /// </summary>
    private ClassRound? GetClassRound(Round? round)
    {
        return round is null
            ? null
            : _class?.ClassRounds.FirstOrDefault(x => x.Round == round);
    }

    /// <summary>
    /// Posts raceinfo for the round, then the start list of qualified jumps together with any
    /// results that already exist, so a resend also restores earlier results.
    /// </summary>
    private void SendStartList(ClassRound classRound)
    {
        if (!IsJumping)
            return;

        // Recomputes the class first so Qualified, Order and the points read below are up to date.
        _compute.RecomputeByClass(classRound.Class, ComputeMode.Jumping);

        // The round after this one is looked up by OrderIndex; if it has a QualifiedNumber, a
        // trial round is announced as a qualification run.
        var qualifiedRound = _competition.Rounds.FirstOrDefault(x => x.OrderIndex == classRound.OrderIndex + 1);

        bool IsRoundTraining(Round round)
        {
            return round.Trial && (round.Name?.ToLower()?.Contains("training") ?? false);
        }

        bool IsRoundPcr(Round round)
        {
            return round.Trial && ((round.Name?.ToLower()?.Contains("pcr") ?? false) ||
                                   (round.Name?.ToLower()?.Contains("provisional") ?? false));
        }

        // The run number defaults to 1, which trial rounds always keep.
        int runno = 1;
        FisRunDiscipline runDiscipline;
        // Trial rounds get a discipline code. Training rounds are numbered by their position among
        // training rounds: the second gives T2, and a fifth falls back to T1. Next come Q if the
        // following round qualifies, then PR for names containing pcr or provisional, else TRI.
        if (classRound.Round.Trial || IsRoundPcr(classRound.Round))
        {
            if (IsRoundTraining(classRound.Round))
                runDiscipline =
                    (_competition.RoundsOrdered.Where(IsRoundTraining).ToList().IndexOf(classRound.Round) + 1) switch
                    {
                        2 => FisRunDiscipline.T2,
                        3 => FisRunDiscipline.T3,
                        4 => FisRunDiscipline.T4,
                        _ => FisRunDiscipline.T1
                    };
            else if (qualifiedRound?.QualifiedNumber != null)
                runDiscipline = FisRunDiscipline.Q;
            else if (IsRoundPcr(classRound.Round))
                runDiscipline = FisRunDiscipline.PR;
            else
                runDiscipline = FisRunDiscipline.TRI;
        }
        else
        {
            // Scored rounds are numbered by their position among non-trial rounds, so the third
            // scored round is run 3 even if trial rounds come before it; if the round is not
            // found, the run number stays 1.
            var index = _competition.RoundsOrdered.Where(x => x.Trial is false).ToList().IndexOf(classRound.Round);
            if (index >= 0)
                runno = index + 1;
            runDiscipline = FisRunDiscipline.Empty;
        }

        // Raceinfo is posted first so the run is defined before its start list and results arrive.
        _sender.Post(new Livetiming { raceinfo = CreateRaceInfo(classRound, runno, runDiscipline) });
        var livetiming = new Livetiming { startlist = CreateStartList(classRound, runno) };
        var raceEvent = new Raceevent();
        // The raceevent is attached to the start-list message only when at least one result was
        // filled.
        if (FillAllResults(raceEvent, classRound))
            livetiming.raceevent = raceEvent;
        _sender.Post(livetiming);
    }

    /// <summary>
    /// Cross-country sends a single start list for the whole class, always as run 3 with an empty
    /// discipline, followed by every current status and time.
    /// </summary>
    private void SendCcStartList(Class cls)
    {
        const int runno = 3;
        const FisRunDiscipline runDiscipline = FisRunDiscipline.Empty;

        _sender.Post(new Livetiming { raceinfo = CreateCcRaceInfo(cls, runno, runDiscipline) });

        _compute.RecomputeByClass(cls, ComputeMode.CrossCountry);
        var startlist = new Startlist(runno);
        var competitors = _compute[cls.CombinedCompetitors];

        // Order counts only racers that were actually added, so competitors without data or bib
        // leave no gaps in the numbering.
        int order = 1;
        foreach (var competitor in competitors.OrderBy(x => x.CcOrder))
        {
            var racer = CreateRacer(order, competitor.Model, competitor.Model.CombinedBib);
            if (racer is not null)
            {
                // The start time is formatted as a 24-hour time of day with invariant culture;
                // without a start time it stays null.
                racer.starttime = competitor.Model.CombinedStartTime?.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                startlist.RacerList.Add(racer);
                order++;
            }
        }

        _sender.Post(new Livetiming { startlist = startlist });

        SendAllCcResults(cls);
    }

    /// <summary>
    /// Posts a raceevent only if something was filled, so edits that touch no sent property produce
    /// no message.
    /// </summary>
    private void SendAllResults(IEnumerable<JumpComputed>? jumps, IEnumerable<TypedEdit<Jump>>? edits)
    {
        var raceEvent = new Raceevent();
        if (FillAllResults(raceEvent, jumps, edits))
        {
            _sender.Post(new Livetiming { raceevent = raceEvent });
        }
    }

    /// <summary>
    /// Builds results from all qualified jumps of the round in start order, with no edit filter.
    /// </summary>
    private bool FillAllResults(Raceevent raceEvent, ClassRound classRound)
    {
        return FillAllResults(raceEvent,
            _compute[classRound.Jumps].Where(x => x.Qualified).OrderBy(x => x.Order),
            null);
    }

    /// <summary>
    /// Computed jumps take precedence over edits; when both are null nothing is filled and the
    /// result is false.
    /// </summary>
    private bool FillAllResults(Raceevent raceEvent, IEnumerable<JumpComputed>? jumps,
        IEnumerable<TypedEdit<Jump>>? edits)
    {
        bool anyRealResults = false;

        var currentJump = _state.CurrentStartedJump;
        // The current and next jump are looked up once here and shared by every jump in the batch.
        var nextCompetitorJump = currentJump is null ? null : _compute.Helpers.GetNextJump(currentJump, true);

        if (jumps is not null)
        {
            foreach (var jump in jumps)
            {
                anyRealResults |= FillJumpRaceEvent(raceEvent, jump, null, currentJump, nextCompetitorJump);
            }
        }
        else if (edits is not null)
        {
            foreach (var edit in edits)
            {
                anyRealResults |= FillJumpRaceEvent(raceEvent, _compute[edit.Item], edit, currentJump,
                    nextCompetitorJump);
            }
        }

        return anyRealResults;
    }

    /// <summary>
    /// Sends a full snapshot of every competitor's status or finish, and of their intermediate
    /// times when EnableLaps is false; it always posts, even if the event is empty.
    /// </summary>
    private void SendAllCcResults(Class cls)
    {
        var raceEvent = new Raceevent();
        foreach (var competitor in _compute[cls.CombinedCompetitors].OrderBy(x => x.CcOrder))
        {
            FillCcStatus(raceEvent, competitor, null);

            // Intermediate times are added here only when EnableLaps is false, which matches the
            // condition SendCcInters and CreateCcRaceInfo use.
            if (!_competition.EnableLaps)
            {
                var laps = _compute[competitor.Model.LapsOrdered];
                for (int i = 0; i < laps.Count; ++i)
                {
                    FillCcInter(raceEvent, laps[i], i + 1, null);
                }
            }
        }

        _sender.Post(new Livetiming { raceevent = raceEvent });
    }

    /// <summary>
    /// Combines all competitor edits into one raceevent and posts it only if at least one
    /// competitor produced an entry.
    /// </summary>
    private void SendCcStatuses(IEnumerable<TypedEdit<Competitor>> edits)
    {
        bool anyRealResults = false;

        var raceEvent = new Raceevent();
        foreach (var edit in edits)
        {
            anyRealResults |= FillCcStatus(raceEvent, _compute[edit.Item], edit);
        }

        if (!anyRealResults)
            return;

        _sender.Post(new Livetiming { raceevent = raceEvent });
    }

    /// <summary>
    /// Adds one entry for a competitor, in priority order: a status such as DNF, then a finish with
    /// rank, then started, then next to start. Only the first that applies is sent.
    /// </summary>
    private bool FillCcStatus(Raceevent raceEvent, CompetitorComputed competitor,
        TypedEdit<Competitor>? edit)
    {
        // Competitors without a combined bib cannot be addressed in the feed and are skipped.
        var bib = competitor.Model.CombinedBib;
        if (!bib.HasValue)
            return false;

        // With an edit, only changes to one of these properties are sent; without an edit (full
        // snapshot) the check is skipped.
        if (edit?.Has(PropertyName.Status, PropertyName.StartTime, PropertyName.ComputedTotalTime,
                PropertyName.PhotoFinish, PropertyName.PhotoFinishOrder, PropertyName.HasStarted,
                PropertyName.IsNextStarting) == false)
            return false;

        if (FillStatus(raceEvent, competitor.Model.CombinedStatus, bib.Value))
            return true;

        // A finish is sent only when both a rank and a total time exist; the time gap behind may
        // still be null.
        var rank = competitor.CcTotalTimeRank;
        var total = ConvertTime(competitor.TotalTime);
        if (rank != null && total != null)
        {
            var diff = ConvertTime(competitor.TotalTimeBehind);
            var finish = new Raceevent.Finish { bib = bib.Value, time = total, diff = diff, rank = rank.Value };
            raceEvent.FinishList.Add(finish);

            // In a photo finish, a ready decision sets the rank and order indexes from the rank,
            // and an open one adds the bib to the photo-finish list as well.
            if (competitor.PhotoFinish)
            {
                if (competitor.PhotoFinishReady)
                {
                    finish.rankindex = rank.Value.ToString();
                    finish.orderindex = rank.Value.ToString();
                }
                else
                {
                    raceEvent.PhotoFinishList.Add(new Raceevent.PhotoFinish { bib = bib.Value });
                }
            }

            return true;
        }

        // Started and next-starting are only reported for competitors with no status and no
        // finish.
        if (competitor.FisHasStarted)
        {
            raceEvent.StartList.Add(new Raceevent.Start { bib = bib.Value });
            return true;
        }

        if (competitor.FisIsNextStarting)
        {
            raceEvent.NextstartList.Add(new Raceevent.Nextstart { bib = bib.Value });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends changed intermediate times. Each lap's intermediate number is its LapInfo order index
    /// plus one, and laps without LapInfo are skipped.
    /// </summary>
    private void SendCcInters(IEnumerable<TypedEdit<Lap>> edits)
    {
        // Intermediates are only sent when EnableLaps is false, which matches the intermediates
        // declared in CreateCcRaceInfo.
        if (_competition.EnableLaps)
            return;

        bool anyRealResults = false;

        var raceEvent = new Raceevent();
        foreach (var edit in edits)
        {
            var lap = edit.Item;
            var lapInfo = lap.GetLapInfo();
            if (lapInfo is not null)
                anyRealResults |= FillCcInter(raceEvent, _compute[lap], lapInfo.OrderIndex + 1, edit);
        }

        if (!anyRealResults)
            return;

        _sender.Post(new Livetiming { raceevent = raceEvent });
    }

    /// <summary>
    /// Adds one intermediate time for a lap; with an edit, only a change to ComputedTotalTime
    /// triggers it.
    /// </summary>
    private bool FillCcInter(Raceevent raceEvent, LapComputed lap, int lapOrder, TypedEdit<Lap>? edit)
    {
        if (edit?.Has(PropertyName.ComputedTotalTime) == false)
            return false;

        // Competitors carrying the combined flag get no intermediate times.
        if (lap.Model.Competitor.HasCombinedFlag())
            return false;

        var bib = lap.Model.Competitor.CombinedBib;
        if (!bib.HasValue)
            return false;

        // If the time has been removed by the edit itself, the string "0" is sent in its place;
        // otherwise a lap without a time is skipped.
        var time = ConvertTime(lap.ConditionalTotalTime);
        if (time == null)
        {
            if (edit?.Has(PropertyName.ComputedTotalTime) != true)
                return false;
            time = "0";
        }

        var diff = ConvertTime(lap.TimeBehind);
        raceEvent.InterList.Add(new Raceevent.Inter { i = lapOrder, bib = bib.Value, time = time, diff = diff });

        return true;
    }

    /// <summary>
    /// Formats a time span with the invariant culture; null stays null so optional attributes can
    /// be left out.
    /// </summary>
    private string? ConvertTime(TimeSpan? time)
    {
        if (time is null)
            return null;
        return time.Value.ToShortString(true, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds the jumping raceinfo from the competition, the class's hill and the settings, with
    /// one run that declares five judges.
    /// </summary>
    private Raceinfo CreateRaceInfo(ClassRound classRound, int runno, FisRunDiscipline runDiscipline)
    {
        var hill = classRound.Class.Hill;

        Raceinfo result = new Raceinfo(
            _competition.Name,
            hill?.Name,
            _settings.Discipline,
            _settings.Gender,
            _settings.Category,
            _competition.Place,
            hill?.HillSize,
            hill?.KPoint,
            hill?.MeterValue,
            _competition.EnableTeams
        );

        var racedef = new Raceinfo.Run.Racedef
        {
            speed = new Raceinfo.Run.Racedef.RacedefSpeed(),
            JudgeList =
            [
                new Raceinfo.Run.Racedef.RacedefJudge(1),
                new Raceinfo.Run.Racedef.RacedefJudge(2),
                new Raceinfo.Run.Racedef.RacedefJudge(3),
                new Raceinfo.Run.Racedef.RacedefJudge(4),
                new Raceinfo.Run.Racedef.RacedefJudge(5),
            ]
        };

        // The run starts at the round's start time or, without one, at the competition's; the base
        // gate is sent as the gate count.
        result.RunList.Add(new Raceinfo.Run(runno, runDiscipline, classRound.Round.StartTime ?? _competition.StartTime,
            racedef)
        {
            gatesnumber = classRound.BaseGate?.ToString(),
        });

        return result;
    }

    /// <summary>
    /// Builds the cross-country raceinfo with the course name, no hill values, one intermediate per
    /// lap and the finish distance.
    /// </summary>
    private Raceinfo CreateCcRaceInfo(Class cls, int runno, FisRunDiscipline runDiscipline)
    {
        // Distances are stored in kilometres and sent in metres, so 2.5 becomes 2500, and a
        // missing distance is sent as 0.
        const int metersPerKilometer = 1000;

        var result = new Raceinfo(
            _competition.Name,
            cls.ActualCourse?.Name,
            _settings.Discipline,
            _settings.Gender,
            _settings.Category,
            _competition.Place,
            null,
            null,
            null,
            _competition.EnableTeams);

        var racedef = new Raceinfo.Run.Racedef();

        if (_competition.EnableLaps is false)
        {
            foreach (var lap in cls.LapsInfo.OrderBy(x => x.OrderIndex))
            {
                racedef.InterList.Add(new Raceinfo.Run.Racedef.RacedefInter
                {
                    i = lap.OrderIndex + 1,
                    distance = lap.Distance * metersPerKilometer ?? 0,
                });
            }
        }

        // The finish distance uses the class's actual distance, scaled the same way as the
        // intermediates.
        racedef.finish = new Raceinfo.Run.Racedef.RacedefFinish
        {
            distance = cls.ActualDistance * metersPerKilometer ?? 0
        };

        var course = cls.ActualCourse;

        // The start time puts the class's start time onto the competition date; total climb is per
        // lap times the lap count, so 120 over 3 laps is sent as "360". A missing TotalClimb gives
        // null.
        result.RunList.Add(new Raceinfo.Run(
            runno, runDiscipline,
            _competition.StartTime?.SetTime(cls.ActualStartTime) ?? _competition.StartTime,
            racedef)
        {
            height = course?.HeightDiff?.ToString("0.#", CultureInfo.InvariantCulture),
            mclimb = course?.MaximumClimb?.ToString("0.#", CultureInfo.InvariantCulture),
            tclimb = ((course?.TotalClimb ?? null) * (cls.ActualLaps ?? 1))?.ToString("0.#", CultureInfo.InvariantCulture),
        });

        return result;
    }

    /// <summary>
    /// Lists qualified jumpers of the round in start order, using the competitor bib; racers that
    /// cannot be built are left out and the numbering closes up.
    /// </summary>
    private Startlist CreateStartList(ClassRound classRound, int runno)
    {
        var startlist = new Startlist(runno);
        var competitors = _compute[classRound.Jumps].Where(x => x.Qualified);
        int order = 1;
        foreach (var competitorJump in competitors.OrderBy(x => x.Order))
        {
            var competitor = competitorJump.Model.Competitor;
            var racer = CreateRacer(order, competitor, competitor.Bib);
            if (racer is not null)
            {
                startlist.RacerList.Add(racer);
                order++;
            }
        }

        return startlist;
    }

    /// <summary>
    /// Returns null when the competitor has no linked data record or no bib; a missing FIS code is
    /// sent as 0.
    /// </summary>
    private Startlist.Racer? CreateRacer(int order, Competitor competitor, int? bib)
    {
        var data = competitor.DataCompetitor;
        if (data is null || !bib.HasValue)
            return null;

        return new Startlist.Racer(order, bib.Value, data.FisLastname, data.FisFirstname, data.Nation,
            data.FISCode.GetValueOrDefault());
    }

    /// <summary>
    /// Adds every section of one jump to the raceevent and returns whether anything was added.
    /// Without an edit all available sections are sent, and with an edit only the sections whose
    /// properties changed.
    /// </summary>
    private bool FillJumpRaceEvent(Raceevent raceEvent, JumpComputed jumpComputed, TypedEdit<Jump>? edit,
        Jump? currentJump, Jump? nextCompetitorJump)
    {
        var model = jumpComputed.Model;

        var competitorBib = model.Competitor.Bib;
        // Jumps without a bib, or not qualified, are never reported.
        if (competitorBib is null || !jumpComputed.Qualified)
            return false;

        bool anyRealResults = false;
        int bib = competitorBib.Value;

        // The current jump in a running round is marked as started, and the next competitor's bib
        // is added as next to start.
        if (!model.Round.HasEnded && model == currentJump)
        {
            anyRealResults = true;
            raceEvent.StartList.Add(new Raceevent.Start { bib = bib });

            var nextCompetitorBib = nextCompetitorJump?.Competitor?.Bib;
            if (nextCompetitorBib.HasValue)
                raceEvent.NextstartList.Add(new Raceevent.Nextstart { bib = nextCompetitorBib.Value });
        }

        // A status such as DSQ replaces every other section of the jump.
        if (FillStatus(raceEvent, model.Status, bib))
            return true;

        // A changed status that is now none sets the edit to null, so the whole jump is sent
        // again, as it would be when a DSQ is cleared.
        if (edit?.Has(PropertyName.Status) == true)
            edit = null;

        // A change in will-qualify also forces a full resend, and a qualifying jump is added to
        // the qualified list.
        if (jumpComputed.WillQualifyEnabled)
        {
            if (edit?.Has(PropertyName.ComputedWillQualify) == true)
                edit = null;

            if (jumpComputed.WillQualify.GetValueOrDefault())
            {
                anyRealResults = true;
                raceEvent.QualifiedList.Add(new Raceevent.BibAttributeBase { bib = bib });
            }
        }

        // The speed section, like the later ones, is sent when there is no edit or the edit
        // touched its property.
        if (model.Speed is not null)
        {
            if (edit?.Has(PropertyName.Speed) ?? true)
            {
                anyRealResults = true;
                raceEvent.SpeedList.Add(new Raceevent.Speed
                {
                    bib = bib,
                    speed = model.Speed.Value
                });
            }
        }

        // Gate compensation needs both a gate and its points, pending values included.
        var gate = jumpComputed.GateOrPending;
        var gatePoints = jumpComputed.GetGatePointsOrPending(false);
        if (gate != null && gatePoints != null)
        {
            if (edit?.Has(PropertyName.Gate) ?? true)
            {
                anyRealResults = true;
                raceEvent.GatecompensationList.Add(new Raceevent.Gatecompensation
                {
                    bib = bib,
                    gate = gate.Value,
                    points = gatePoints.Value
                });
            }
        }

        if (model.Wind is not null && jumpComputed.PointsWind is not null)
        {
            if (edit?.Has(PropertyName.Wind) ?? true)
            {
                anyRealResults = true;
                raceEvent.WindcompensationList.Add(new Raceevent.Windcompensation
                {
                    bib = bib,
                    wind = model.Wind.Value,
                    points = jumpComputed.PointsWind.Value
                });
            }
        }

        if (model.Distance is not null && jumpComputed.PointsDistance is not null)
        {
            if (edit?.Has(PropertyName.Distance) ?? true)
            {
                anyRealResults = true;
                raceEvent.LengthList.Add(new Raceevent.Length
                {
                    bib = bib,
                    length = model.Distance.Value,
                    points = jumpComputed.PointsDistance.Value
                });
            }
        }

        // The distance to beat is only sent for the jump currently on the hill.
        if (model == currentJump)
        {
            if (jumpComputed.ToBeat is not null)
            {
                if (edit?.Has(PropertyName.ComputedToBeat) ?? true)
                {
                    anyRealResults = true;
                    raceEvent.JumpTobeatList.Add(new Raceevent.JumpTobeat
                    {
                        bib = bib,
                        distance = jumpComputed.ToBeat!.Value
                    });
                }
            }
        }

        // Points and cumulative points are sent together and only once the jump has finished and
        // both totals exist; ranks may be null.
        if (model.HasFinished(true))
        {
            if (edit?.Has(PropertyName.ComputedPoints, PropertyName.ComputedTotalPoints) ?? true)
            {
                if (jumpComputed is not null)
                {
                    if (jumpComputed.Points != null)
                    {
                        if (jumpComputed.TotalPoints != null)
                        {
                            anyRealResults = true;
                            raceEvent.PointsList.Add(new Raceevent.PointsRank
                            {
                                bib = bib,
                                points = jumpComputed.Points.Value,
                                rank = jumpComputed.Rank?.ToString()
                            });

                            raceEvent.CumulList.Add(new Raceevent.PointsRank
                            {
                                bib = bib,
                                points = jumpComputed.TotalPoints.Value,
                                rank = jumpComputed.TotalRank?.ToString()
                            });
                        }
                    }
                }
            }
        }

        // Judge marks are sent in full whenever any style mark changed.
        if (edit?.HasStyle() ?? true)
        {
            anyRealResults |= FillJudgeEvents(raceEvent, jumpComputed, bib);
        }

        return anyRealResults;
    }

    /// <summary>
    /// Returns true only for DNS, DNF, NPS and DSQ, each added to its own list; a status that is
    /// none, or any other value, adds nothing.
    /// </summary>
    private bool FillStatus(Raceevent raceEvent, StatusFlag status, int bib)
    {
        if (status.IsNone())
            return false;

        var bibAttributeBase = new Raceevent.BibAttributeBase { bib = bib };

        switch (status)
        {
            case StatusFlag.DNS:
                raceEvent.DnsList.Add(bibAttributeBase);
                return true;
            case StatusFlag.DNF:
                raceEvent.DnfList.Add(bibAttributeBase);
                return true;
            case StatusFlag.NPS:
                raceEvent.NpsList.Add(bibAttributeBase);
                return true;
            case StatusFlag.DSQ:
                raceEvent.DsqList.Add(bibAttributeBase);
                return true;
        }

        return false;
    }

    /// <summary>
    /// Sends each judge's mark and flags the dropped highest and lowest marks, but only when all
    /// five are present. It returns false when no mark exists.
    /// </summary>
    private bool FillJudgeEvents(Raceevent raceEvent, JumpComputed jumpComputed, int bib)
    {
        var jump = jumpComputed.Model;
        int minIndex = -1;
        int maxIndex = -1;

        var values = new decimal?[]
        {
            jump.StyleA,
            jump.StyleB,
            jump.StyleC,
            jump.StyleD,
            jump.StyleE,
        };

        // For example 18.0, 18.5, 17.5, 18.5, 19.0: min 17.5 is index 2, then max 19.0 is index 4,
        // so judges 3 and 5 are flagged.
        if (values.All(x => x != null))
        {
            var min = values.Min();
            var max = values.Max();

            minIndex = Array.LastIndexOf(values, min);
            // Overwriting the minimum with max + 1 keeps it from being chosen again as the
            // maximum. With five equal 18s, index 4 becomes the minimum and index 3 the maximum,
            // so two judges are still dropped.
            values[minIndex] = max + 1;

            maxIndex = Array.LastIndexOf(values, max);

            if (jumpComputed.PointsStyle is not null)
                raceEvent.JudgetotalList.Add(new Raceevent.PointsRank
                {
                    bib = bib,
                    points = jumpComputed.PointsStyle.Value,
                });
        }

        // Judges are numbered 1 to 5 in style order; with any mark missing, none is flagged
        // because both indexes stay -1.
        if (jump.StyleA is not null)
            raceEvent.JudgeList.Add(
                new Raceevent.Judge(bib, 1, jump.StyleA.Value,
                    minIndex == 0 || maxIndex == 0));

        if (jump.StyleB is not null)
            raceEvent.JudgeList.Add(
                new Raceevent.Judge(bib, 2, jump.StyleB.Value,
                    minIndex == 1 || maxIndex == 1));

        if (jump.StyleC is not null)
            raceEvent.JudgeList.Add(
                new Raceevent.Judge(bib, 3, jump.StyleC.Value,
                    minIndex == 2 || maxIndex == 2));

        if (jump.StyleD is not null)
            raceEvent.JudgeList.Add(
                new Raceevent.Judge(bib, 4, jump.StyleD.Value,
                    minIndex == 3 || maxIndex == 3));

        if (jump.StyleE is not null)
            raceEvent.JudgeList.Add(
                new Raceevent.Judge(bib, 5, jump.StyleE.Value,
                    minIndex == 4 || maxIndex == 4));

        // The overwritten slot is never null, so this is true exactly when at least one mark
        // exists.
        return values.Any(x => x is not null);
    }
}
