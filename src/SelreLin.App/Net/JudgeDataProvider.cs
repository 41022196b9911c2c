/*
 * Builds judge-facing snapshots from a shared CompetitionState. GetStatus reports the live
 * position: current round, class, hill, bibs, gate and start-light stage. GetCompetition returns
 * the competitor list and rounds. Neither method keeps anything besides the state reference, so
 * each call reflects whatever the state holds at that moment.
 */
using SelreLin.App.Business;
using SelreLin.Servers.Types;

namespace SelreLin.App.Net;

public class JudgeDataProvider(CompetitionState state) : IJudgeDataProvider
{
    private readonly CompetitionState _state = state;

    public JudgeStatus GetStatus(long? timestamp)
    {
        var competition = _state.Competition;
        return new JudgeStatus
        {
            Timestamp = timestamp,
            Name = competition.Name,
            StartTime = competition.StartTime?.ToString(
                format: "yyyy-MM-dd",
                provider: System.Globalization.CultureInfo.InvariantCulture),
            Gate = _state.Compute.GetNull(_state.CurrentJump)?.GateOrPending ?? 0,
            Round = _state.CurrentRound?.Name,
            Class = _state.CurrentClass?.Name,
            Hill = _state.CurrentHillInfo?.Hill.Name,
            Bib = _state.CurrentCompetitor?.DisplayBib,
            NextBib = _state.NextCompetitor?.DisplayBib,
            LightStage = _state.StartLightsManager.Enabled ? (int)_state.StartLightsManager.Stage : null,
            LightTime = _state.StartLightsManager.DisplayStageTime
        };
    }

    public JudgeCompetition GetCompetition()
    {
        var competition = _state.Competition;
        // Competitors without a display bib are left out of the judge list.
        var competitors = from x in _state.Compute.Helpers.ValidCompetitors()
                          where x.DisplayBib != null
                          select new JudgeCompetitor
                          {
                              // The computed selected order drives the sort below.
                              Order = _state.Compute[x].SelectedOrder,
                              Bib = x.DisplayBib,
                              FISCode = x.DataCompetitor?.FISCode,
                              Name = x.DataCompetitor?.Fullname,
                              Comment = x.DataCompetitor?.MeasComment,
                              Height = x.DataCompetitor?.MeasHeight,
                              Crotch = x.DataCompetitor?.MeasCrotch,
                              Arm = x.DataCompetitor?.MeasArm,
                              Neck = x.DataCompetitor?.MeasNeck,
                              Foot = x.DataCompetitor?.MeasFoot,
                              Skis = x.DataCompetitor?.MeasSkis
                          };
        var rounds = from x in competition.Rounds
                     select new JudgeRound
                     {
                         Order = x.OrderIndex,
                         Name = x.Name
                     };
        return new JudgeCompetition
        {
            Id = competition.Id,
            Competitors = [.. competitors.OrderBy(x => x.Order)],
            Rounds = [.. rounds.OrderBy(x => x.Order)]
        };
    }
}
