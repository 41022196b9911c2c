/*
 * Holds a jumping team's derived results and raises change notifications for them. It covers its
 * order, rank and points on the selected round, its cross-country order, rank, time rank and gate,
 * and its start and finish clock times. UpdateCc turns StartTime, FinishTime and
 * SelectedPointsBehind into RunTime, ComputedStartDiff, TotalTime and ActualStartDiff. Those
 * inputs must therefore be set before it is called. ConditionalRank shows either the
 * selected-round rank or the cross-country rank, depending on the competition.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;

using System;
using System.Diagnostics.CodeAnalysis;


namespace SelreLin.App.Computation.Entities;

public class TeamComputed : ComputedEntity<JumpingTeam> {
    public int SelectedOrder {
        get;
        set {
            // Skipping equal values keeps repeated recalculation from raising notifications when
            // nothing changed.
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.SelectedOrder);
        }
    }

    public int? SelectedRank {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            // ConditionalRank may read SelectedRank, so it is notified along with it.
            OnPropertyChanged(Prop.ConditionalRank);
            OnPropertyChanged(Prop.SelectedRank);
        }
    }

    public decimal? SelectedPoints {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.SelectedPoints);
        }
    }

    public decimal? SelectedPointsBehind {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.SelectedPointsBehind);
        }
    }

    public int CcOrder {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.CcOrder);
        }
    }

    public int? CcRank {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            // ConditionalRank may read CcRank, so both rank setters notify it.
            OnPropertyChanged(Prop.ConditionalRank);
            OnPropertyChanged(Prop.CcRank);
        }
    }

    public int? CcTimeRank {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.CcTimeRank);
        }
    }

    public int? CcGate {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.CcGate);
        }
    }

    public TimeOnly? StartTime {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.StartTime);
        }
    }

    public TimeOnly? FinishTime {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.FinishTime);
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

    public TimeSpan? TotalTime {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalTime);
        }
    }

    public TimeSpan? ComputedStartDiff {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.ComputedStartDiff);
        }
    }

    public TimeSpan? ActualStartDiff {
        get;
        private set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.ActualStartDiff);
        }
    }

    /// <summary>
    /// Uses CcRank when the competition has a cross-country finish, and SelectedRank otherwise.
    /// </summary>
    public int? ConditionalRank => !Model.Competition.CrossCountryFinish
        ? SelectedRank
        : CcRank;

    public void UpdateCc() {
        // RunTime and the first part of TotalTime use the same subtraction of StartTime from
        // FinishTime. If either time is null, the subtraction receives a null operand.
        RunTime = FinishTime.SubtractNormalized(StartTime);
        // This must run before the TotalTime line, which reads the property just set. Swapping the
        // order would add the previous start diff.
        ComputedStartDiff = GetStartDiff();
        // The lifted + gives null if either part is null. For example, a 25:00 run plus a 0:45
        // start diff gives a TotalTime of 25:45.
        TotalTime = FinishTime.SubtractNormalized(StartTime) + ComputedStartDiff;
        // Measures the team's actual start against its team class's combined start. When the team
        // has no class, null is passed as the reference.
        ActualStartDiff = StartTime
            .SubtractNormalized(Model.TeamClass?.CombinedStartTime);
    }

    /// <summary>
    /// The start diff is derived from the points gap on the selected round, so SelectedPointsBehind
    /// must be current first.
    /// </summary>
    public TimeSpan? GetStartDiff() {
        return Model.GetStartDiff(SelectedPointsBehind);
    }
}
