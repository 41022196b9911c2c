/*
 * Exposes one competitor's lap as live fields, with the lap view model supplying order, rank and
 * times. The competition's EnableLaps switch changes most outputs. With laps enabled, order and
 * run time are used and flags are ignored. Without laps, rank doubles as order and a combined flag
 * blanks the times.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.App.ViewModel;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveLap
{
    readonly Lap _lap;
    readonly LapVm _lapVm;
    readonly Competition _competition;

    public LiveLap(Lap lap)
    {
        _lap = lap;
        _lapVm = lap.FindVm<LapVm>();
        _competition = lap.Competitor.Competition;
    }

    public int CompetitorId => _lap.CompetitorId;
    public int? Order => _competition.EnableLaps ? _lapVm.Order : _lapVm.Rank;
    public int? Bib => _lap.Bib;
    public int? Rank => _lapVm.Rank;
    public int? Group => _competition.EnableLaps ? _lap.HeatGroup : null;
    public bool WillQualify => _lapVm.QualifiedNext;
    /// <summary>
    /// Start and finish clock times are formatted as 24-hour HH:mm:ss, and only when start-finish
    /// lap timing is enabled.
    /// </summary>
    public string StartTime => _competition.EnableLapTimingStartFinish ? _lap.StartTime?.ToString("HH:mm:ss") : null;
    public string FinishTime => _competition.EnableLapTimingStartFinish ? _lap.FinishTime?.ToString("HH:mm:ss") : null;
    public string TotalTime => NullIfFlag(_competition.EnableLaps ? _lapVm.RunTime : _lapVm.ConditionalTotalTime)?.ToShortString(true);
    public string TimeBehind => NullIfFlag(_lapVm.TimeBehind)?.ToShortString(true);

    public string DisplayString
    {
        get
        {
            // With laps enabled the display string is empty, not null.
            if (_competition.EnableLaps)
                return "";

            if (_lap.Competitor.HasCombinedFlag())
                return null;

            // The leader, and any competitor whose class is not ranked, shows the total time
            // instead of a gap.
            if (_lapVm.Rank == 1 || _lap.Competitor.CcClass?.ActualRanked == false)
                return TotalTime;

            var span = _lapVm.TimeBehind;
            if (span is null)
                return null;

            var diff = span.Value.TotalSeconds;
            var text = span.Value.ToShortString(true);

            // The sign comes from the span's seconds. For example, a 12.3 second gap is prefixed
            // with "+", and a zero gap gets no sign.
            return diff > 0 ? "+" + text : (diff < 0 ? "-" + text : text);
        }
    }

    T? NullIfFlag<T>(T? val) where T : struct
    {
        if (_competition.EnableLaps)
            return val;

        return _lap.Competitor.HasCombinedFlag() ? null : val;
    }
}
