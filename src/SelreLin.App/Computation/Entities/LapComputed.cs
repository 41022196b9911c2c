/*
 * Holds the derived results of one lap (order, rank, qualification and time values) and raises
 * change notifications for them. UpdateTimes fills StartDiff, TotalTime and RunTime according to
 * the timing mode in effect, and takes the competitor's ComputedStartDiff as an input.
 * UpdateQualifiedNext copies the Qualified flag of the competitor's following lap. The validity
 * properties are computed on every read, so setters whose values they read also raise
 * notifications for them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

using System;
using System.Linq;


namespace SelreLin.App.Computation.Entities;

public class LapComputed : ComputedEntity<Lap> {
    public int Order {
        get;
        set {
            // The equality check means an unchanged result raises no notification, so repeating a
            // recomputation with the same values is quiet.
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.Order);
        }
    }

    public int? Rank {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.Rank);
        }
    }

    public bool Qualified {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            // IsValidLap reads Qualified, and IsValid can read IsValidLap, so both must be
            // notified or bound views keep stale validity.
            OnPropertyChanged(Prop.IsValidLap);
            OnPropertyChanged(Prop.IsValid);
            OnPropertyChanged(Prop.Qualified);
        }
    }

    public bool QualifiedNext {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.QualifiedNext);
        }
    }

    public TimeSpan? StartDiff {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.StartDiff);
        }
    }

    public TimeSpan? TotalTime {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            // ConditionalTotalTime reads TotalTime, so it is notified together with it.
            OnPropertyChanged(Prop.ConditionalTotalTime);
            OnPropertyChanged(Prop.TotalTime);
        }
    }

    public TimeSpan? RunTime {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.RunTime);
        }
    }

    public TimeSpan? TimeBehind {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TimeBehind);
        }
    }

    /// <summary>
    /// Yields null whenever the split is not valid, even if TotalTime holds a value.
    /// </summary>
    public TimeSpan? ConditionalTotalTime => IsValidSplit
        ? TotalTime
        : null;

    /// <summary>
    /// False whenever the competitor has the combined flag; otherwise true only when a split time
    /// exists.
    /// </summary>
    public bool IsValidSplit => !Model.Competitor.HasCombinedFlag()
        ? Model.SplitTime != null
        : false;

    public bool IsValidLap => Qualified
        ? Model.HeatGroup != null
        : false;

    /// <summary>
    /// Competitions without laps judge a lap by its split; with laps enabled, a lap must be
    /// qualified and belong to a heat group.
    /// </summary>
    public bool IsValid => !Model.Competitor.Competition.EnableLaps
        ? IsValidSplit
        : IsValidLap;

    public void UpdateTimes(CompetitorComputed competitor) {
        // With laps disabled, LapTimingMode is ignored and start/finish arithmetic is always used.
        switch (Competition.EnableLaps ? Competition.LapTimingMode : TimingMode.StartFinish) {
            case TimingMode.StartFinish:
                StartDiff = Model.StartTime
                    .SubtractNormalized(Model.GetLapInfo()?.StartTime);

                // A missing competitor start diff counts as zero, but a null subtraction result
                // keeps TotalTime null. For example, a split 10:00 after the combined start plus a
                // 0:30 start diff gives 10:30.
                TotalTime = Model.SplitTime
                    .SubtractNormalized(Model.Competitor.CombinedStartTime)
                    + (competitor.ComputedStartDiff ?? TimeSpan.Zero);

                RunTime = Model.FinishTime
                    .SubtractNormalized(Model.StartTime);
                break;
            case TimingMode.TimeOnly:
                StartDiff = null;
                TotalTime = null;
                // Only a run time is available in this mode, so the start and total values are
                // cleared.
                RunTime = Model.ConvertedCustomRunTime;
                break;
            default:
                // Any other mode leaves no time results at all.
                StartDiff = null;
                TotalTime = null;
                RunTime = null;
                break;
        }
    }

    public void UpdateQualifiedNext() {
        // The next lap is matched by OrderIndex + 1; if there is none, FirstOrDefault yields null.
        var nextLap = Model.Competitor.Laps
            .FirstOrDefault(x => x.OrderIndex == Model.OrderIndex + 1);
        // A missing next lap or a null lookup result makes QualifiedNext false.
        QualifiedNext = Context.GetNull(nextLap)?.Qualified ?? false;
    }

}
