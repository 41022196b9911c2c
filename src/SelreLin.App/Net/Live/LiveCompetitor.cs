/*
 * Wraps a competitor for live output, exposing its view-model values and, through the data
 * competitor, its personal details. Cross-country fields pass through RequireCombined, which nulls
 * them for competitors that were not combined when the wrapper was built. Some pass through
 * NullIfCombinedFlag instead, which also nulls them while the model has a combined flag.
 */
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveCompetitor
{
    private readonly CompetitorVm _competitor;
    private readonly DataCompetitorVm _dataCompetitor;
    /// <summary>
    /// Captured once in the constructor, whereas Combined reads the model on each access, so the
    /// two can differ if the model changes later.
    /// </summary>
    private readonly bool _includeCombined;
    
    public LiveCompetitor(Competitor competitor)
    {
        _competitor = competitor.FindVm<CompetitorVm>();
        // DataCompetitor may be absent, which leaves the name, club, team, district and nation
        // properties null.
        _dataCompetitor = competitor.DataCompetitor?.FindVm<DataCompetitorVm>();
        _includeCombined = competitor.IsCombinedCompetitor;
    }
    
    public int Id => _competitor.Id;
    public string Bib => _competitor.DisplayBib;
    public int? GroupBib => _competitor.Model.GroupBib;
    public int? ClassId => _competitor.Model.Class?.Id;
    public int? CClassId => _competitor.Model.CcClass?.Id;
    public int? JumpingTeamId => _competitor.Model.JumpingTeam?.Id;
    public decimal? StartPoints => _competitor.StartPoints;
    public bool Combined => _competitor.Model.IsCombinedCompetitor;
    
    public bool PhotoFinish => _competitor.PhotoFinish;
    public bool PhotoFinishReady => _competitor.Computed.PhotoFinishReady;

    public int? COrder => RequireCombined<int>(_competitor.CcOrder);
    public int? CLatestRank => NullIfCombinedFlag(_competitor.CcLatestRank);
    public int? CRankingOrder => RequireCombined<int>(_competitor.Computed.CcRankingOrder);
    public string CBib => RequireCombined(_competitor.CombinedDisplayBib?.ToString());
    /// <summary>
    /// A flag string is produced only when the model has a combined flag, so CFlag is never
    /// non-null at the same time as the values filtered by NullIfCombinedFlag.
    /// </summary>
    public string CFlag => RequireCombined(_competitor.Model.HasCombinedFlag() ? _competitor.CombinedStatus.ToFlagString() : null);

    public string CStartDiff => RequireCombined(_competitor.ActualStartDiff)?.ToShortString(true);
    public string CStartTime => RequireCombined(_competitor.CombinedStartTime)?.ToString("HH:mm:ss");
    public string CFinishTime => NullIfCombinedFlag(_competitor.CombinedFinishTime)?.ToString("HH:mm:ss");
    public string CRunTime => NullIfCombinedFlag(_competitor.RunTime)?.ToShortString(true);
    public string CTimeBehind => NullIfCombinedFlag(_competitor.TotalTimeBehind)?.ToShortString(true);

    public string Firstname => _dataCompetitor?.Firstname;
    public string Lastname => _dataCompetitor?.Lastname;
    public string Club => _dataCompetitor?.Club;
    public string Team => _dataCompetitor?.Team;
    public string District => _dataCompetitor?.District;
    public string Nation => _dataCompetitor?.Nation;
    
    private T? RequireCombined<T>(T? val) where T : struct => _includeCombined ? val : null;
    /// <summary>
    /// Reference-type overload of RequireCombined; the struct overload above returns a nullable
    /// value instead.
    /// </summary>
    private T RequireCombined<T>(T val) where T : class => _includeCombined ? val : null;
    private T? NullIfCombinedFlag<T>(T? val) where T : struct => _includeCombined && !_competitor.Model.HasCombinedFlag() ? val : null;
}
