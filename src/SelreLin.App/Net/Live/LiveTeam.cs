/*
 * Holds a jumping team's id, name and bib together with a rank and points supplied by the caller.
 * LiveRound supplies these from the team's computed result for one round.
 */
using SelreLin.App.Data.Entities;
using System;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveTeam
{
    readonly JumpingTeam _team;

    public LiveTeam(JumpingTeam team, int? rank, decimal? points)
    {
        _team = team;
        Rank = rank;
        Points = points;
    }

    public int Id => _team.Id;
    public string Name => _team.Name;
    public int? Bib => _team.Bib;
    public int? Rank { get; }
    public decimal? Points { get; }
}
