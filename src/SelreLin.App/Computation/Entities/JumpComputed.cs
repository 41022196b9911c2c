/*
 * Holds the change-notifying values computed for one Jump model: component points, totals, ranks,
 * qualification and gate state. It also estimates the distance needed to reach a leader.
 * UpdatePoints reads the model's distance, gate, wind and style or landing marks, together with
 * the settings of the competitor's class hill. It writes each component through a private setter
 * and can optionally sum them into Points. UpdateToBeat uses leader and second-place points cached
 * from the last caller, plus the current TotalPoints and Points, so it gives sensible results only
 * once those totals are current.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using System.Linq;

namespace SelreLin.App.Computation.Entities;

public class JumpComputed : ComputedEntity<Jump>
{
    /// <summary>
    /// Order and every public property below follow one pattern: the setter returns early when the
    /// value is unchanged, so OnPropertyChanged fires only for real changes and listeners are not
    /// refreshed needlessly.
    /// </summary>
    private int _order;

    public int Order
    {
        get => _order;
        set
        {
            if (_order == value)
                return;
            _order = value;
            OnPropertyChanged(nameof(Order));
        }
    }

    private int _classOrder;

    public int ClassOrder
    {
        get => _classOrder;
        set
        {
            if (_classOrder == value)
                return;
            _classOrder = value;
            OnPropertyChanged(nameof(ClassOrder));
        }
    }

    private int? _rankDistance;

    public int? RankDistance
    {
        get => _rankDistance;
        set
        {
            if (_rankDistance == value)
                return;
            _rankDistance = value;
            OnPropertyChanged(nameof(RankDistance));
        }
    }

    private int? _rankStyle;

    public int? RankStyle
    {
        get => _rankStyle;
        set
        {
            if (_rankStyle == value)
                return;
            _rankStyle = value;
            OnPropertyChanged(nameof(RankStyle));
        }
    }

    private int? _rank;

    public int? Rank
    {
        get => _rank;
        set
        {
            if (_rank == value)
                return;
            _rank = value;
            OnPropertyChanged(nameof(Rank));
        }
    }

    private int? _totalRank;

    public int? TotalRank
    {
        get => _totalRank;
        set
        {
            if (_totalRank == value)
                return;
            _totalRank = value;
            OnPropertyChanged(nameof(TotalRank));
        }
    }

    private int? _jumpingOnlyTotalRank;

    public int? JumpingOnlyTotalRank
    {
        get => _jumpingOnlyTotalRank;
        set
        {
            if (_jumpingOnlyTotalRank == value)
                return;
            _jumpingOnlyTotalRank = value;
            OnPropertyChanged(nameof(JumpingOnlyTotalRank));
        }
    }

    private int? _teamTotalRank;

    public int? TeamTotalRank
    {
        get => _teamTotalRank;
        set
        {
            if (_teamTotalRank == value)
                return;
            _teamTotalRank = value;
            OnPropertyChanged(nameof(TeamTotalRank));
        }
    }

    private int? _teamTotalRankBefore;

    public int? TeamTotalRankBefore
    {
        get => _teamTotalRankBefore;
        set
        {
            if (_teamTotalRankBefore == value)
                return;
            _teamTotalRankBefore = value;
            OnPropertyChanged(nameof(TeamTotalRankBefore));
        }
    }

    private decimal? _pointsDistance;

    /// <summary>
    /// The component point properties have private setters, and UpdatePoints is the only place in
    /// this class that assigns them, so outside code can read them but not set them.
    /// </summary>
    public decimal? PointsDistance
    {
        get => _pointsDistance;
        private set
        {
            if (_pointsDistance == value)
                return;
            _pointsDistance = value;
            OnPropertyChanged(nameof(PointsDistance));
        }
    }

    private decimal? _pointsStyle;

    public decimal? PointsStyle
    {
        get => _pointsStyle;
        private set
        {
            if (_pointsStyle == value)
                return;
            _pointsStyle = value;
            OnPropertyChanged(nameof(PointsStyle));
        }
    }

    private decimal? _pointsLanding;

    public decimal? PointsLanding
    {
        get => _pointsLanding;
        private set
        {
            if (_pointsLanding == value)
                return;
            _pointsLanding = value;
            OnPropertyChanged(nameof(PointsLanding));
        }
    }

    private decimal? _pointsGate;

    public decimal? PointsGate
    {
        get => _pointsGate;
        private set
        {
            if (_pointsGate == value)
                return;
            _pointsGate = value;
            OnPropertyChanged(nameof(PointsGate));
        }
    }

    private decimal? _pointsWind;

    public decimal? PointsWind
    {
        get => _pointsWind;
        private set
        {
            if (_pointsWind == value)
                return;
            _pointsWind = value;
            OnPropertyChanged(nameof(PointsWind));
        }
    }

    private decimal? _pointsGateWind;

    public decimal? PointsGateWind
    {
        get => _pointsGateWind;
        private set
        {
            if (_pointsGateWind == value)
                return;
            _pointsGateWind = value;
            OnPropertyChanged(nameof(PointsGateWind));
        }
    }


    private decimal? _points;

    /// <summary>
    /// Points has a public setter and UpdatePoints overwrites it only when called with updatePoints
    /// true. UpdateToBeat subtracts it from the running total to recover the points held before
    /// this jump.
    /// </summary>
    public decimal? Points
    {
        get => _points;
        set
        {
            if (_points == value)
                return;
            _points = value;
            OnPropertyChanged(nameof(Points));
        }
    }

    private decimal? _totalPoints;

    public decimal? TotalPoints
    {
        get => _totalPoints;
        set
        {
            if (_totalPoints == value)
                return;
            _totalPoints = value;
            OnPropertyChanged(nameof(TotalPoints));
        }
    }

    private decimal? _totalPointsBefore;

    public decimal? TotalPointsBefore
    {
        get => _totalPointsBefore;
        set
        {
            if (_totalPointsBefore == value)
                return;
            _totalPointsBefore = value;
            OnPropertyChanged(nameof(TotalPointsBefore));
        }
    }

    private decimal? _totalPointsBehind;

    public decimal? TotalPointsBehind
    {
        get => _totalPointsBehind;
        set
        {
            if (_totalPointsBehind == value)
                return;
            _totalPointsBehind = value;
            OnPropertyChanged(nameof(TotalPointsBehind));
        }
    }

    private decimal? _teamTotalPoints;

    public decimal? TeamTotalPoints
    {
        get => _teamTotalPoints;
        set
        {
            if (_teamTotalPoints == value)
                return;
            _teamTotalPoints = value;
            OnPropertyChanged(nameof(TeamTotalPoints));
        }
    }

    private decimal? _teamTotalPointsBefore;

    public decimal? TeamTotalPointsBefore
    {
        get => _teamTotalPointsBefore;
        set
        {
            if (_teamTotalPointsBefore == value)
                return;
            _teamTotalPointsBefore = value;
            OnPropertyChanged(nameof(TeamTotalPointsBefore));
        }
    }

    private decimal? _teamTotalPointsBehind;

    public decimal? TeamTotalPointsBehind
    {
        get => _teamTotalPointsBehind;
        set
        {
            if (_teamTotalPointsBehind == value)
                return;
            _teamTotalPointsBehind = value;
            OnPropertyChanged(nameof(TeamTotalPointsBehind));
        }
    }

    private int? _ccTotalPointsRank;

    public int? CcTotalPointsRank
    {
        get => _ccTotalPointsRank;
        set
        {
            if (_ccTotalPointsRank == value)
                return;
            _ccTotalPointsRank = value;
            OnPropertyChanged(nameof(CcTotalPointsRank));
        }
    }

    private decimal? _ccTotalPoints;

    public decimal? CcTotalPoints
    {
        get => _ccTotalPoints;
        set
        {
            if (_ccTotalPoints == value)
                return;
            _ccTotalPoints = value;
            OnPropertyChanged(nameof(CcTotalPoints));
        }
    }

    private decimal? _ccTotalPointsBehind;

    public decimal? CcTotalPointsBehind
    {
        get => _ccTotalPointsBehind;
        set
        {
            if (_ccTotalPointsBehind == value)
                return;
            _ccTotalPointsBehind = value;
            OnPropertyChanged(nameof(CcTotalPointsBehind));
        }
    }

    private decimal? _ccTotalMasterPointsBehind;

    public decimal? CcTotalMasterPointsBehind
    {
        get => _ccTotalMasterPointsBehind;
        set
        {
            if (_ccTotalMasterPointsBehind == value)
                return;
            _ccTotalMasterPointsBehind = value;
            OnPropertyChanged(nameof(CcTotalMasterPointsBehind));
        }
    }

    private decimal? _jumpingOnlyTotalPoints;

    public decimal? JumpingOnlyTotalPoints
    {
        get => _jumpingOnlyTotalPoints;
        set
        {
            if (_jumpingOnlyTotalPoints == value)
                return;
            _jumpingOnlyTotalPoints = value;
            OnPropertyChanged(nameof(JumpingOnlyTotalPoints));
        }
    }

    private decimal? _toBeat;

    public decimal? ToBeat
    {
        get => _toBeat;
        set
        {
            if (_toBeat == value)
                return;
            _toBeat = value;
            OnPropertyChanged(nameof(ToBeat));
        }
    }

    /// <summary>
    /// UpdatePoints computes components only while this is true; otherwise it clears them.
    /// </summary>
    private bool _qualified;

    public bool Qualified
    {
        get => _qualified;
        set
        {
            if (_qualified == value)
                return;
            _qualified = value;
            OnPropertyChanged(nameof(Qualified));
        }
    }

    private bool? _willQualify;

    public bool? WillQualify
    {
        get => _willQualify;
        set
        {
            if (_willQualify == value)
                return;
            _willQualify = value;
            OnPropertyChanged(nameof(WillQualify));
        }
    }

    private bool _willQualifyEnabled;

    public bool WillQualifyEnabled
    {
        get => _willQualifyEnabled;
        set
        {
            if (_willQualifyEnabled == value)
                return;
            _willQualifyEnabled = value;
            OnPropertyChanged(nameof(WillQualifyEnabled));
        }
    }

    private int? _gateOrPending;

    public int? GateOrPending
    {
        get => _gateOrPending;
        set
        {
            if (_gateOrPending == value)
                return;
            _gateOrPending = value;
            OnPropertyChanged(nameof(GateOrPending));
        }
    }

    private int? _pendingGate;

    public int? PendingGate
    {
        get => _pendingGate;
        set
        {
            if (_pendingGate == value)
                return;
            _pendingGate = value;
            OnPropertyChanged(nameof(PendingGate));
        }
    }

    private int? _juryGateOrPending;

    public int? JuryGateOrPending
    {
        get => _juryGateOrPending;
        set
        {
            if (_juryGateOrPending == value)
                return;
            _juryGateOrPending = value;
            OnPropertyChanged(nameof(JuryGateOrPending));
        }
    }
    
    private TimeSpan? _startDiff;

    public TimeSpan? StartDiff
    {
        get => _startDiff;
        set
        {
            if (_startDiff == value)
                return;
            _startDiff = value;
            OnPropertyChanged(nameof(StartDiff));
        }
    }

    private bool _hasWindError;

    public bool HasWindError
    {
        get => _hasWindError;
        set
        {
            if (_hasWindError == value)
                return;
            _hasWindError = value;
            OnPropertyChanged(nameof(HasWindError));
        }
    }

    private bool _hasGateError;

    public bool HasGateError
    {
        get => _hasGateError;
        set
        {
            if (_hasGateError == value)
                return;
            _hasGateError = value;
            OnPropertyChanged(nameof(HasGateError));
        }
    }

    private bool _hasJuryDistanceError;

    public bool HasJuryDistanceError
    {
        get => _hasJuryDistanceError;
        set
        {
            if (_hasJuryDistanceError == value)
                return;
            _hasJuryDistanceError = value;
            OnPropertyChanged(nameof(HasJuryDistanceError));
        }
    }

    private bool _failedJuryDistance;

    public bool FailedJuryDistance
    {
        get => _failedJuryDistance;
        set
        {
            if (_failedJuryDistance == value)
                return;
            _failedJuryDistance = value;
            OnPropertyChanged(nameof(FailedJuryDistance));
        }
    }

    private int? _crGateRequest;

    public int? CrGateRequest
    {
        get => _crGateRequest;
        set
        {
            if (_crGateRequest == value)
                return;
            _crGateRequest = value;
            // HasPendingGateRequest is derived from CrGateRequest, so its notification is raised
            // alongside CrGateRequest's own.
            OnPropertyChanged(nameof(HasPendingGateRequest));
            OnPropertyChanged(nameof(CrGateRequest));
        }
    }

    /// <summary>
    /// True while a gate request exists but the model has no gate recorded yet. A later change to
    /// Model.Gate raises no notification from this class.
    /// </summary>
    public bool HasPendingGateRequest => CrGateRequest.HasValue && !Model.Gate.HasValue;

    /// <summary>
    /// These are the leader and second-place points last passed to UpdateToBeat or
    /// UpdateTeamsToBeat. They are cached so the parameterless UpdateToBeat can recompute ToBeat
    /// later without the caller supplying them again.
    /// </summary>
    private decimal? _prevLeaderPoints, _prevSecondPoints;
    private decimal? _prevTeamLeaderPoints, _prevTeamSecondPoints;
    private decimal? _prevTeamPoints;

    /// <summary>
    /// Recomputes each component when the competitor can be calculated, the jump is qualified and
    /// the model has no flag; otherwise it clears the components and all four error flags. With
    /// updatePoints false the components still refresh but Points keeps its existing value.
    /// </summary>
    public void UpdatePoints(bool updatePoints)
    {
        if (Model.Competitor.CanCalculate && Qualified && !Model.HasFlag())
        {
            // A judge count of -1 switches this jump from style marks to landing points, so
            // exactly one of PointsStyle and PointsLanding is set.
            if (Model.HillInfo?.NumJudges == -1)
            {
                PointsStyle = null;
                PointsLanding = GetLandingPoints().Round(1);
            }
            else
            {
                PointsStyle = GetStylePoints().Round(1);
                PointsLanding = null;
            }

            PointsDistance = GetDistancePoints().Round(1);
            // Not rounded here because GetGatePoints already passes its result through Round(1).
            // This call also sets HasGateError, FailedJuryDistance and HasJuryDistanceError.
            PointsGate = GetGatePoints();
            PointsWind = GetWindPoints().Round(1);
            if (updatePoints)
                Points = GetTotalPoints().Round(1);
        }
        else
        {
            PointsDistance = null;
            PointsStyle = null;
            PointsLanding = null;
            PointsGate = null;
            PointsWind = null;
            if (updatePoints)
                Points = null;
            HasWindError = false;
            HasGateError = false;
            HasJuryDistanceError = false;
            FailedJuryDistance = false;
        }

        // Combined gate and wind compensation, null only when both parts are null; otherwise a
        // missing part counts as zero, so gate -3.6 with no wind gives -3.6.
        PointsGateWind = PointsGate is not null || PointsWind is not null ? (PointsGate ?? 0m) + (PointsWind ?? 0m) : null;

        // Runs after both branches so the model's wind flags follow the state just written.
        Model.UpdateWindFlags();
    }

    /// <summary>
    /// Starts from the K-point points and adjusts them by the meter value for each meter beyond or
    /// short of the K-point. With K-point 120, meter value 1.8 and distance 125, the adjustment is
    /// (120 - 125) * 1.8 = -9, so the result is the K-point points plus 9. Returns null for a
    /// missing or negative distance or when the class has no hill.
    /// </summary>
    private decimal? GetDistancePoints()
    {
        if (Model.Distance is null || Model.Distance < decimal.Zero || Model.Competitor.Class?.Hill is not { } hill)
            return null;

        var kPoint = hill.KPoint;
        var meterValue = hill.MeterValue;

        var points = DataHelpers.GetKpointPoints(kPoint);

        var dist = (kPoint - Model.Distance) * meterValue;

        return points - dist;
    }

    /// <summary>
    /// Compares the jump's own gate with the round's base gate and records whether the lowered-gate
    /// bonus was lost under the jury distance rule.
    /// </summary>
    private decimal? GetGatePoints()
    {
        var calcGate = GetCalcGate(false, out var failedJuryDistance);
        var points = GetGatePoints(calcGate, out var hasGateError);

        HasGateError = hasGateError;
        FailedJuryDistance = failedJuryDistance;
        // Flags the configuration problem of the Gate95 rule being enabled while the hill lacks a
        // jury distance.
        HasJuryDistanceError = Competition.ActualUseGate95 && Model.Competitor.Class?.Hill?.JuryDistance is null;
        return points;
    }

    /// <summary>
    /// Used by the to-beat estimate. It returns the already-computed gate points unless a jury
    /// distance failure is forced. When the model gives no usable gate, it falls back to
    /// PendingGate.
    /// </summary>
    public decimal? GetGatePointsOrPending(bool forceFailJuryDistance = false)
    {
        if (PointsGate is not null && !forceFailJuryDistance)
            return PointsGate;

        var calcGate = GetCalcGate(forceFailJuryDistance, out _);
        var finalGate = calcGate ?? PendingGate;
        return GetGatePoints(finalGate, out _);
    }

    /// <summary>
    /// Uses the current class round's base gate as the reference; with no class round the base gate
    /// is null, and so is the result.
    /// </summary>
    public decimal? GetGatePoints(int? calcGate, out bool hasGateError) => GetGatePoints(Model.ClassRound?.BaseGate, calcGate, out hasGateError);

    /// <summary>
    /// Compensates for the difference between ClassRound2's base gate and the current class round's
    /// base gate, and only when Competition.ActualUseCcClasses is on. If ClassRound2 has no base
    /// gate, both gates coincide, so the gate-factor mode yields zero.
    /// </summary>
    public decimal? GetAdditionalCcGatePoints()
    {
        if (!Competition.ActualUseCcClasses)
            return null;

        var ccClassRound = Model.ClassRound;
        var origClassRound = Model.ClassRound2;

        if (ccClassRound is null || origClassRound is null)
            return null;

        var baseGate = origClassRound.BaseGate ?? ccClassRound.BaseGate;

        var calcGate = ccClassRound.BaseGate;
        return GetGatePoints(baseGate, calcGate, out _);
    }


    private decimal? GetGatePoints(int? baseGate, int? calcGate, out bool hasGateError)
    {
        hasGateError = false;

        if (calcGate is null || baseGate is null)
            return null;

        if (Model.Competitor.Class?.Hill is not { } hill)
            return null;

        decimal? delta;

        // In gate-factor mode the delta is the factor times (base - calc). With base 10, calc 12
        // and factor 7.2 it is 7.2 * (10 - 12) = -14.4, so a higher gate costs points and a lower
        // gate with a positive factor adds them.
        if (!Competition.ActualDistanceGates)
        {
            var gateFactor = hill.GateFactor;
            var gateDiff = baseGate - calcGate;
            delta = gateFactor * gateDiff;
        }
        else
        {
            // Distance-gate mode instead takes the hill's stored distance for each gate, divides
            // their difference by 100 and multiplies it by GateDistanceFactor.
            var gateDistanceFactor = hill.GateDistanceFactor;
            var positiveCalcDist = hill.GetGateDistance(baseGate.Value);
            var negativeCalcDist = hill.GetGateDistance(calcGate.Value);
            var gateDist = (decimal?)(positiveCalcDist - negativeCalcDist) / 100;
            delta = gateDistanceFactor * gateDist;
        }

        // A null delta means a required hill value was null, which is reported as a gate error
        // rather than as zero points.
        hasGateError = delta is null;

        return delta.Round(1);
    }

    /// <summary>
    /// A gate lowered below the base or jury gate keeps its bonus only if the jump reaches the jury
    /// distance. When the jump is known to fall short, or the failure is forced, the jury gate is
    /// used instead and the bonus is lost. For example, gate 8, jury gate 10, distance 110 and jury
    /// distance 115 give calc gate 10. A null answer from IsAboveJuryDistance is not a failure.
    /// OverrideGate takes priority, yet failedJuryDistance is still reported.
    /// </summary>
    private int? GetCalcGate(bool forceFailJuryDistance, out bool failedJuryDistance)
    {
        var gate = Model.Gate;
        var juryGate = Model.BaseOrJuryGate;

        failedJuryDistance = gate < juryGate && gate is not null && juryGate is not null &&
                             (forceFailJuryDistance || IsAboveJuryDistance(Model.Distance) == false);

        if (Model.OverrideGate is not null)
            return Model.OverrideGate;

        return failedJuryDistance ? Model.BaseOrJuryGate : Model.Gate;
    }

    private decimal? GetWindPoints()
    {
        // Wrapper that stores the error flag; the overload below is also used with the current
        // wind for the to-beat estimate.
        var points = GetWindPoints(Model.Wind, out var hasWindError);
        HasWindError = hasWindError;
        return points;
    }

    private decimal? GetWindPoints(decimal? wind, out bool hasWindError)
    {
        hasWindError = false;

        if (Model.Competitor.Class?.Hill is not { } hill) return null;

        // Wind compensation needs both the class round and the global options to enable it;
        // otherwise the result is null and no error is raised.
        if (Model.ClassRound?.EnableWind != true || !CompetitionOptions.Instance.EnableWind) return null;

        // Both factors are required because the sign of the wind picks which one applies.
        if (hill.HeadFactor is null || hill.TailFactor is null)
        {
            hasWindError = true;
            return null;
        }

        // Wind is negated, so a positive wind costs points and a negative wind adds them. Wind 0.5
        // with head factor 10 gives -5, and wind -0.5 with tail factor 12 gives 6. Zero wind takes
        // the tail branch and gives 0, and a null wind propagates to null.
        var windToCount = wind is null ? null : wind * -1;
        return wind is > decimal.Zero
            ? windToCount * hill.HeadFactor
            : windToCount * hill.TailFactor;
    }

    /// <summary>
    /// Scores style marks by judge count: one judge's mark is tripled, three judges are summed, and
    /// five judges are summed minus the highest and lowest. Any other count, or a missing or
    /// rejected mark, gives null. Five marks 17, 17.5, 18, 18 and 19 give 89.5 - 19 - 17 = 53.5.
    /// </summary>
    private decimal? GetStylePoints()
    {
        const int singleJudgeFactor = 3;

        if (!Model.Round.ActualStyleEnabled)
            return null;

        var judgeA = ClampStyle(Model.StyleA);
        var judgeB = ClampStyle(Model.StyleB);
        var judgeC = ClampStyle(Model.StyleC);
        var judgeD = ClampStyle(Model.StyleD);
        var judgeE = ClampStyle(Model.StyleE);

        if (Model.Competitor.CanCalculate)
            switch (Model.HillInfo.NumJudges)
            {
                case 1:
                    return judgeA * singleJudgeFactor;

                case 3 when judgeA is not null && judgeB is not null && judgeC is not null:
                    return judgeA + judgeB + judgeC;

                // This case applies only when all five marks passed ClampStyle, so Sum, Max and
                // Min never see a defaulted zero.
                case 5 when new[] { judgeA, judgeB, judgeC, judgeD, judgeE }.All(x => x.HasValue):

                    var list = new[] { judgeA, judgeB, judgeC, judgeD, judgeE };
                    return
                        list.Sum(x => x.GetValueOrDefault()) -
                        list.Max(x => x.GetValueOrDefault()) -
                        list.Min(x => x.GetValueOrDefault());
            }

        return null;
    }

    /// <summary>
    /// LandingValue is a 1-based index into the configured landing points, so value 2 picks
    /// list[1]. Zero, negative or out-of-range values give null.
    /// </summary>
    private decimal? GetLandingPoints()
    {
        if (!Model.Round.ActualStyleEnabled)
            return null;

        var list = CompetitionOptions.Instance.LandingPoints;
        var val = Model.LandingValue;
        if (val > 0 && val <= list.Length)
            return list[val - 1];
        return null;
    }


    /// <summary>
    /// Null only when every component is null; otherwise missing parts count as zero. The total is
    /// floored at zero unless negative points are allowed, so distance 20 plus wind -25 becomes 0
    /// rather than -5.
    /// </summary>
    private decimal? GetTotalPoints()
    {
        if (PointsDistance is not null ||
            PointsStyle is not null ||
            PointsGate is not null ||
            PointsLanding is not null ||
            PointsWind is not null)
        {
            var dist = PointsDistance ?? decimal.Zero;
            var gate = PointsGate ?? decimal.Zero;
            var style = PointsStyle ?? decimal.Zero;
            var landing = PointsLanding ?? decimal.Zero;
            var wind = PointsWind ?? decimal.Zero;
            var t = dist + gate + style + landing + wind;

            if (CompetitionOptions.Instance.AllowNegativePoints)
                return t;

            return Math.Max(decimal.Zero, t);
        }

        return null;
    }

    /// <summary>
    /// Accepts only whole or half marks: 17.5 * 2 = 35 leaves no remainder and is kept, while 17.3
    /// * 2 = 34.6 is rejected as null. Accepted marks are clamped to 0..20, so 21 becomes 20 and -1
    /// becomes 0.
    /// </summary>
    private decimal? ClampStyle(decimal? style)
    {
        const int marksDigits = 2;
        const int marksPrecision = 1;

        if (style is null)
            return null;

        if (style * marksDigits % marksPrecision == decimal.Zero)
            return Math.Min(20, Math.Max(decimal.Zero, style.Value));

        return null;
    }

    /// <summary>
    /// Caches the individual leader and second-place points before recomputing; team values cached
    /// earlier are kept.
    /// </summary>
    public void UpdateToBeat(decimal? leaderPoints, decimal? secondPoints)
    {
        _prevLeaderPoints = leaderPoints;
        _prevSecondPoints = secondPoints;
        UpdateToBeat();
    }

    public void UpdateTeamsToBeat(decimal? leaderPoints, decimal? secondPoints, decimal? teamPoints)
    {
        _prevTeamLeaderPoints = leaderPoints;
        _prevTeamSecondPoints = secondPoints;
        _prevTeamPoints = teamPoints;
        UpdateToBeat();
    }

    /// <summary>
    /// In team mode it compares the cached team points with the team leader and second, and a
    /// competitor without a jumping team gets no target. In individual mode it compares TotalPoints
    /// with the individual leader and second.
    /// </summary>
    public void UpdateToBeat()
    {
        if (Model.Competitor.Competition.EnableTeams)
        {
            if (Model.Competitor.JumpingTeam is null)
            {
                ToBeat = null;
                return;
            }

            UpdateToBeat(_prevTeamPoints, _prevTeamLeaderPoints, _prevTeamSecondPoints);
        }
        else
            UpdateToBeat(TotalPoints, _prevLeaderPoints, _prevSecondPoints);
    }

    /// <summary>
    /// ownPoints is the total before this jump: a total of 250 with Points 130 leaves 120, and a
    /// null total gives 0. When the compared points equal the leader's, the target becomes the
    /// second-place points.
    /// </summary>
    private void UpdateToBeat(decimal? points, decimal? leaderPoints, decimal? secondPoints)
    {
        var ownPoints = points - (Points ?? decimal.Zero) ?? decimal.Zero;
        if (leaderPoints == points)
            ToBeat = ToBeatFunction(secondPoints, ownPoints);
        else
            ToBeat = ToBeatFunction(leaderPoints, ownPoints);
    }

    /// <summary>
    /// First estimates the distance with normal gate points. If that distance would lose a
    /// lowered-gate bonus, it estimates again without the bonus. If that bonus-free distance
    /// reaches the jury distance, the jury distance itself is returned, since jumping that far
    /// keeps the bonus. Returns null with no target, no hill or an unranked class.
    /// </summary>
    private decimal? ToBeatFunction(decimal? leaderPoints, decimal ownPoints)
    {
        decimal? distance;
        if (leaderPoints is null or 0 ||
            Model.Competitor.Class?.Hill is not { } hill ||
            !Model.Competitor.Class.ActualRanked)
        {
            return null;
        }

        distance = ToBeatFunctionInner(leaderPoints, ownPoints, false);

        var calcGate = Model.Gate;
        var juryGate = Model.BaseOrJuryGate;

        var failedJuryDistance = calcGate < juryGate && calcGate is not null && juryGate is not null &&
                                 IsAboveJuryDistance(distance) == false;

        if (!failedJuryDistance)
            return distance;

        distance = ToBeatFunctionInner(leaderPoints, ownPoints, true);

        // A null check result, for example from a null recomputed distance, also returns the jury
        // distance.
        if (IsAboveJuryDistance(distance) != false)
            return Model.Competitor.Class.Hill.JuryDistance;

        return distance;
    }

    /// <summary>
    /// Solves the points formula for distance using the current wind from the options, the standard
    /// style score and the gate or pending-gate points. With K-point 120, meter value 2, target
    /// minus own points 130, style 54, zero gate and wind, and K-point points 60, the result is 120
    /// + (130 - 54 - 60) / 2 = 128. A raw 128.3 rounds up to 128.5 via Ceiling(256.6) / 2.
    /// </summary>
    private decimal? ToBeatFunctionInner(decimal? leaderPoints, decimal ownPoints, bool forceFailJuryDistance)
    {
        decimal? wind;

        if (leaderPoints is null or decimal.Zero || Model.Competitor.Class?.Hill is not { } hill ||
            !Model.Competitor.Class.ActualRanked)
        {
            return null;
        }

        wind = CompetitionOptions.Instance.CurrentWind;

        var kPoint = hill.KPoint;
        var meterValue = hill.MeterValue;

        // Guards the division by the meter value below.
        if (meterValue == decimal.Zero)
            return null;

        var stylePoints = GetStandardStyle();
        var gatePoints = GetGatePointsOrPending(forceFailJuryDistance) ?? decimal.Zero;

        var windPoints = GetWindPoints(wind, out _) ?? decimal.Zero;

        var kPointPoints = DataHelpers.GetKpointPoints(kPoint);

        var minDist = kPoint + ((leaderPoints.Value - ownPoints - stylePoints - gatePoints - windPoints - kPointPoints) /
                              meterValue);

        // A non-positive required distance is reported as null.
        if (minDist <= decimal.Zero)
            return null;

        return Math.Ceiling(minDist * 2) / 2;
    }

    /// <summary>
    /// Returns three states: null when the Gate95 option is off, the distance is null or the hill
    /// has no jury distance, and otherwise whether the distance reaches the jury distance. Callers
    /// treat null differently from false.
    /// </summary>
    private bool? IsAboveJuryDistance(decimal? distance)
    {
        if (!Competition.ActualUseGate95 || distance is null)
            return null;

        var jDist = Model.Competitor.Class?.Hill?.JuryDistance;
        if (jDist is null)
            return null;

        return distance >= jDist;
    }

    /// <summary>
    /// Assumed style score for the estimate: 0 when style is disabled or the hill has zero judges,
    /// otherwise 54. A hill missing from HillsInfo is treated as having five judges.
    /// </summary>
    private decimal GetStandardStyle()
    {
        if (!Model.Round.ActualStyleEnabled)
            return 0;

        var hill = Model.Competitor.Class?.Hill;
        var numJudges = Model.Competitor.Competition.HillsInfo.FirstOrDefault(x => x.Hill == hill)?.NumJudges ?? 5;

        return numJudges == 0 ? 0 : 54;
    }
}
