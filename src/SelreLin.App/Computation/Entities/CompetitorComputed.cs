/*
 * Holds computed results for one Competitor model: orders, ranks, points, cross-country timings,
 * start differences and kombi sprint times, all exposed as change-notifying properties. Each
 * setter returns early when the value is unchanged and otherwise raises change events, also for
 * any Conditional or PhotoFinish property derived from it. The Conditional properties pick between
 * cross-country and jumping values using the competition's settings. The update methods only write
 * values and do not trigger each other, so callers must keep their order. UpdateCc sets RunTime
 * before UpdateKombiSprint reads it. TotalTimeBehind or KombiTimeBehind must already be assigned
 * before UpdateStartPoints reads ConditionalTimeBehind.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Computation.Entities;

public class CompetitorComputed : ComputedEntity<Competitor>
{
    private int _selectedOrder;

    public int SelectedOrder
    {
        get => _selectedOrder;
        set
        {
            if (_selectedOrder == value)
            {
                return;
            }

            _selectedOrder = value;

            // ConditionalOrder reads SelectedOrder when the competition has no cross-country
            // finish, so bindings to it must refresh too.
            OnPropertyChanged(nameof(ConditionalOrder));
            OnPropertyChanged(nameof(SelectedOrder));
        }
    }

    private int? _selectedRank;

    public int? SelectedRank
    {
        get => _selectedRank;
        set
        {
            if (_selectedRank == value)
            {
                return;
            }

            _selectedRank = value;

            // ConditionalRank falls back to SelectedRank outside a cross-country finish, so it is
            // re-announced here.
            OnPropertyChanged(nameof(ConditionalRank));
            OnPropertyChanged(nameof(SelectedRank));
        }
    }

    private int? _jumpingOnlyRank;

    public int? JumpingOnlyRank
    {
        get => _jumpingOnlyRank;
        set
        {
            if (_jumpingOnlyRank == value)
            {
                return;
            }

            _jumpingOnlyRank = value;

            OnPropertyChanged(nameof(JumpingOnlyRank));
        }
    }

    private decimal? _selectedPoints;

    public decimal? SelectedPoints
    {
        get => _selectedPoints;
        set
        {
            if (_selectedPoints == value)
            {
                return;
            }

            _selectedPoints = value;

            OnPropertyChanged(nameof(SelectedPoints));
        }
    }

    private decimal? _selectedPointsBehind;

    public decimal? SelectedPointsBehind
    {
        get => _selectedPointsBehind;
        set
        {
            if (_selectedPointsBehind == value)
            {
                return;
            }

            _selectedPointsBehind = value;

            OnPropertyChanged(nameof(SelectedPointsBehind));
        }
    }

    private decimal? _jumpingOnlyPoints;

    public decimal? JumpingOnlyPoints
    {
        get => _jumpingOnlyPoints;
        set
        {
            if (_jumpingOnlyPoints == value)
            {
                return;
            }

            _jumpingOnlyPoints = value;

            OnPropertyChanged(nameof(JumpingOnlyPoints));
        }
    }

    private int _ccOrder;

    public int CcOrder
    {
        get => _ccOrder;
        set
        {
            if (_ccOrder == value)
            {
                return;
            }

            _ccOrder = value;

            // CcOrder is the value ConditionalOrder returns when the competition has a
            // cross-country finish.
            OnPropertyChanged(nameof(ConditionalOrder));
            OnPropertyChanged(nameof(CcOrder));
        }
    }

    private int _ccRankingOrder;

    public int CcRankingOrder
    {
        get => _ccRankingOrder;
        set
        {
            if (_ccRankingOrder == value)
            {
                return;
            }

            _ccRankingOrder = value;

            OnPropertyChanged(nameof(CcRankingOrder));
        }
    }

    private int? _photoFinishGroup;

    public int? PhotoFinishGroup
    {
        get => _photoFinishGroup;
        set
        {
            if (_photoFinishGroup == value)
            {
                return;
            }

            _photoFinishGroup = value;

            // PhotoFinish and PhotoFinishReady are both derived from the group, so they are
            // announced along with it.
            OnPropertyChanged(nameof(PhotoFinish));
            OnPropertyChanged(nameof(PhotoFinishReady));
            OnPropertyChanged(nameof(PhotoFinishGroup));
        }
    }

    public bool PhotoFinish => PhotoFinishGroup.HasValue;

    /// <summary>
    /// True only when the competitor is in a photo-finish group and the model already has a
    /// PhotoFinishOrder.
    /// </summary>
    public bool PhotoFinishReady => PhotoFinish && Model.PhotoFinishOrder.HasValue;

    private int? _ccTotalTimeRank;

    public int? CcTotalTimeRank
    {
        get => _ccTotalTimeRank;
        set
        {
            if (_ccTotalTimeRank == value)
            {
                return;
            }

            _ccTotalTimeRank = value;

            OnPropertyChanged(nameof(ConditionalRank));
            OnPropertyChanged(nameof(CcTotalTimeRank));
        }
    }

    /// <summary>
    /// Ranks by cross-country total time when the competition ends with a cross-country finish,
    /// otherwise by the selected ranking.
    /// </summary>
    public int? ConditionalRank =>
        Model.Competition.CrossCountryFinish ? CcTotalTimeRank : SelectedRank;

    private int? _ccTimeRank;

    public int? CcTimeRank
    {
        get => _ccTimeRank;
        set
        {
            if (_ccTimeRank == value)
            {
                return;
            }

            _ccTimeRank = value;

            OnPropertyChanged(nameof(CcTimeRank));
        }
    }

    private int? _ccStartRank;

    public int? CcStartRank
    {
        get => _ccStartRank;
        set
        {
            if (_ccStartRank == value)
            {
                return;
            }

            _ccStartRank = value;

            OnPropertyChanged(nameof(CcStartRank));
        }
    }

    private int? _ccLatestRank;

    public int? CcLatestRank
    {
        get => _ccLatestRank;
        set
        {
            if (_ccLatestRank == value)
            {
                return;
            }

            _ccLatestRank = value;

            OnPropertyChanged(nameof(CcLatestRank));
        }
    }

    private int? _ccPointsRank;

    public int? CcPointsRank
    {
        get => _ccPointsRank;
        set
        {
            if (_ccPointsRank == value)
            {
                return;
            }

            _ccPointsRank = value;

            OnPropertyChanged(nameof(CcPointsRank));
        }
    }

    private decimal? _ccPoints;

    public decimal? CcPoints
    {
        get => _ccPoints;
        set
        {
            if (_ccPoints == value)
            {
                return;
            }

            _ccPoints = value;

            OnPropertyChanged(nameof(CcPoints));
        }
    }

    /// <summary>
    /// Setting this does not recompute ComputedStartDiff; that happens only when UpdateCc runs.
    /// </summary>
    private decimal? _ccPointsBehind;

    public decimal? CcPointsBehind
    {
        get => _ccPointsBehind;
        set
        {
            if (_ccPointsBehind == value)
            {
                return;
            }

            _ccPointsBehind = value;

            OnPropertyChanged(nameof(CcPointsBehind));
        }
    }

    /// <summary>
    /// Read only by UpdateCc, which turns it into ComputedMasterStartDiff using the same
    /// CcPointsRank as the normal start diff.
    /// </summary>
    private decimal? _ccMasterPointsBehind;

    public decimal? CcMasterPointsBehind
    {
        get => _ccMasterPointsBehind;
        set
        {
            if (_ccMasterPointsBehind == value)
            {
                return;
            }

            _ccMasterPointsBehind = value;

            OnPropertyChanged(nameof(CcMasterPointsBehind));
        }
    }

    private decimal? _startPoints;

    public decimal? StartPoints
    {
        get => _startPoints;
        // This setter and the private setters below are written only by the update methods of this
        // class.
        private set
        {
            if (_startPoints == value)
            {
                return;
            }

            _startPoints = value;

            OnPropertyChanged(nameof(StartPoints));
        }
    }

    private int _bonusSeconds;

    public int BonusSeconds
    {
        get => _bonusSeconds;
        private set
        {
            if (_bonusSeconds == value)
            {
                return;
            }

            _bonusSeconds = value;

            OnPropertyChanged(nameof(BonusSeconds));
        }
    }

    private TimeSpan? _computedStartDiff;

    public TimeSpan? ComputedStartDiff
    {
        get => _computedStartDiff;
        private set
        {
            if (_computedStartDiff == value)
            {
                return;
            }

            _computedStartDiff = value;

            OnPropertyChanged(nameof(ComputedStartDiff));
        }
    }

    private TimeSpan? _computedMasterStartDiff;

    public TimeSpan? ComputedMasterStartDiff
    {
        get => _computedMasterStartDiff;
        private set
        {
            if (_computedMasterStartDiff == value)
            {
                return;
            }

            _computedMasterStartDiff = value;

            OnPropertyChanged(nameof(ComputedMasterStartDiff));
        }
    }

    private TimeSpan? _runTime;

    public TimeSpan? RunTime
    {
        get => _runTime;
        private set
        {
            if (_runTime == value)
            {
                return;
            }

            _runTime = value;

            OnPropertyChanged(nameof(RunTime));
        }
    }

    private TimeSpan? _totalTime;

    public TimeSpan? TotalTime
    {
        get => _totalTime;
        private set
        {
            if (_totalTime == value)
            {
                return;
            }

            _totalTime = value;

            OnPropertyChanged(nameof(TotalTime));
        }
    }

    /// <summary>
    /// StartPoints is not recomputed when this changes; UpdateStartPoints must be called
    /// afterwards.
    /// </summary>
    private TimeSpan? _totalTimeBehind;

    public TimeSpan? TotalTimeBehind
    {
        get => _totalTimeBehind;
        set
        {
            if (_totalTimeBehind == value)
            {
                return;
            }

            _totalTimeBehind = value;

            // Outside the KombiSprint format, ConditionalTimeBehind returns this value, so it is
            // announced too.
            OnPropertyChanged(nameof(ConditionalTimeBehind));
            OnPropertyChanged(nameof(TotalTimeBehind));
        }
    }

    private TimeSpan? _kombiTime;

    public TimeSpan? KombiTime
    {
        get => _kombiTime;
        private set
        {
            if (_kombiTime == value)
            {
                return;
            }

            _kombiTime = value;

            OnPropertyChanged(nameof(KombiTime));
        }
    }

    private TimeSpan? _kombiTimeBehind;

    public TimeSpan? KombiTimeBehind
    {
        get => _kombiTimeBehind;
        set
        {
            if (_kombiTimeBehind == value)
            {
                return;
            }

            _kombiTimeBehind = value;

            // In the KombiSprint format ConditionalTimeBehind returns this value instead of
            // TotalTimeBehind.
            OnPropertyChanged(nameof(ConditionalTimeBehind));
            OnPropertyChanged(nameof(KombiTimeBehind));
        }
    }

    private bool _fisHasStarted;

    public bool FisHasStarted
    {
        get => _fisHasStarted;
        set
        {
            if (_fisHasStarted == value)
            {
                return;
            }

            _fisHasStarted = value;

            OnPropertyChanged(nameof(FisHasStarted));
        }
    }

    private bool _fisIsNextStarting;

    public bool FisIsNextStarting
    {
        get => _fisIsNextStarting;
        set
        {
            if (_fisIsNextStarting == value)
            {
                return;
            }

            _fisIsNextStarting = value;

            OnPropertyChanged(nameof(FisIsNextStarting));
        }
    }

    public int ConditionalOrder =>
        Model.Competition.CrossCountryFinish ? CcOrder : SelectedOrder;

    /// <summary>
    /// This is the time behind that GetStartPoints converts into points.
    /// </summary>
    public TimeSpan? ConditionalTimeBehind =>
        Model.Competition.CombinedFormat == CombinedFormat.KombiSprint
            ? KombiTimeBehind
            : TotalTimeBehind;

    /// <summary>
    /// Recomputes both start diffs first, then RunTime, then TotalTime, because TotalTime is built
    /// from the two values set just before it.
    /// </summary>
    public void UpdateCc()
    {
        ComputedStartDiff = GetStartDiff(CcPointsBehind, CcPointsRank);
        ComputedMasterStartDiff = GetStartDiff(CcMasterPointsBehind, CcPointsRank);

        RunTime = Competition.EnableCombinedStartFinish
            ? Model.CombinedFinishTime.SubtractNormalized(Model.CombinedStartTime)
            : Model.ConvertedCustomRunTime;
        // Lifted nullable addition gives null if either part is missing. For example, a 30:00 run
        // plus a 1:15 start diff gives 31:15.
        TotalTime = RunTime + ComputedStartDiff;
    }

    /// <summary>
    /// Shifts RunTime and TotalTime by the gap between the target and the model's combined finish
    /// time. It returns true only when a shift was applied. For example, a finish at 10:32:05 with
    /// a target of 10:32:00 gives −5 s, so a 30:05 run becomes 30:00. Model.CombinedFinishTime is
    /// not changed here, so a repeated call shifts again; UpdateCc rebuilds both values from the
    /// model.
    /// </summary>
    public bool AdjustCcTimes(TimeOnly targetFinishTime)
    {
        var combinedFinishTime = Model.CombinedFinishTime;

        if (!combinedFinishTime.HasValue)
        {
            return false;
        }

        if (combinedFinishTime != targetFinishTime)
        {
            // TimeOnly.ToTimeSpan measures from midnight, so the difference is negative when the
            // target is earlier than the recorded finish.
            var difference = targetFinishTime.ToTimeSpan() - combinedFinishTime.Value.ToTimeSpan();

            RunTime = RunTime + difference;
            TotalTime = TotalTime + difference;

            return true;
        }

        return false;
    }

    public void UpdateStartPoints()
    {
        StartPoints = GetStartPoints();
    }

    /// <summary>
    /// Null marks the start points as not computed, unlike 0, which is a real result.
    /// </summary>
    public void ResetStartPoints()
    {
        StartPoints = null;
    }

    public void UpdateKombiSprint()
    {
        // BonusSeconds must be set first because GetKombiTime subtracts it.
        BonusSeconds = GetBonusSeconds();

        KombiTime = GetKombiTime();
    }

    /// <summary>
    /// Returns null for competitors that are not combined, and null where the inputs needed for the
    /// time are missing. It returns zero for an unranked cross-country class or a cross-country
    /// start. Otherwise it uses a compact table or a points-to-seconds conversion. In team events
    /// the team's own start diff is used.
    /// </summary>
    public TimeSpan? GetStartDiff(decimal? pointsBehind, int? rank)
    {
        if (!Model.IsCombinedCompetitor)
        {
            return null;
        }

        if (!Competition.EnableCombinedTeams)
        {
            // The `!= true` test also treats a missing CcClass or a null ActualRanked as unranked.
            if (Model.CcClass?.ActualRanked != true || Competition.CrossCountryStart)
            {
                return TimeSpan.Zero;
            }

            if (Competition.CombinedFormat == CombinedFormat.Compact)
            {
                // In the Compact format the gap comes from a per-rank table rather than from
                // points; a rank with no entry gives no start diff.
                var compactSeconds = CompetitionOptions.Instance.CompactSeconds.Lookup(rank);

                if (!compactSeconds.HasValue)
                {
                    return null;
                }

                return TimeSpan.FromSeconds(compactSeconds.Value);
            }

            // A null or zero factor is rejected here so the division below cannot fail.
            if (pointsBehind is null || Model.ClassPointFactor is null or 0m)
            {
                return null;
            }

            // Points behind are divided by the class factor and scaled to seconds, then rounded
            // half away from zero. For example, 7.3 points at a factor of 15 gives 29.2 s, which
            // rounds to 29 s.
            var startDiff = ((int)Math.Round(
                pointsBehind.Value / Model.ClassPointFactor.Value * 60m,
                MidpointRounding.AwayFromZero));

            return TimeSpan.FromSeconds(startDiff);
        }

        // Teams share one start diff taken from the jumping team; the null-conditional call yields
        // null when no team object is returned.
        return Context.GetNull(Model.JumpingTeam)?.GetStartDiff();
    }
    
    #region Internal Row Updates

    /// <summary>
    /// Converts time behind into points as seconds × factor / 60, rounded to one decimal, and
    /// returns the result negated. In the Inverted format it returns 120 minus the points instead.
    /// For example, 45 s at a factor of 15 gives 11.25, which rounds to 11.3, so the result is
    /// −11.3, or 108.7 when inverted. A missing time or factor gives null throughout.
    /// </summary>
    private decimal? GetStartPoints()
    {
        const int secondsPerMinute = 60;
        
        var timeValue = (decimal?)ConditionalTimeBehind?.TotalSeconds;
        
        var factor = Model.CcClass?.ActualPointFactor;
        
        var timeByFactor = timeValue * factor;

        var pointsBehind = timeByFactor / secondsPerMinute;

        decimal? points = pointsBehind is {} pb
            ? Math.Round(pb, 1, MidpointRounding.AwayFromZero)
            : null;

        if (Competition.CombinedFormat == CombinedFormat.Inverted)
        {
            return 120m - points;
        }
        
        return -points;
    }

    private int GetBonusSeconds()
    {
        // Competitors carrying the combined flag get no bonus.
        if (Model.HasCombinedFlag())
        {
            return 0;
        }
        
        // Sorting by descending OrderIndex makes FirstOrDefault pick the qualified lap with the
        // highest OrderIndex.
        var orderedLaps = Context[Model.Laps]
            .OrderByDescending(x => x.Model.OrderIndex);
        
        var qualificationLap = orderedLaps.FirstOrDefault(x => x.Qualified);

        if (qualificationLap is not null && qualificationLap.Rank is {} lapRank && Model.CcClass is not null)
        {
            var bonusSeconds = CompetitionOptions.Instance.BonusSeconds;
            
            // The table row is counted from the end of the class's lap list. With three laps,
            // OrderIndex 2 maps to row 0 and OrderIndex 0 maps to row 2. Rank 1 maps to column 0.
            var qualificationIndex = Model.CcClass.LapsInfo.Count - qualificationLap.Model.OrderIndex - 1;
            var rankIndex = lapRank - 1;

            if (qualificationIndex >= 0 && qualificationIndex < bonusSeconds.Length)
            {
                // ElementAtOrDefault returns 0 when the rank falls outside the row, including
                // ranks below 1.
                return bonusSeconds[qualificationIndex].ElementAtOrDefault(rankIndex);
            }
        }

        return 0;
    }

    /// <summary>
    /// Kombi time is run seconds × KombiFactor minus bonus seconds, rounded half away from zero to
    /// a tenth of a second. For example, 150.37 s with a factor of 1 and a 6 s bonus gives 144.37,
    /// and 1443.7 rounds to 1444, so the result is 144.4 s.
    /// </summary>
    private TimeSpan? GetKombiTime()
    {
        if (RunTime is null || Model.HasCombinedFlag())
        {
            return null;
        }
        
        return TimeSpan.FromSeconds(Math.Round(
            (RunTime.Value.TotalSeconds * (double) CompetitionOptions.Instance.KombiFactor - BonusSeconds) * 10d,
            MidpointRounding.AwayFromZero) / 10d);
    }

    #endregion
}
