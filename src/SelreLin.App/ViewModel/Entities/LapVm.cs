/*
 * Wraps a Lap entity and its LapComputed results for lap timing. Times are edited as strings, each
 * through its own TimeStringHelper that parses input and formats the current value. Accepted input
 * is written to the model and followed by Calculate, which recomputes by lap and saves at once,
 * with no deferred edit session. Run time is stored according to the competition mode: as a custom
 * run time when only times are kept, otherwise as a finish time derived from the start time.
 */
using System;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class LapVm : StateEntityViewModel<Lap, LapComputed>
{
    [DependsOn(nameof(OrderIndex))]
    public int OrderNumber => OrderIndex + 1;
        
    [DependsOn]
    public int OrderIndex => Model.OrderIndex;

    [DependsOn]
    public int? CustomRank
    {
        get => Model.CustomRank;
        set
        {
            Model.CustomRank = value;
            // With lap timing enabled, a custom rank is stored without a recompute or save.
            if (!Model.Competitor.Competition.EnableLapTiming)
            {
                Calculate();
            }
        }
    }

    [DependsOn]
    public int? Bib
    {
        get => Model.Bib;
        set => Model.Bib = value;
    }

    [DependsOn]
    public int? Gate
    {
        get => Model.Gate;
        // A gate outside 1 to 3 is clamped into that range, for example 5 becomes 3. A null gate
        // stays null.
        set => Model.Gate = value?.Clamp(1, 3);
    }

    [DependsOn]
    public int? HeatGroup
    {
        get => Model.HeatGroup;
        set => Model.HeatGroup = value;
    }

    [DependsOn]
    public TimeOnly? SplitTime
    {
        get => Model.SplitTime;
        set => Model.SplitTime = value;
    }

    [DependsOn]
    public TimeOnly? StartTime
    {
        get => Model.StartTime;
        set => Model.StartTime = value;
    }

    [DependsOn]
    public TimeOnly? FinishTime
    {
        get => Model.FinishTime;
        set => Model.FinishTime = value;
    }

    [DependsOn]
    public TimeSpan? CustomRunTime
    {
        get => Model.ConvertedCustomRunTime;
        set => Model.ConvertedCustomRunTime = value;
    }

    /// <summary>
    /// Each time string property has its own helper, used by both its getter and its setter.
    /// </summary>
    private readonly TimeStringHelper _splitTimeHelper = new();
    private readonly TimeStringHelper _timeHelper = new();
    private readonly TimeStringHelper _startTimeHelper = new();
    private readonly TimeStringHelper _finishTimeHelper = new();

    [DependsOn(DependsOnContext.Local, nameof(TotalTime))]
    public string? TotalTimeString => TotalTime?.ToShortString();

    [TimeSpanString]
    [DependsOn(nameof(SplitTime))]
    public string? SplitTimeString
    {
        get => _splitTimeHelper.TrySetValue(SplitTime, "HH:mm:ss.f");
        set
        {
            // Nothing changes unless SetInput accepts the input. An accepted empty input yields
            // null and clears the split time.
            if (_splitTimeHelper.SetInput(value, out TimeOnly? time))
            {
                SplitTime = time;
                Calculate();
            }
        }
    }

    [TimeSpanString]
    [DependsOn(DependsOnContext.Local, nameof(RunTime))]
    public string? TimeString
    {
        // The colons and the dot are escaped because TimeSpan custom formats treat them as
        // literals only when escaped.
        get => _timeHelper.TrySetValue(RunTime, @"hh\:mm\:ss\.f");
        set
        {
            if (_timeHelper.SetInput(value, out TimeSpan? time))
            {
                RunTime = time;

                // Clearing the run time also clears the finish: directly in start/finish mode,
                // otherwise through FinishTimeString.
                if (time == null)
                {
                    if (Model.Competitor.Competition.EnableLapTimingStartFinish)
                    {
                        FinishTime = null;
                    }
                    else
                    {
                        FinishTimeString = null;
                    }
                }

                Calculate();
            }
        }
    }

    [TimeSpanString]
    [DependsOn(nameof(StartTime))]
    public string? StartTimeString
    {
        get => _startTimeHelper.TrySetValue(StartTime, "HH:mm:ss");
        set
        {
            if (_startTimeHelper.SetInput(value, out TimeOnly? time))
            {
                StartTime = time;
                // Clearing the start time also clears the run time, because a finish time cannot
                // be derived without a start.
                if (time == null)
                {
                    // Triggers TimeString update which triggers everything else
                    TimeString = null;
                }

                // When the nested TimeString setter accepts the input, Calculate runs there as
                // well as here.
                Calculate();
            }
        }
    }

    [TimeSpanString]
    [DependsOn(nameof(FinishTime))]
    public string? FinishTimeString
    {
        get => _finishTimeHelper.TrySetValue(FinishTime, "HH:mm:ss.f");
        set
        {
            if (_finishTimeHelper.SetInput(value, out TimeOnly? time))
            {
                FinishTime = time;
                if (time == null)
                {
                    // Triggers TimeString update which triggers everything else
                    TimeString = null;
                }

                Calculate();
            }
        }
    }

    [DependsOn(DependsOnContext.Computed)]
    public int Order => Computed.Order;
    [DependsOn(DependsOnContext.Computed)]
    public int? Rank => Computed.Rank;
    [DependsOn(DependsOnContext.Computed)]
    public bool Qualified => Computed.Qualified;
    [DependsOn(DependsOnContext.Computed)]
    public bool QualifiedNext => Computed.QualifiedNext;
    [DependsOn(DependsOnContext.Computed)]
    public TimeSpan? StartDiff => Computed.StartDiff;
    [DependsOn(DependsOnContext.Computed)]
    public TimeSpan? TotalTime => Computed.TotalTime;

    [DependsOn(DependsOnContext.Computed)]
    public TimeSpan? RunTime
    {
        get => Computed.RunTime;
        set
        {
            // In time-only mode there is no finish time, so the value is stored as the custom run
            // time, and null clears it.
            if (Model.Competitor.Competition.EnableLapTimingTimeOnly)
            {
                // Just set the time directly because there is no finish time
                CustomRunTime = value;
                return;
            }

            // Outside time-only mode, a null value or a missing start time leaves the model
            // unchanged. This is why the TimeString setter clears the finish time itself.
            if (value == null || StartTime == null)
            {
                return;
            }

            // For example, a start of 10:00:00 plus 1:02.5 gives a finish of 10:01:02.5.
            // TimeOnly.Add wraps past midnight, so 23:59:00 plus two minutes gives 00:01:00.
            FinishTime = StartTime.Value.Add(value.Value);
        }
    }

    [DependsOn(DependsOnContext.Computed)]
    public TimeSpan? TimeBehind => Computed.TimeBehind;
    [DependsOn(DependsOnContext.Computed)]
    public TimeSpan? ConditionalTotalTime => Computed.ConditionalTotalTime;

    /// <summary>
    /// The recompute uses this lap's model and is followed by an immediate save when State is set.
    /// </summary>
    private void Calculate()
    {
        Compute.RecomputeByLap(Model);
        State?.EntityLayer.SaveChanges();
    }
}
