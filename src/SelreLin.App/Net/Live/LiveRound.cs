/*
 * Builds the live view of one round. It holds the qualified jumps sorted by view-model order, each
 * wrapped with the shared LiveInformation. When teams are enabled, it also holds one entry for
 * each team among the given competitors, with that team's round rank and points taken from the
 * compute context.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveRound
{
    readonly ComputeContext _compute;
    readonly Round _round;

    public List<LiveTeam> Teams { get; } = [];
    public List<LiveJump> Jumps { get; } = [];

    public LiveRound(ComputeContext compute, LiveInformation information, Round round, IEnumerable<Competitor> competitors)
    {
        _compute = compute;
        _round = round;

        if (round.Competition.EnableTeams)
            AddTeams(competitors);

        // Jumps that are not qualified are left out, so Jumps can be shorter than the round's jump
        // list.
        foreach (var jump in round.Jumps.FindVm<JumpVm>().OrderBy(x => x.Order))
            if (jump.Qualified)
                Jumps.Add(new LiveJump(information, jump.Model));
    }

    void AddTeams(IEnumerable<Competitor> competitors)
    {
        // Competitors are reduced to their teams with DistinctNotNull before each team's rank and
        // points for this round are looked up.
        foreach (var team in competitors.Select(x => x.JumpingTeam).DistinctNotNull())
        {
            TeamJumpComputed computed = _compute[team, _round];
            Teams.Add(new LiveTeam(team, computed.TotalRank, computed.TotalPoints));
        }
    }

    public int Id => _round.Id;
    public string Name => _round.Name;
    public bool Trial => _round.Trial;
    public bool Style => _round.ActualStyleEnabled;
}
