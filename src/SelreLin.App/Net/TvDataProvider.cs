/*
 * Turns the live competition state into data for a TV graphics feed. It produces push messages
 * about the saved or current jump, and on-demand responses: event information, start lists, result
 * lists, team lists and a single athlete's result. The query methods hold the entity layer's
 * collection lock while they run. Most of them first recompute a private ComputeContext, then
 * resolve the requested ids through the Find helpers. Message builders read the state's own
 * Compute and take no lock. When teams are enabled, team classes play the role of classes and
 * ordinary classes become groups.
 */
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.Servers.Types;
using SelreLin.Servers.Types.Tv;

namespace SelreLin.App.Net;

/// <summary>
/// Each public method builds a fresh response object from the competition state at the moment of
/// the call.
/// </summary>
public class TvDataProvider : ITvDataProvider
{
    private readonly CompetitionState _state;
    /// <summary>
    /// Kept apart from _state.Compute and recomputed by the list and athlete queries, so results
    /// read here reflect a recompute done under the collection lock.
    /// </summary>
    private readonly ComputeContext _compute;

    public TvDataProvider(CompetitionState state)
    {
        _state = state;
        // Built once, over the Competition object the state holds at construction.
        _compute = new ComputeContext(_state.Competition);
    }

    /// <summary>
    /// Sets the athlete, status and info flags, so the all-false check in CreateMessage never fires
    /// here. The result can still be null if the message fails IsValid.
    /// </summary>
    public Message? CreateAllMessage()
    {
        return CreateMessage(
            athlete: true,
            status: true,
            info: true,
            speed: false,
            distance: false);
    }

    /// <summary>
    /// Each flag fills one section of the message; unset sections stay null. Returns null when
    /// every flag is false, or when the assembled message fails IsValid.
    /// </summary>
    public Message? CreateMessage(bool athlete, bool status, bool info, bool speed, bool distance)
    {
        if (!athlete && !status && !info && !speed && !distance)
            return null;

        Jump? jump = _state.SavedOrCurrentJump;
        // Every later use of jumpComp goes through ?., so with no computed jump Gate and ToBeat
        // stay null and PointsGate falls back to 0.
        JumpComputed? jumpComp = _state.Compute.GetNull(jump);

        var msg = new Message();
        if (athlete)
            msg.Athlete = GetMessageResultAthlete(_state);
        if (status)
            msg.Status = GetMessageStatus(_state);
        // Speed and distance are sent only when asked for and when the jump has a value, so a jump
        // that is not yet measured leaves them unset instead of sending zero.
        if (speed && jump != null && jump.Speed != null)
            msg.Speed = new DecimalType(jump.Speed.Value);
        if (distance && jump != null && jump.Distance != null)
            msg.Distance = new DecimalType(jump.Distance.Value);
        if (info)
            msg.Info = new InfoType()
            {
                Gate = jumpComp?.GateOrPending,
                PointsGate = jumpComp?.GetGatePoints(jumpComp.GateOrPending, out _) ?? 0,
                Wind = _state.CurrentWind?.Tws,
                ToBeat = jumpComp?.ToBeat,
                LightPhase = (int)_state.StartLightsManager.Stage,
                LightTime = _state.StartLightsManager.DisplayStageTime ?? 0,
                LightCurrent = _state.CurrentJump is not null && _state.StartLightsManager.NextJump == _state.CurrentJump,
            };

        // A message may carry only null sections (for example status only, or speed requested with
        // no speed), and IsValid decides whether it is worth sending.
        if (!msg.IsValid())
            return null;
        return msg;
    }

    /// <summary>
    /// Always returns a message. Data carries the jump's reason only for MarkAbsent and Disqualify,
    /// and becomes "" when that reason is null or for any other event type.
    /// </summary>
    public Message? CreateEventMessage(MessageEventType type, Jump jump)
    {
        var msg = new Message
        {
            Event = new MessageEvent
            {
                Type = type,
                Athlete = TvDataHelpers.CreateBaseAthlete(jump.Competitor),
                Data = (type is MessageEventType.MarkAbsent or MessageEventType.Disqualify) ? (jump.Reason ?? "") : "",
            },
        };

        return msg;
    }

    /// <summary>
    /// In team mode the current Class is reported as Group and the current TeamClass as Class.
    /// Otherwise Class is the current class and Group is null. The hill always comes from the
    /// current class, so with no current class Hill is null.
    /// </summary>
    private static StatusType GetMessageStatus(CompetitionState state)
    {
        Round? round = state.CurrentRound;
        IdNameType? group;
        IdNameType? activeClass;
        TeamClass? teamClass = state.CurrentTeamClass;
        Class? activeClassData = state.CurrentClass;
        Hill? hill = activeClassData?.Hill;

        if (state.Competition.EnableTeams)
        {
            group = activeClassData == null ? null : TvDataHelpers.CreateTvClass(activeClassData);
            activeClass = teamClass == null ? null : TvDataHelpers.CreateTvClass(teamClass);
        }
        else
        {
            group = null;
            activeClass = activeClassData == null ? null : TvDataHelpers.CreateTvClass(activeClassData);
        }

        return new StatusType
        {
            Event = TvDataHelpers.CreateEvent(state.Competition),
            Round = round == null ? null : TvDataHelpers.CreateTvRound(round),
            Class = activeClass,
            Group = group,
            Hill = hill == null ? null : TvDataHelpers.CreateTvHill(hill),
        };
    }

    /// <summary>
    /// Returns null when there is neither a saved nor a current jump; otherwise it uses the state's
    /// Compute, not the private context.
    /// </summary>
    private static ResultListAthleteType? GetMessageResultAthlete(CompetitionState state)
    {
        Jump? jump = state.SavedOrCurrentJump;
        return jump == null ? null : TvDataHelpers.CreateResultListAthlete(state.Compute, state.Compute[jump], jump.Competitor.HillInfo, true);
    }

    /// <summary>
    /// Reads entity collections under the lock, but does not recompute, because nothing here
    /// depends on computed results.
    /// </summary>
    public InformationResponse GetInformation()
    {
        using var _collLock = _state.EntityLayer.LockCollections();

        return new InformationResponse
        {
            Event = TvDataHelpers.CreateEvent(_state.Competition),
            Rounds = GetTvRounds(_state.Competition),
            Classes = GetTvClasses(_state.Competition),
            Groups = GetTvGroups(_state.Competition),
            Hills = GetInformationHills(_state.Competition),
        };
    }

    private static List<RoundType> GetTvRounds(Competition competition)
    {
        return competition.RoundsOrdered
            .Select(TvDataHelpers.CreateTvRound)
            .ToList();
    }

    /// <summary>
    /// Team classes are sorted by name. Plain classes are sorted by the order index of their first
    /// counting round, and a class with no such round gives a null key, which the default comparer
    /// sorts ahead of any value.
    /// </summary>
    private static List<ClassAthletesType> GetTvClasses(Competition competition)
    {
        return competition.EnableTeams
            ? competition.TeamClasses
                .OrderBy(x => x.Name)
                .Select(TvDataHelpers.CreateTvClassAthletes)
                .ToList()
            : competition.Classes
                .OrderBy(x => x.FirstCountingClassRound?.OrderIndex)
                .Select(TvDataHelpers.CreateTvClassAthletes)
                .ToList();
    }

    /// <summary>
    /// Groups exist only in team mode, where every plain class is a group, listed by GroupBib.
    /// Without teams the list is empty.
    /// </summary>
    private static List<IdNameType> GetTvGroups(Competition competition)
    {
        return competition.EnableTeams
            ? competition.Classes
                .OrderBy(x => x.GroupBib)
                .Select(TvDataHelpers.CreateTvClass)
                .ToList()
            : [];
    }

    private static List<InformationHillType> GetInformationHills(Competition competition)
    {
        // Each hill info yields one entry with hill data, jury and judges. The jury and judge
        // builders return empty lists for a null hill info.
        return competition.HillsInfoOrdered.Select<HillInfo?, InformationHillType>(hillInfo => new InformationHillType
        {
            HillData = TvDataHelpers.CreateTvHillData(competition, hillInfo.Hill),
            Jury = GetTvJury(hillInfo),
            Judges = GetTvJudges(hillInfo),
        })
        .ToList();
    }
    
    /// <summary>
    /// Walks the seven official slots and keeps those flagged as jury that have a designation or a
    /// name. A slot flagged as jury with both empty is skipped, and a null part of a kept entry
    /// becomes "".
    /// </summary>
    private static List<OfficialType> GetTvJury(HillInfo? hillInfo)
    {
        var jury = new List<OfficialType>();
        if (hillInfo is null)
            return jury;

        for (int i = 0; i < 7; i++)
        {
            if (hillInfo.GetJury(i))
            {
                string desc = hillInfo.GetDesignation(i);
                string name = hillInfo.GetPerson(i);
                if (!string.IsNullOrEmpty(desc) || !string.IsNullOrEmpty(name))
                {
                    jury.Add(new OfficialType
                    {
                        Type = desc ?? "",
                        Name = name ?? "",
                    });
                }
            }
        }
        return jury;
    }

    /// <summary>
    /// Always yields all five judges A to E when hill info exists, even those whose names are empty
    /// (sent as ""); yields an empty list when hill info is null.
    /// </summary>
    private static List<OfficialType> GetTvJudges(HillInfo? hillInfo)
    {
        const int judgesCount = 5;

        var judges = hillInfo == null ? new List<OfficialType>() : new List<OfficialType>(judgesCount)
        {
            new OfficialType { Type = "A", Name = hillInfo.JudgeA ?? "" },
            new OfficialType { Type = "B", Name = hillInfo.JudgeB ?? "" },
            new OfficialType { Type = "C", Name = hillInfo.JudgeC ?? "" },
            new OfficialType { Type = "D", Name = hillInfo.JudgeD ?? "" },
            new OfficialType { Type = "E", Name = hillInfo.JudgeE ?? "" },
        };
        return judges;
    }

    public StartListResponse GetStartList(int? roundId, int? classId, int? groupId)
    {
        // The lock is taken before Recompute so that the recompute and every read after it see the
        // same collections.
        using var _collLock = _state.EntityLayer.LockCollections();
        _compute.Recompute(ComputeMode.All);
        Round round = FindRound(roundId);
        // The previous and next rounds skip trial rounds, and the previous round feeds each
        // athlete's earlier-round data.
        Round? prevRound = TvDataHelpers.GetPreviousRoundNoTrial(round);
        Round? nextRound = TvDataHelpers.GetNextRoundNoTrial(round);

        // In team mode the jumps come from every valid jump in the round, or in the group's jumps,
        // kept only for competitors whose jumping team belongs to the requested team class. The
        // response's Class is then the team class.
        if (_state.Competition.EnableTeams)
        {
            var teamClass = FindTeamClass(classId);
            Class? group = FindGroupOpt(groupId);
            var athletes = _compute[FindValidJumpsTeam(teamClass, round, group)]
                .OrderBy(x => x.Order)
                .Select(jump => TvDataHelpers.CreateStartListAthlete(_compute, jump, prevRound))
                .ToList();

            return new StartListResponse
            {
                Class = TvDataHelpers.CreateTvClass(teamClass),
                Round = TvDataHelpers.CreateTvRound(round),
                PrevRound = prevRound == null ? null : TvDataHelpers.CreateTvRound(prevRound),
                NextRound = nextRound == null ? null : TvDataHelpers.CreateTvRound(nextRound),
                Athletes = athletes,
            };
        }
        else
        {
            Class cls = FindClass(classId);
            // Without teams, the class's valid jumps for the round are listed in start order.
            var athletes = _compute[_compute.Helpers.ValidJumps(cls, round)]
                .OrderBy(x => x.Order)
                .Select(jump => TvDataHelpers.CreateStartListAthlete(_compute, jump, prevRound))
                .ToList();

            return new StartListResponse
            {
                Class = TvDataHelpers.CreateTvClass(cls),
                Round = TvDataHelpers.CreateTvRound(round),
                PrevRound = prevRound == null ? null : TvDataHelpers.CreateTvRound(prevRound),
                NextRound = nextRound == null ? null : TvDataHelpers.CreateTvRound(nextRound),
                Athletes = athletes,
            };
        }
    }

    /// <summary>
    /// Does not branch on team mode and always resolves a plain class. Athletes are sorted by total
    /// rank, with unranked ones last and ties broken by start order.
    /// </summary>
    public ResultListResponse GetResultList(int? roundId, int? classId)
    {
        using var _collLock = _state.EntityLayer.LockCollections();
        _compute.Recompute(ComputeMode.All);
        Round round = FindRound(roundId);
        Round? prevRound = TvDataHelpers.GetPreviousRoundNoTrial(round);
        Round? nextRound = TvDataHelpers.GetNextRoundNoTrial(round);
        Class cls = FindClass(classId);
        HillInfo? hillInfo = cls.HillInfo;

        // Get valid jumps in order and convert to ResultListAthleteType
        var athletes = _compute[_compute.Helpers.ValidJumps(cls, round)]
            .OrderByNullLast(x => x.TotalRank)
            .ThenBy(x => x.Order)
            .Select(jump => TvDataHelpers.CreateResultListAthlete(_compute, jump, prevRound, hillInfo, requireWind: false))
            .ToList();

        return new ResultListResponse
        {
            Class = TvDataHelpers.CreateTvClass(cls),
            Round = TvDataHelpers.CreateTvRound(round),
            PrevRound = prevRound == null ? null : TvDataHelpers.CreateTvRound(prevRound),
            NextRound = nextRound == null ? null : TvDataHelpers.CreateTvRound(nextRound),
            Athletes = athletes,
        };
    }

    /// <summary>
    /// Lists whole teams when no group filter applies, and otherwise one entry per jump in the
    /// group.
    /// </summary>
    public TeamStartListResponse GetTeamStartList(int? roundId, int? classId, int? groupId)
    {
        using var _collLock = _state.EntityLayer.LockCollections();
        _compute.Recompute(ComputeMode.All);
        Round round = FindRound(roundId);
        Round? prevRound = TvDataHelpers.GetPreviousRoundNoTrial(round);
        Round? nextRound = TvDataHelpers.GetNextRoundNoTrial(round);
        TeamClass teamClass = FindTeamClass(classId);
        // Only IdAll gives a null group here; a null groupId resolves to the current class and so
        // still filters.
        Class? group = FindGroupOpt(groupId);

        // Get teams or valid jumps in order and convert to StartListTeamType
        List<StartListTeamType> teams;
        if (group == null)
        {
            // All teams of the class are sorted by bib, with teams without a bib last, using each
            // team's computed result for the round.
            teams = teamClass.Teams
                .Select(x => _compute[x, round])
                .OrderByNullLast(x => x.Team.Bib)
                .Select(TvDataHelpers.CreateStartListTeam)
                .ToList();
        }
        else
        {
            teams = _compute[FindValidJumpsTeam(teamClass, round, group)]
                .OrderBy(x => x.Order)
                .Select(jump => TvDataHelpers.CreateStartListTeam(jump, jump.Model.Competitor.JumpingTeam!))
                .ToList();
        }

        return new TeamStartListResponse
        {
            Class = TvDataHelpers.CreateTvClass(teamClass),
            Round = TvDataHelpers.CreateTvRound(round),
            PrevRound = prevRound == null ? null : TvDataHelpers.CreateTvRound(prevRound),
            NextRound = nextRound == null ? null : TvDataHelpers.CreateTvRound(nextRound),
            Teams = teams,
        };
    }

    public TeamResultListResponse GetTeamResultList(int? roundId, int? classId)
    {
        using var _collLock = _state.EntityLayer.LockCollections();
        _compute.Recompute(ComputeMode.All);
        Round round = FindRound(roundId);
        Round? prevRound = TvDataHelpers.GetPreviousRoundNoTrial(round);
        Round? nextRound = TvDataHelpers.GetNextRoundNoTrial(round);
        TeamClass teamClass = FindTeamClass(classId);

        // Get teams in order and convert to ResultListTeamType
        var teams = teamClass.Teams
            .Select(x => _compute[x, round])
            .OrderByNullLast(x => x.TotalRank)
            .ThenByNullLast(x => x.Team.Bib)
            .Select(TvDataHelpers.CreateResultListTeam)
            .ToList();

        return new TeamResultListResponse
        {
            Class = TvDataHelpers.CreateTvClass(teamClass),
            Round = TvDataHelpers.CreateTvRound(round),
            PrevRound = prevRound == null ? null : TvDataHelpers.CreateTvRound(prevRound),
            NextRound = nextRound == null ? null : TvDataHelpers.CreateTvRound(nextRound),
            Teams = teams,
        };
    }

    /// <summary>
    /// Uses the competitor's first jump in the requested round and throws "Jump not found" if there
    /// is none. It recomputes only what depends on that jump, not the whole competition.
    /// </summary>
    public AthleteResponse GetAthlete(int? athleteId, int? roundId)
    {
        using var _collLock = _state.EntityLayer.LockCollections();
        Competitor competitor = FindCompetitor(athleteId);
        Round round = FindRound(roundId);
        Jump jump = competitor.Jumps.FirstOrDefault(x => x.Round == round)
            ?? throw new Exception("Jump not found");
        _compute.RecomputeByJump(jump);

        return new AthleteResponse
        {
            Athlete = TvDataHelpers.CreateResultListAthlete(_compute, _compute[jump], competitor.HillInfo, true)
        };
    }

    /// <summary>
    /// A null id means the state's current round. An unknown id, or a null id with no current
    /// round, throws a plain Exception with a message the caller can pass on. FindClass, FindGroup,
    /// FindTeamClass and FindCompetitor follow the same pattern with their own current values and
    /// messages.
    /// </summary>
    private Round FindRound(int? id)
    {
        Round round = (id is null
                    ? _state.CurrentRound
                    : _state.Competition.Rounds.FirstOrDefault(x => x.Id == id))
                    ?? throw new Exception("Round not found");
        return round;
    }

    private Class FindClass(int? id)
    {
        Class cls = (id is null
                    ? _state.CurrentClass
                    : _state.Competition.Classes.FirstOrDefault(x => x.Id == id))
                    ?? throw new Exception("Class not found");
        return cls;
    }

    /// <summary>
    /// Groups are plain classes, so this looks up the same collection as FindClass and differs only
    /// in its error message.
    /// </summary>
    private Class FindGroup(int? id)
    {
        Class group = (id is null
                    ? _state.CurrentClass
                    : _state.Competition.Classes.FirstOrDefault(x => x.Id == id))
                    ?? throw new Exception("Group not found");
        return group;
    }

    /// <summary>
    /// IdAll is the sentinel for "no group filter" and maps to null; every other id, including
    /// null, goes through FindGroup and can throw.
    /// </summary>
    private Class? FindGroupOpt(int? id)
    {
        if (id == ITvDataProvider.IdAll)
            return null;

        return FindGroup(id);
    }

    private TeamClass FindTeamClass(int? id)
    {
        TeamClass teamClass = (id is null
                    ? _state.CurrentTeamClass
                    : _state.Competition.TeamClasses.FirstOrDefault(x => x.Id == id))
                    ?? throw new Exception("Team class not found");
        return teamClass;
    }

    private Competitor FindCompetitor(int? id)
    {
        Competitor competitor = (id is null
                    ? _state.CurrentCompetitor
                    : _state.Competition.Competitors.FirstOrDefault(x => x.Id == id))
                    ?? throw new Exception("Athlete not found");
        return competitor;
    }

    /// <summary>
    /// A null group takes all valid jumps of the round; otherwise it takes only that group's jumps.
    /// Either way, only competitors whose jumping team is in the given team class are kept.
    /// </summary>
    private IEnumerable<Jump> FindValidJumpsTeam(TeamClass teamClass, Round round, Class? group)
    {
        return (group == null ? _compute.Helpers.ValidJumps(round) : _compute.Helpers.ValidJumps(group, round))
            .Where(x => x.Competitor.JumpingTeam?.TeamClass == teamClass);
    }
}
