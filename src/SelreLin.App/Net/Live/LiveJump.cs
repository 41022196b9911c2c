/*
 * Projects one jump into serializable live fields, reading from the jump's view model and, for the
 * previous-jump columns, from the previous jump's view model. Raw measurements and component
 * points are hidden when the jump carries a flag. Points, ranks and totals appear only once the
 * jump has finished. Style columns are limited by the hill's judge count, and ToBeat is published
 * only for the jump that LiveInformation holds as current or next.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.App.ViewModel;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveJump
{
    readonly LiveInformation _information;
    readonly JumpVm _jump;
    readonly JumpVm _prevJump;
    readonly ClassRound _classRound;
    readonly int _numJudges;

    public LiveJump(LiveInformation information, Jump jump)
    {
        _information = information;
        _jump = jump.FindVm<JumpVm>();
        _classRound = jump.ClassRound;
        _prevJump = jump.PreviousJump?.FindVm<JumpVm>();
        // Five judges are assumed when the jump has no hill info. A value of -1 replaces the style
        // scores with a single landing value.
        _numJudges = jump.HillInfo?.NumJudges ?? 5;
    }

    public int Id => _jump.Model.Id;
    public int CompetitorId => _jump.Model.Competitor.Id;
    public int Order => _jump.Order;
    public string Flag => _jump.Model.HasFlag() ? _jump.Status.ToFlagString() : null;
    public bool HasJumped => _jump.Model.HasJumped();
    public bool HasFinished => _jump.Model.HasFinished(true);
    public decimal? ToBeat => _information.IsCurrentOrNext(_jump.Model) ? _jump.ToBeat : null;
    public bool? WillQualify => _jump.WillQualify;
    public decimal? Distance => NullIfFlag(_jump.Distance);
    public int? Gate => NullIfFlag(_jump.Gate);
    public decimal? Speed => NullIfFlag(_jump.Speed);
    /// <summary>
    /// Wind is shown only when the class round explicitly enables it. A missing class round hides
    /// it.
    /// </summary>
    public decimal? Wind => (_classRound?.EnableWind == true) ? NullIfFlag(_jump.Wind) : null;
    /// <summary>
    /// Each judge column needs at least that many judges. For example, with 3 judges StyleA to
    /// StyleC are shown and StyleD and StyleE are null. With -1, all five are null.
    /// </summary>
    public decimal? StyleA => (_numJudges >= 1) ? NullIfFlag(_jump.StyleA) : null;
    public decimal? StyleB => (_numJudges >= 2) ? NullIfFlag(_jump.StyleB) : null;
    public decimal? StyleC => (_numJudges >= 3) ? NullIfFlag(_jump.StyleC) : null;
    public decimal? StyleD => (_numJudges >= 4) ? NullIfFlag(_jump.StyleD) : null;
    public decimal? StyleE => (_numJudges >= 5) ? NullIfFlag(_jump.StyleE) : null;
    public decimal? LandingValue => (_numJudges == -1) ? NullIfFlag((decimal?)_jump.LandingValue) : null;
    public decimal? PointsDistance => NullIfFlag(_jump.PointsDistance);
    public decimal? PointsGate => NullIfFlag(_jump.PointsGate);
    public decimal? PointsWind => NullIfFlag(_jump.PointsWind);
    public decimal? PointsStyle => NullIfFlag(_jump.PointsStyle);
    public decimal? PointsLanding => NullIfFlag(_jump.PointsLanding);
    public decimal? Points => IfFinished(_jump.Points);
    public int? RankDistance => NullIfFlag(_jump.RankDistance);
    public int? RankStyle => IfFinished(_jump.RankStyle);
    public int? Rank => IfFinished(_jump.Rank);
    public decimal? TotalPointsBehind => IfFinished(_jump.TotalPointsBehind);
    public decimal? TotalPoints => IfFinished(_jump.TotalPoints);
    public int? TotalRank => IfFinished(_jump.TotalRank);
    /// <summary>
    /// The start difference is formatted only when the jump has finished. Otherwise TimeBehind is
    /// null.
    /// </summary>
    public string TimeBehind => IfFinished(_jump.Computed.StartDiff)?.ToShortString(false);
    public decimal? PreviousDistance => NullIfPreviousFlag(_prevJump?.Distance);
    public decimal? PreviousPoints => IfPreviousFinished(_prevJump?.TotalPoints);
    public decimal? PreviousRank => IfPreviousFinished(_prevJump?.TotalRank);

    T? IfFinished<T>(T? val) where T : struct
    {
        return _jump.Model.HasFinished(true) ? val : null;
    }

    T? IfPreviousFinished<T>(T? val) where T : struct
    {
        // A missing previous jump compares as false, so the previous totals are null.
        return (_prevJump?.Model.HasFinished(true) == true) ? val : null;
    }

    T? NullIfFlag<T>(T? val) where T : struct
    {
        return _jump.Model.HasFlag() ? null : val;
    }

    T? NullIfPreviousFlag<T>(T? val) where T : struct
    {
        // Unlike NullIfFlag, a missing previous jump counts as flagged, so PreviousDistance is
        // null when there is no previous jump.
        return (_prevJump?.Model.HasFlag() ?? true) ? null : val;
    }
}
