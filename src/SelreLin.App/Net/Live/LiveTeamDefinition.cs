/*
 * Describes a jumping team for the live feed. It combines the team's data entity, which supplies
 * id, name, class and bibs, with its view model, which supplies rank and points. Rank and points
 * use the view model's selected values, while CBib and CRank come from the combined bib and the
 * cross-country rank.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using System;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveTeamDefinition
{
    readonly JumpingTeam _team;
    readonly JumpingTeamVm _teamVm;

    public LiveTeamDefinition(JumpingTeam team)
    {
        _team = team;
        _teamVm = team.FindVm<JumpingTeamVm>();
    }

    public int Id => _team.Id;
    public string Name => _team.Name;
    public bool Official => !_team.Unofficial;
    public int? ClassId => _team.TeamClass?.Id;
    public string ClassName => _team.TeamClass?.Name;
    public int? Bib => _team.Bib;
    public int? Rank => _teamVm.SelectedRank;
    public decimal? Points => _teamVm.SelectedPoints;
    public int? CBib => _team.CombinedBib;
    public int? CRank => _teamVm.CcRank;
}
