/*
 * Builds FIS live-timing messages for a running competition and posts them over a single
 * connection, for ski jumping rounds and for cross-country classes. The constructor picks a port
 * from the mode and creates a LiveFisConnection from the settings. The public Send methods
 * recompute the affected class through the shared ComputeContext where needed, assemble Livetiming
 * payloads (raceinfo, startlist, raceevent) through the private Create and Fill helpers, and post
 * them. Incremental senders take TypedEdit lists and use each edit's changed properties to choose
 * what to include, posting nothing when no item contributes. Full senders pass a null edit, so
 * every available field is written.
 */
using System.Globalization;
using System.Text;
using SelreLin.App.Business;
using SelreLin.App.Business.Edits;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using FisRaceGender = SelreLin.App.ImportExport.FIS.Export.FisRaceGender;

namespace SelreLin.App.ImportExport.FIS.Live;

/// <summary>
/// Wraps one live-timing connection together with the competition state it reports on. The
/// computation context and competition are taken from that state once, in the constructor.
/// </summary>
internal class LiveFisContext
{
    /// <summary>
    /// Source of computed jumps, competitors and laps, looked up through its indexer and refreshed
    /// by RecomputeByClass before start lists are built.
    /// </summary>
    private readonly ComputeContext _compute;
    private readonly Competition _competition;
    /// <summary>
    /// Every message in this class, except SendXml's raw payload, goes out through Post on this
    /// connection.
    /// </summary>
    private readonly LiveFisConnection _connection;

    /// <summary>
    /// Launcher mode connects to PortJp and any other mode to PortCc. A null host or password is
    /// passed on as an empty string.
    /// </summary>
    public LiveFisContext(LiveFisSettings settings, CompetitionState state, LiveFisMode mode)
    {
        _settings = settings;
        State = state;

        _compute = State.Compute;
        _competition = State.Competition;
        var port = mode == LiveFisMode.Launcher ? settings.PortJp : settings.PortCc;
        _connection = new LiveFisConnection(_settings.Host ?? "", port, _settings.Codex, _settings.Password ?? "");
    }

    public CompetitionState State { get; }

    public void Close()
    {
        _connection.Close();
    }

    /// <summary>
    /// Posts an endrun command whose payload is an empty element.
    /// </summary>
    public void SendEnd()
    {
        _connection.Post(
            new Livetiming
            {
                command = new Command { endrun = new Empty { }, },
            });
    }

    /// <summary>
    /// Recomputes the class in jumping mode first, so that Qualified and Order are current. It then
    /// posts the race info and, in a second message, the start list together with any results
    /// already present.
    /// </summary>
    public void SendStartList(ClassRound classRound)
    {
        _compute.RecomputeByClass(classRound.Class, ComputeMode.Jumping);

        // The next round is searched across the whole competition by OrderIndex + 1 and is null
        // after the last round. It only decides whether a trial round counts as a qualification.
        var nextRound = _competition.Rounds.FirstOrDefault(x => x.OrderIndex == classRound.OrderIndex + 1);

        // Both tests lower-case the round name and look for a substring, and they require Trial. A
        // null name never matches.
        bool IsRoundTraining(Round round) => round.Trial && round.Name?.ToLower().Contains("training") == true;
        bool IsRoundPcr(Round round) => round.Trial && (round.Name?.ToLower().Contains("pcr") == true || round.Name?.ToLower().Contains("provisional") == true);

        var runno = 1;
        FisRunDiscipline runDiscipline;
        // Trial rounds get a discipline in this priority: a training number, then Q, then PR, then
        // TRI. runno stays 1 for them.
        if (classRound.Round.Trial || IsRoundPcr(classRound.Round))
        {
            if (IsRoundTraining(classRound.Round))
            {
                // Uses the 1-based position among training rounds in RoundsOrdered; e.g. the
                // second training round gives T2. A fifth or later round, or one not found
                // (IndexOf -1 gives 0), falls back to T1.
                runDiscipline = (_competition.RoundsOrdered.Where(IsRoundTraining).ToList().IndexOf(classRound.Round) + 1) switch
                {
                    2 => FisRunDiscipline.T2,
                    3 => FisRunDiscipline.T3,
                    4 => FisRunDiscipline.T4,
                    _ => FisRunDiscipline.T1,
                };
            }
            else if (nextRound?.QualifiedNumber != null && CompetitionOptions.Instance.EnableQualification)
            {
                runDiscipline = FisRunDiscipline.Q;
            }
            else if (IsRoundPcr(classRound.Round))
            {
                runDiscipline = FisRunDiscipline.PR;
            }
            else
            {
                runDiscipline = FisRunDiscipline.TRI;
            }
        }
        else
        {
            // Scored rounds get runno from their 1-based position among non-trial rounds; e.g. in
            // training, trial, round 1, round 2, the last one gets runno 2. If the round is not
            // found, runno stays 1.
            var r = _competition.RoundsOrdered.Where(x => !x.Trial).ToList().IndexOf(classRound.Round);
            if (r >= 0)
            {
                runno = r + 1;
            }

            runDiscipline = FisRunDiscipline.Empty;
        }

        _connection.Post(new Livetiming { raceinfo = CreateRaceInfo(classRound, runno, runDiscipline) });

        var lstr = new Livetiming { startlist = CreateStartList(classRound, runno), };
        var race = new Raceevent();
        // The raceevent is attached only when FillAllResults added at least one entry, so no empty
        // results block is sent with the start list.
        if (FillAllResults(race, classRound))
        {
            lstr.raceevent = race;
        }

        _connection.Post(lstr);
    }

    /// <summary>
    /// runno is fixed at 3 with no discipline. The race info is posted before the class is
    /// recomputed in cross-country mode; the start list and then all results follow, each as its
    /// own message.
    /// </summary>
    public void SendCcStartList(Class cls)
    {
        var runno = 3;
        FisRunDiscipline runDiscipline = FisRunDiscipline.Empty;

        _connection.Post(new Livetiming { raceinfo = CreateCcRaceInfo(cls, runno, runDiscipline) });

        _compute.RecomputeByClass(cls, ComputeMode.CrossCountry);

        var livetiming = new Startlist(runno);
        List<CompetitorComputed> competitors = _compute[cls.CombinedCompetitors];
        // number advances only when a racer is added, so competitors skipped by CreateRacer leave
        // no gaps. E.g. with three competitors where the second has no CombinedBib, the order
        // numbers are 1 and 2.
        var number = 1;
        foreach (CompetitorComputed x in competitors.OrderBy(x => x.CcOrder))
        {
            Startlist.Racer? r = CreateRacer(number, x.Model, x.Model.CombinedBib);

            if (r != null)
            {
                // The invariant HH:mm:ss format gives e.g. "10:30:00". A null start time leaves
                // starttime null.
                r.starttime = x.Model.CombinedStartTime?.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                livetiming.RacerList.Add(r);
                number++;
            }
        }

        _connection.Post(new Livetiming { startlist = livetiming });

        SendAllCcResults(cls);
    }

    /// <summary>
    /// Wraps a caller-supplied XML fragment in a livetiming root element and sends the bytes with
    /// SendRaw instead of Post. The root carries the codex, the password, sequence 0 and the
    /// current UTC time.
    /// </summary>
    public void SendXml(string xml)
    {
        string pre = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><livetiming codex=\"{_settings.Codex}\" passwd=\"{_settings.Password}\" sequence=\"{0}\" timestamp=\"{DateTime.UtcNow.ToString("HH:mm:ss")}\">";
        const string post = "</livetiming>";

        try
        {
            // Any exception from the send is swallowed, so a failed raw send never reaches the
            // caller.
            _connection.SendRaw(Encoding.UTF8.GetBytes(pre + xml + post));
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Posts a clear command with an empty payload.
    /// </summary>
    public void SendClear()
    {
        _connection.Post(
            new Livetiming
            {
                command = new Command { clear = new Empty { }, },
            });
    }

    /// <summary>
    /// When jumps is not null the edits are ignored (see FillAllResults). The message is posted
    /// only if some jump contributed an entry.
    /// </summary>
    public void SendAllResults(IEnumerable<JumpComputed> jumps, IEnumerable<TypedEdit<Jump>>? edits)
    {
        var raceEvent = new Raceevent();

        if (!FillAllResults(raceEvent, jumps, edits))
        {
            return;
        }

        _connection.Post(new Livetiming { raceevent = raceEvent, });
    }


    /// <summary>
    /// The full results of a class round: qualified jumps in start order with a null edit, so every
    /// available field is written.
    /// </summary>
    private bool FillAllResults(Raceevent raceEvent, ClassRound classRound)
        => FillAllResults(
            raceEvent,
            _compute[classRound.Jumps].Where(x => x.Qualified).OrderBy(x => x.Order),
            null);

    /// <summary>
    /// jumps takes precedence and edits are used only when jumps is null. |= runs every item
    /// without short-circuiting and reports whether any item added something.
    /// </summary>
    private bool FillAllResults(Raceevent raceEvent, IEnumerable<JumpComputed>? jumps, IEnumerable<TypedEdit<Jump>>? edits)
    {
        var added = false;

        Jump? currentJump = State.CurrentStartedJump;
        // The current and next jump are worked out once here and shared by every item, so that
        // start and next-start entries are attached only to the matching jump.
        Jump? nextJump = currentJump == null ? null : State.Compute.Helpers.GetNextJump(currentJump, true);

        if (jumps != null)
        {
            foreach (JumpComputed jumpComputed in jumps)
            {
                added |= FillJumpRaceEvent(raceEvent, jumpComputed, null, currentJump, nextJump);
            }
        }
        else if (edits != null)
        {
            foreach (TypedEdit<Jump> edit in edits)
            {
                // Each edit's item is resolved to its computed entry through _compute before
                // filling.
                added |= FillJumpRaceEvent(raceEvent, _compute[edit.Item], edit, currentJump, nextJump);
            }
        }

        return added;
    }

    /// <summary>
    /// Sends status for every competitor in CcOrder with a null edit, plus each lap's intermediate
    /// time numbered by its 1-based position in LapsOrdered. This is posted even when nothing was
    /// added.
    /// </summary>
    private void SendAllCcResults(Class cls)
    {
        var res = new Raceevent();

        foreach (CompetitorComputed c in _compute[cls.CombinedCompetitors].OrderBy(x => x.CcOrder))
        {
            FillCcStatus(res, c, null);

            // Intermediates are sent only while EnableLaps is false. The same condition gates
            // SendCcInters and the inter definitions in CreateCcRaceInfo.
            if (!_competition.EnableLaps)
            {
                List<LapComputed> laps = _compute[c.Model.LapsOrdered];

                for (var l = 0; l < laps.Count; l++)
                {
                    FillCcInter(res, laps[l], l + 1, null);
                }
            }
        }

        _connection.Post(new Livetiming { raceevent = res, });
    }


    /// <summary>
    /// Posts a single raceevent holding every competitor edit that produced an entry, or nothing if
    /// none did.
    /// </summary>
    public void SendCcStatuses(IEnumerable<TypedEdit<Competitor>> edits)
    {
        var added = false;

        var res = new Raceevent();
        foreach (TypedEdit<Competitor> edit in edits)
        {
            Competitor competitor = edit.Item;
            added |= FillCcStatus(res, _compute[competitor], edit);
        }

        if (!added)
        {
            return;
        }

        _connection.Post(new Livetiming { raceevent = res, });
    }

    /// <summary>
    /// Adds at most one entry per competitor, picked in this order: status flag, finish, started,
    /// next starting. E.g. a competitor with a rank, a total time and FisHasStarted gets only a
    /// finish entry. Returns false when there is no CombinedBib or nothing applies.
    /// </summary>
    private bool FillCcStatus(Raceevent raceEvent, CompetitorComputed competitor, TypedEdit<Competitor>? edit)
    {
        if (competitor.Model.CombinedBib == null)
        {
            return false;
        }

        // With a null edit the comparison is null, not false, so full sends always continue. An
        // edit continues only if it touches one of these properties.
        if (edit?.Has(
                         PropertyName.Status,
                         PropertyName.StartTime,
                         PropertyName.ComputedTotalTime,
                         PropertyName.PhotoFinish,
                         PropertyName.PhotoFinishOrder,
                         PropertyName.HasStarted,
                         PropertyName.IsNextStarting)
                     == false)
        {
            return false;
        }

        var bib = competitor.Model.CombinedBib.Value;

        if (FillStatus(raceEvent, competitor.Model.CombinedStatus, bib))
        {
            return true;
        }

        var rank = competitor.CcTotalTimeRank;
        var totalTime = ConvertTime(competitor.TotalTime);

        if (rank != null && totalTime != null)
        {
            var diff = ConvertTime(competitor.TotalTimeBehind);

            var finish = new Raceevent.Finish { bib = bib, time = totalTime, diff = diff, rank = rank.Value, };
            // In a photo finish the finish entry is still added. Its rank indexes are set from the
            // rank once the photo finish is ready; until then the bib is also listed under
            // PhotoFinishList.
            if (competitor.PhotoFinish)
            {
                if (competitor.PhotoFinishReady)
                {
                    finish.rankindex = rank.Value.ToString();
                    finish.orderindex = rank.Value.ToString();
                }
                else
                {
                    raceEvent.PhotoFinishList.Add(new Raceevent.PhotoFinish { bib = bib });
                }
            }

            raceEvent.FinishList.Add(finish);
            return true;
        }

        if (competitor.FisHasStarted)
        {
            raceEvent.StartList.Add(new Raceevent.Start { bib = bib, });
            return true;
        }

        if (competitor.FisIsNextStarting)
        {
            raceEvent.NextstartList.Add(new Raceevent.Nextstart { bib = bib });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns immediately when EnableLaps is true. Laps without LapInfo are skipped, and the
    /// intermediate number is the 1-based OrderIndex.
    /// </summary>
    public void SendCcInters(IEnumerable<TypedEdit<Lap>> edits)
    {
        if (_competition.EnableLaps)
        {
            return;
        }

        var added = false;
        var res = new Raceevent();
        foreach (TypedEdit<Lap> edit in edits)
        {
            Lap lap = edit.Item;
            LapInfo? lapInfo = lap.GetLapInfo();

            if (lapInfo != null)
            {
                added |= FillCcInter(res, _compute[lap], lapInfo.OrderIndex + 1, edit);
            }
        }

        if (!added)
        {
            return;
        }

        _connection.Post(new Livetiming { raceevent = res, });
    }

    /// <summary>
    /// Returns false when an edit does not touch ComputedTotalTime, when the competitor has the
    /// combined flag, or when there is no CombinedBib.
    /// </summary>
    private bool FillCcInter(Raceevent raceEvent, LapComputed lap, int lapOrder, TypedEdit<Lap>? edit)
    {
        if (edit?.Has(PropertyName.ComputedTotalTime) == false)
        {
            return false;
        }

        if (lap.Model.Competitor.HasCombinedFlag())
        {
            return false;
        }

        int? bibN = lap.Model.Competitor.CombinedBib;

        if (bibN == null)
        {
            return false;
        }

        var bib = bibN.Value;

        var totalTime = ConvertTime(lap.ConditionalTotalTime);

        if (totalTime == null)
        {
            // At this point edit is either null or touches ComputedTotalTime, so only full sends
            // stop here. An edit that leaves the time null is still sent, with time "0".
            if (edit?.Has(PropertyName.ComputedTotalTime) != true)
            {
                return false;
            }

            totalTime = "0";
        }

        var diff = ConvertTime(lap.TimeBehind);

        raceEvent.InterList.Add(new Raceevent.Inter { i = lapOrder, bib = bib, time = totalTime, diff = diff, });

        return true;
    }

    /// <summary>
    /// Null stays null; otherwise the formatting comes from ToShortString with the invariant
    /// culture.
    /// </summary>
    private string? ConvertTime(TimeSpan? time)
    {
        return time?.ToShortString(true, CultureInfo.InvariantCulture);
    }

    #region RaceInfo

    /// <summary>
    /// Hill size and K point are cast to int?, and every hill field is null when the class has no
    /// hill. Five judge slots, numbered 1 to 5, are always declared, and the speed definition is an
    /// empty element.
    /// </summary>
    private Raceinfo CreateRaceInfo(ClassRound classRound, int runno, FisRunDiscipline runDiscipline)
    {
        Hill? hill = classRound.Class.Hill;

        var raceInfo = new Raceinfo(
            _competition.Name,
            hill?.Name,
            _settings.Discipline,
            _settings.Gender,
            _settings.Category,
            _competition.Place,
            (int?)hill?.HillSize,
            (int?)hill?.KPoint,
            hill?.MeterValue,
            _competition.EnableTeams);

        var racedef = new Raceinfo.Run.Racedef
        {
            speed = new Raceinfo.Run.Racedef.RacedefSpeed { },
            JudgeList = new List<Raceinfo.Run.Racedef.RacedefJudge>
            {
                new Raceinfo.Run.Racedef.RacedefJudge(1),
                new Raceinfo.Run.Racedef.RacedefJudge(2),
                new Raceinfo.Run.Racedef.RacedefJudge(3),
                new Raceinfo.Run.Racedef.RacedefJudge(4),
                new Raceinfo.Run.Racedef.RacedefJudge(5),
            },
        };

        // The round's start time is used, or the competition's when the round has none. A null
        // BaseGate leaves gatesnumber null.
        raceInfo.RunList.Add(
            new Raceinfo.Run(
                runno,
                runDiscipline,
                classRound.Round.StartTime ?? _competition.StartTime,
                racedef) { gatesnumber = classRound.BaseGate?.ToString(), });

        return raceInfo;
    }

    /// <summary>
    /// Courses have no hill data, so hill size, K point and meter value are passed as null. Inter
    /// and finish distances are multiplied by 1000, e.g. 2.5 becomes 2500, and a null distance
    /// becomes 0.
    /// </summary>
    private Raceinfo CreateCcRaceInfo(Class cls, int runno, FisRunDiscipline runDiscipline)
    {
        const int unitM1 = 1000;

        var raceInfo = new Raceinfo(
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

        if (!_competition.EnableLaps)
        {
            foreach (LapInfo lapInfo in cls.LapsInfo.OrderBy(x => x.OrderIndex))
            {
                racedef.InterList.Add(
                    new Raceinfo.Run.Racedef.RacedefInter
                    {
                        i = lapInfo.OrderIndex + 1,
                        distance = (lapInfo.Distance * (decimal?)unitM1) ?? 0,
                    });
            }
        }

        racedef.finish = new Raceinfo.Run.Racedef.RacedefFinish

        {
            distance = (cls.ActualDistance * (decimal?)unitM1) ?? 0,
        };

        Course? course = cls.ActualCourse;

        // When the competition has no StartTime, both customStart and time are null. Otherwise
        // SetTime's result is used, falling back to the plain competition start if it is null.
        DateTime? customStart = _competition.StartTime
            ?.SetTime(cls.ActualStartTime);
        var time = customStart ?? _competition.StartTime;
        raceInfo.RunList.Add(
            new Raceinfo.Run(
                runno,
                runDiscipline,
                time,
                racedef)
            {
                height = course?.HeightDiff?.ToString("0.#", CultureInfo.InvariantCulture),
                mclimb = course?.MaximumClimb?.ToString("0.#", CultureInfo.InvariantCulture),
                tclimb = (course?.TotalClimb * (cls.ActualLaps ?? 1))
                    ?.ToString("0.#", CultureInfo.InvariantCulture),
            });

        return raceInfo;
    }

    /// <summary>
    /// Lists qualified jumps in their Order. As in the cross-country list, the order number
    /// advances only for racers that were actually added.
    /// </summary>
    private Startlist CreateStartList(ClassRound classRound, int runno)
    {
        var livetiming = new Startlist(runno);

        IEnumerable<JumpComputed> jumps = _compute[classRound.Jumps]
            .Where(x => x.Qualified);

        int order = 1;

        foreach (JumpComputed j in jumps.OrderBy(x => x.Order))
        {
            Startlist.Racer? r = CreateRacer(order, j.Model.Competitor, j.Model.Competitor.Bib);

            if (r != null)
            {
                livetiming.RacerList.Add(r);
                order++;
            }
        }

        return livetiming;
    }

    /// <summary>
    /// Returns null when the competitor has no DataCompetitor or the given bib is null, so the
    /// caller skips it. A missing FISCode is sent as 0.
    /// </summary>
    private Startlist.Racer? CreateRacer(int order, Competitor competitor, int? bib)
    {
        DataCompetitor? competitionData = competitor.DataCompetitor;
        if (competitionData == null || bib == null)
        {
            return null;
        }

        return new Startlist.Racer(
            order,
            bib.Value,
            competitionData.FisLastname,
            competitionData.FisFirstname,
            competitionData.Nation,
            competitionData.FISCode ?? 0);
    }

    #endregion

    #region Jumps

    /// <summary>
    /// Returns false for jumps without a bib or not qualified. With a null edit every available
    /// field is written; with an edit, most fields only when their property changed.
    /// </summary>
    private bool FillJumpRaceEvent(Raceevent raceEvent, JumpComputed jumpComputed, TypedEdit<Jump>? edit, Jump? currentJump, Jump? nextCompetitorJump)
    {
        Jump jump = jumpComputed.Model;

        if (jump.Competitor.Bib == null || !jumpComputed.Qualified)
        {
            return false;
        }

        var changed = false;

        var bib = jump.Competitor.Bib.Value;
        // Only while its round has not ended does the current jump get a start entry, plus a
        // next-start entry when the next jump's competitor has a bib.
        if (!jump.Round.HasEnded && jump == currentJump)
        {
            changed = true;
            raceEvent.StartList.Add(new Raceevent.Start { bib = bib, });

            int? nextJumps = nextCompetitorJump?.Competitor.Bib;
            if (nextJumps != null)
            {
                raceEvent.NextstartList.Add(new Raceevent.Nextstart { bib = nextJumps.Value });
            }
        }

        // A status such as DNS ends the fill with true. Any start entries already added stay, but
        // no scores follow.
        if (FillStatus(raceEvent, jump.Status, bib))
        {
            return true;
        }

        // A status change drops the edit, so every field is resent; e.g. after a status is
        // cleared, distance, wind and points all go out again.
        if (edit?.Has(PropertyName.Status) == true)
        {
            edit = null;
        }

        if (jumpComputed.WillQualifyEnabled)
        {
            if (edit?.Has(PropertyName.ComputedWillQualify) == true)
            {
                edit = null;
            }

            // When WillQualify is enabled and true, the qualified entry is added on every call,
            // whatever the edit touched.
            if (jumpComputed.WillQualify == true)
            {
                changed = true;
                raceEvent.QualifiedList.Add(new Raceevent.BibAttributeBase { bib = bib });
            }
        }

        if (jump.Speed != null)
        {
            if (edit?.Has(PropertyName.Speed) ?? true)
            {
                changed = true;
                raceEvent.SpeedList.Add(new Raceevent.Speed { bib = bib, speed = jump.Speed.Value, });
            }
        }

        // Falls back to the pending gate and pending gate points when the jump has none recorded.
        // The entry needs both a gate and points.
        int? gate = jumpComputed.Model.Gate ?? jumpComputed.PendingGate;
        decimal? compensation = jumpComputed.GetGatePointsOrPending(false);
        if (gate != null && compensation != null)
        {
            if (edit?.Has(PropertyName.Gate) ?? true)
            {
                changed = true;
                raceEvent.GatecompensationList.Add(
                    new Raceevent.Gatecompensation
                    {
                        bib = bib,
                        gate = gate.Value,
                        points = compensation.Value,
                    });
            }
        }

        if (jump.Wind != null && jumpComputed.PointsWind != null)
        {
            if (edit?.Has(PropertyName.Wind) ?? true)
            {
                changed = true;
                raceEvent.WindcompensationList.Add(
                    new Raceevent.Windcompensation
                    {
                        bib = bib,
                        wind = jump.Wind.Value,
                        points = jumpComputed.PointsWind.Value,
                    });
            }
        }

        if (jump.Distance != null && jumpComputed.PointsDistance != null)
        {
            if (edit?.Has(PropertyName.Distance) ?? true)
            {
                changed = true;
                raceEvent.LengthList.Add(
                    new Raceevent.Length
                    {
                        bib = bib,
                        length = jump.Distance.Value,
                        points = jumpComputed.PointsDistance.Value,
                    });
            }
        }

        // The distance to beat is sent only for the current jump.
        if (jump == currentJump)
        {
            if (jumpComputed.ToBeat != null)
            {
                if (edit?.Has(PropertyName.ComputedToBeat) ?? true)
                {
                    changed = true;
                    raceEvent.JumpTobeatList.Add(
                        new Raceevent.JumpTobeat { bib = bib, distance = jumpComputed.ToBeat.Value, });
                }
            }
        }

        if (jump.HasFinished(true))
        {
            // PointsList gets this jump's points and rank, while CumulList gets the running total
            // and total rank. Both are sent only once the jump has finished and both values exist.
            if (edit?.Has(PropertyName.ComputedPoints, PropertyName.ComputedTotalPoints) ?? true)
            {
                if (jumpComputed.Points != null && jumpComputed.TotalPoints != null)
                {
                    changed = true;

                    raceEvent.PointsList.Add(
                        new Raceevent.PointsRank
                        {
                            bib = bib,
                            points = jumpComputed.Points.Value,
                            rank = jumpComputed.Rank?.ToString(),
                        });

                    raceEvent.CumulList.Add(
                        new Raceevent.PointsRank
                        {
                            bib = bib,
                            points = jumpComputed.TotalPoints.Value,
                            rank = jumpComputed.TotalRank?.ToString(),
                        });
                }
            }
        }

        // Judge marks go out on full sends and for edits that IsStyle accepts.
        if (edit?.IsStyle() ?? true)
        {
            changed |= FillJudgeEvents(raceEvent, jumpComputed, bib);
        }

        return changed;
    }

    #endregion

    /// <summary>
    /// Maps Missed to DNS, Incomplete to DNF, NoWind to NPS and Judge to DSQ, returning true. Gate,
    /// None and any other value return false, so the caller goes on filling scores.
    /// </summary>
    private bool FillStatus(Raceevent raceEvent, StatusFlag status, int bib)
    {
        if (status.IsNone())
        {
            return false;
        }

        var bibAttribute = new Raceevent.BibAttributeBase { bib = bib };
        switch (status)
        {
            case StatusFlag.Missed:
                raceEvent.DnsList.Add(bibAttribute);
                return true;

            case StatusFlag.Incomplete:
                raceEvent.DnfList.Add(bibAttribute);
                return true;

            case StatusFlag.NoWind:
                raceEvent.NpsList.Add(bibAttribute);
                return true;

            case StatusFlag.Judge:
                raceEvent.DsqList.Add(bibAttribute);
                return true;

            case StatusFlag.Gate:
            case StatusFlag.None:
            default:
                return false;
        }
    }

    /// <summary>
    /// Sends each judge's mark. When all five marks are present, it also flags one lowest and one
    /// highest mark and adds the style total if it is known. Returns true if any mark exists.
    /// </summary>
    private bool FillJudgeEvents(Raceevent raceEvent, JumpComputed jumpComputed, int bib)
    {
        const int judgeOrder = 1;

        Jump jump = jumpComputed.Model;
        var minNr = -1;
        var maxNr = -1;

        decimal?[] styles =
        {
            jump.StyleA, jump.StyleB, jump.StyleC, jump.StyleD, jump.StyleE,
        };

        if (styles.All(x => x != null))
        {
            decimal? min = styles.Min();
            decimal? max = styles.Max();
            // The last lowest mark is replaced by max + 1, so the highest search cannot land on
            // it. E.g. [18, 17.5, 18, 19, 17.5] flags index 4 as lowest and index 3 as highest. If
            // all five marks are 18, indexes 4 and 3 are flagged, so two different judges are
            // always marked.
            minNr = Array.LastIndexOf(styles, min);
            styles[minNr] = max + judgeOrder;
            maxNr = Array.LastIndexOf(styles, max);

            if (jumpComputed.PointsStyle != null)
            {
                raceEvent.JudgetotalList.Add(
                    new Raceevent.PointsRank
                        { bib = bib, points = jumpComputed.PointsStyle.Value, });
            }
        }

        // The Judge entries use the jump's own marks, not the local array, so the replaced value
        // is never sent. With any mark missing, minNr and maxNr stay -1 and nothing is flagged.
        if (jump.StyleA != null)
        {
            raceEvent.JudgeList.Add(new Raceevent.Judge(bib, 1, jump.StyleA.Value, minNr == 0 || maxNr == 0));
        }

        if (jump.StyleB != null)
        {
            raceEvent.JudgeList.Add(new Raceevent.Judge(bib, 2, jump.StyleB.Value, minNr == 1 || maxNr == 1));
        }

        if (jump.StyleC != null)
        {
            raceEvent.JudgeList.Add(new Raceevent.Judge(bib, 3, jump.StyleC.Value, minNr == 2 || maxNr == 2));
        }

        if (jump.StyleD != null)
        {
            raceEvent.JudgeList.Add(new Raceevent.Judge(bib, 4, jump.StyleD.Value, minNr == 3 || maxNr == 3));
        }

        if (jump.StyleE != null)
        {
            raceEvent.JudgeList.Add(new Raceevent.Judge(bib, 5, jump.StyleE.Value, minNr == 4 || maxNr == 4));
        }

        return styles.Any(x => x != null);
    }

    /// <summary>
    /// Settings supply the connection parameters, the race info fields and the SendXml header.
    /// </summary>
    private readonly LiveFisSettings _settings;
}
