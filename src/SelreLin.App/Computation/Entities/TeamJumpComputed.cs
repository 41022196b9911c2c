/*
 * Holds one team's results in one round: rank and points for the round, cumulative totals, the
 * totals before this round, gaps to the leader and qualification. Each setter raises a change
 * notification only when its value actually changes. GetStartDiff derives a start diff from the
 * cumulative points gap of this pairing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using SelreLin.App.Data.Entities;

using System;
using System.Diagnostics.CodeAnalysis;


namespace SelreLin.App.Computation.Entities;

public class TeamJumpComputed : MultiComputedBase<JumpingTeam, Round> {
    /// <summary>
    /// The two generic models are exposed under readable names: the first is the team and the
    /// second is the round.
    /// </summary>
    public JumpingTeam Team => Model1;

    public Round Round => Model2;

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

    public int? TotalRank {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalRank);
        }
    }

    /// <summary>
    /// The totals before this round sit alongside the running totals, so rank and points movement
    /// within the round can be shown.
    /// </summary>
    public int? TotalRankBefore {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalRankBefore);
        }
    }

    public decimal? Points {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.Points);
        }
    }

    public decimal? TotalPoints {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalPoints);
        }
    }

    public decimal? TotalPointsBefore {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalPointsBefore);
        }
    }

    public decimal? PointsBehind {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.PointsBehind);
        }
    }

    public decimal? TotalPointsBehind {
        get;
        set {
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.TotalPointsBehind);
        }
    }

    public bool Qualified {
        get;
        set {
            // Setters compare first, so assigning an identical value raises nothing.
            if (field == value) {
                return;
            }
            field = value;
            OnPropertyChanged(Prop.Qualified);
        }
    }

    /// <summary>
    /// Unlike TeamComputed, which passes SelectedPointsBehind, this passes the cumulative
    /// TotalPointsBehind to the team's calculation. A null gap is passed on as null.
    /// </summary>
    public TimeSpan? GetStartDiff() {
        return Team.GetStartDiff(TotalPointsBehind);
    }
}
