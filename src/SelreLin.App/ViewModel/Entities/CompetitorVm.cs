/*
 * Wraps one competitor entity and its computed results for data binding, exposing entry data,
 * cross-country timing and rankings as properties whose DependsOn attributes name the model paths
 * they read. PreInit subscribes to the shared state's round, lap and jump events and builds the
 * filtered jump list; Dispose undoes both, so the two must pair. The current jump and lap are
 * looked up lazily from the state's current indices and refreshed when those events fire. Edits
 * that affect results (status, photo-finish order, points override, start, finish and run times)
 * trigger a class-wide recompute followed by a save, while plain fields write straight to the
 * model without either.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities;

/// <summary>
/// Model and Computed come from the base class; State may be null, in which case no events are
/// wired and no jump list exists.
/// </summary>
[Serializable]
public class CompetitorVm : StateEntityViewModel<Competitor, CompetitorComputed>
{
    /// <summary>
    /// Created in PreInit only when State is set, and disposed and cleared again in Dispose.
    /// </summary>
    private FilteredObservableCollection<JumpVm>? _jumps;
    private bool _isCurrent;
    /// <summary>
    /// Cached current jump; null means either not yet resolved or no jump in the current round, so
    /// the getter repeats the lookup on every read in the second case.
    /// </summary>
    private JumpVm? _currentJump;
    /// <summary>
    /// Cached current lap, following the same lazy rule as the current jump.
    /// </summary>
    private LapVm? _currentLap;

    /// <summary>
    /// Throws InvalidOperationException when State was null at PreInit or after Dispose has run.
    /// </summary>
    public FilteredObservableCollection<JumpVm> Jumps => _jumps ?? throw new InvalidOperationException();

    [DependsOn(nameof(Model.Class))]
    public object? ClassModel
    {
        get => Model.Class;
        set
        {
            // The class change is handed to the entity layer together with the new value only when
            // SafeSetOrClear returns true.
            if (SafeSetOrClear(value, x => x.Class))
                Repository.EntityLayer.ChangeCompetitorClass(Model, Model.Class);
        }
    }
    [DependsOn(nameof(Model.Class2))]
    public object? Class2Model
    {
        get => Model.Class2;
        set
        {
            if (SafeSetOrClear(value, x => x.Class2))
                Repository.EntityLayer.ChangeCompetitorClass2(Model, Model.Class2);
        }
    }
    [DependsOn(nameof(Model.JumpingTeam))]
    public object? JumpingTeamModel
    {
        get => Model.JumpingTeam;
        set
        {
            // Team assignment needs only a save, unlike the two class setters, which go through
            // their own entity-layer calls.
            if (SafeSetOrClear(value, x => x.JumpingTeam))
                Repository.EntityLayer.SaveChanges();
        }
    }

    public bool IsCurrent
    {
        get => _isCurrent;
        private set
        {
            // Raises PropertyChanged only on an actual change; the setter is private because the
            // value is derived in JumpChanged.
            if (value != _isCurrent)
            {
                _isCurrent = value;
                SetPropertyChanged();
            }
        }
    }
    public JumpVm? CurrentJump
    {
        get
        {
            if (_currentJump == null)
                UpdateCurrentRound();
            return _currentJump;
        }
        set
        {
            if (value != _currentJump)
            {
                _currentJump = value;
                SetPropertyChanged();
            }
        }
    }
    public LapVm? CurrentLap
    {
        get
        {
            if (_currentLap == null)
                UpdateCurrentLap();
            return _currentLap;
        }
        set
        {
            if (value != _currentLap)
            {
                _currentLap = value;
                SetPropertyChanged();
            }
        }
    }
    /// <summary>
    /// Exposed to bindings under the name Laps: index 2 returns the split time of the lap whose
    /// OrderIndex is 2, or null when no such lap exists.
    /// </summary>
    [IndexerName("Laps")]
    public TimeOnly? this[int index]
        => Model.Laps.FirstOrDefault(x => x.OrderIndex == index)?.SplitTime;

    /// <summary>
    /// All wiring is skipped without State, which leaves Jumps throwing. The jump list keeps the
    /// repository's jumps whose competitor Id matches this one and orders them by round index.
    /// </summary>
    protected override void PreInit()
    {
        if (State != null)
        {
            State.CurrentRoundChanged += RoundChanged;
            State.CurrentLapChanged += LapChanged;
            State.CurrentJumpChanged += JumpChanged;
            _jumps = new FilteredObservableCollection<JumpVm>(Repository.Jumps, x => x.Model.Competitor.Id == Id, x => x.Model.Round.OrderIndex);
        }
    }
    /// <summary>
    /// Unsubscribing stops the shared state from holding this view model through its handlers; the
    /// jump list is disposed before the base cleanup runs.
    /// </summary>
    public override void Dispose()
    {
        if (State != null)
        {
            State.CurrentRoundChanged -= RoundChanged;
            State.CurrentLapChanged -= LapChanged;
            State.CurrentJumpChanged -= JumpChanged;
            _jumps?.Dispose();
            _jumps = null;
        }
        base.Dispose();
    }

    /// <summary>
    /// Recomputes every competitor of this competitor's jumping class, then saves through the
    /// state's entity layer; without State the recompute still runs but nothing is saved.
    /// </summary>
    public void CalculateJumping()
    {
        Compute.RecomputeByClass(Model.Class, ComputeMode.Jumping);
        State?.EntityLayer.SaveChanges();
    }
    /// <summary>
    /// Uses the cross-country class, which may differ from Class, together with the CrossCountry
    /// mode.
    /// </summary>
    public void CalculateCombined()
    {
        Compute.RecomputeByClass(Model.CcClass, ComputeMode.CrossCountry);
        State?.EntityLayer.SaveChanges();
    }

    private void UpdateCurrentRound()
    {
        // When State or its current round is null this index is null, no round index equals it,
        // and CurrentJump becomes null.
        var currentOrderIndex = State?.CurrentRound?.OrderIndex;
        // FindVm maps the matched jump entity to its view model in the repository; assigning
        // through the property raises change notification.
        CurrentJump = Model.Jumps.FirstOrDefault(x => x.Round.OrderIndex == currentOrderIndex)?.FindVm<JumpVm>(Repository);
    }
    private void UpdateCurrentLap()
    {
        var currentLapIndex = State?.CurrentLapIndex;
        // Same pattern as the round lookup, keyed on the state's lap index instead.
        CurrentLap = Model.Laps.FirstOrDefault(x => x.OrderIndex == currentLapIndex)?.FindVm<LapVm>(Repository);
    }
    private void RoundChanged(object? sender, EventArgs e)
    {
        UpdateCurrentRound();
    }
    private void LapChanged(object? sender, EventArgs e)
    {
        UpdateCurrentLap();
    }
    private void JumpChanged(object? sender, JumpChangedEventArgs e)
    {
        // Compares entity instances, not Ids, so the flag is true only when the state's current
        // competitor is this very Model object; it is re-evaluated on jump changes only.
        IsCurrent = ReferenceEquals(State?.CurrentCompetitor, Model);
    }

    #region Data

    [DependsOn]
    public DataCompetitorVm? DataCompetitor => (Model.DataCompetitor)?.FindVm<DataCompetitorVm>(Repository);

    [DependsOn]
    public ClassVm? Class => (Model.Class)?.FindVm<ClassVm>(Repository);
    [DependsOn]
    public ClassVm? Class2 => (Model.Class2)?.FindVm<ClassVm>(Repository);
    [DependsOn("Class.Hill")]
    public HillVm? Hill => (Model.Class?.Hill)?.FindVm<HillVm>(Repository);
    [DependsOn]
    public JumpingTeamVm? JumpingTeam => (Model.JumpingTeam)?.FindVm<JumpingTeamVm>(Repository);

    [BibNumber(true)]
    [DependsOn]
    public int? Bib { get => Model.Bib; set => Model.Bib = value; }

    [DependsOn]
    public bool LateEntry { get => Model.LateEntry; set => Model.LateEntry = value; }

    [DependsOn]
    public bool HasLicense { get => Model.HasLicense; set => Model.HasLicense = value; }


    /// <summary>
    /// Formatting lives on the model; the listed paths (own bib, team bib, class group bib, the
    /// competition's team setting) are the inputs that refresh it.
    /// </summary>
    [DependsOn(DependsOnContext.ViewDisplayString, nameof(Bib), "JumpingTeam.Bib", "Class.GroupBib", "Model|Competition.EnableTeams")]
    public string DisplayBib => Model.DisplayBib;

    [DependsOn(DependsOnContext.ViewDisplayString, nameof(CombinedBib), "JumpingTeam.CombinedBib", "Class.GroupBib", "Class2.GroupBib", "Model|Competition.EnableTeams")]
    public string CombinedDisplayBib => Model.CombinedDisplayBib;

    /// <summary>
    /// With no data competitor this yields just the bib, and with an empty bib the Trim removes the
    /// leftover separator space.
    /// </summary>
    [DependsOn(DependsOnContext.ViewDisplayString, nameof(DisplayBib), "Model|DataCompetitor.Fullname")]
    public string DisplayName => $"{DisplayBib} {Model.DataCompetitor?.Fullname}".Trim();

    [DependsOn(DependsOnContext.ViewDisplayString, "Hill.Name")]
    public string HillName => Hill?.Name ?? string.Empty;

    [DependsOn(DependsOnContext.ViewDisplayString, "Class.DisplayName")]
    public string ClassName => Model.Class?.DisplayName ?? string.Empty;

    [DependsOn(DependsOnContext.ViewDisplayString, "Class2.DisplayName")]
    public string ClassName2 => Model.Class2?.DisplayName ?? string.Empty;

    [DependsOn(DependsOnContext.ViewDisplayString, "Model|Competition.ActualUseCcClasses", "Class.DisplayName", "Class2.DisplayName")]
    public string CcClassName => Model.CcClass?.DisplayName ?? string.Empty;

    [DependsOn(DependsOnContext.ViewDisplayString, "JumpingTeam.Name")]
    public string JumpingTeamName => Model.JumpingTeam?.Name ?? string.Empty;

    /// <summary>
    /// Read through the team view model, so it is empty when there is no team.
    /// </summary>
    [DependsOn(DependsOnContext.ViewDisplayString, "JumpingTeam.TeamClassName")]
    public string TeamClassName => JumpingTeam?.TeamClassName ?? string.Empty;

    #endregion

    #region Cross Country

    [DependsOn]
    public bool Combined { get => Model.Combined; set => Model.Combined = value; }

    [BibNumber(true)]
    [DependsOn]
    public int? CombinedBib { get => Model.CombinedBib; set => Model.CombinedBib = value; }

    [DependsOn]
    public StatusFlag CombinedStatus
    {
        get => Model.CombinedStatus;
        set
        {
            // Only a real change triggers the recompute and save, so rebinding the same status
            // does no work.
            if (value != Model.CombinedStatus)
            {
                Model.CombinedStatus = value;
                CalculateCombined();
            }
        }
    }

    [DependsOn]
    public string? CombinedReason { get => Model.CombinedReason; set => Model.CombinedReason = value; }

    [DependsOn]
    public string? CombinedTag { get => Model.CombinedTag; set => Model.CombinedTag = value; }

    [DependsOn]
    public string? CombinedTagSecondary { get => Model.CombinedTagSecondary; set => Model.CombinedTagSecondary = value; }

    [DependsOn]
    public int? CombinedGate
    {
        get => Model.CombinedGate;
        // The gate is kept within 1 to 3: 5 stores 3, 0 stores 1, and null clears it.
        set => Model.CombinedGate = value is { } x ? x.Clamp(1, 3) : null;
    }

    [DependsOn]
    public TimeOnly? CombinedStartTime
    {
        get => Model.CombinedStartTime;
        set => Model.CombinedStartTime = value;
    }

    [DependsOn]
    public TimeOnly? CombinedFinishTime
    {
        get => Model.CombinedFinishTime;
        set => Model.CombinedFinishTime = value;
    }

    [DependsOn]
    public int? PhotoFinishOrder
    {
        get => Model.PhotoFinishOrder;
        set
        {
            if (value != Model.PhotoFinishOrder)
            {
                Model.PhotoFinishOrder = value;
                CalculateCombined();
            }
        }
    }

    /// <summary>
    /// The override feeds the jumping computation, so it recomputes the jumping class rather than
    /// the cross-country one.
    /// </summary>
    [DependsOn]
    public decimal? JumpingPointsOverride
    {
        get => Model.JumpingPointsOverride;
        set
        {
            if (value != Model.JumpingPointsOverride)
            {
                Model.JumpingPointsOverride = value;
                CalculateJumping();
            }
        }
    }

    [DependsOn]
    public string? ActualCombinedTag => Model.ActualCombinedTag;

    /// <summary>
    /// Start offset from the class start as produced by SubtractNormalized; it refreshes on changes
    /// of either class start path or of this competitor's start time.
    /// </summary>
    [DependsOn(DependsOnContext.ViewDisplayString, "Class.CombinedStartTime", "Class.MasterClass.StartTime")]
    [DependsOn(nameof(CombinedStartTime))]
    public TimeSpan? ActualStartDiff => Model.CombinedStartTime.SubtractNormalized(Model.ClassStartTime, 1);

    /// <summary>
    /// True when a non-zero offset was computed and the actual one differs: computed 0:45 against
    /// actual 1:00 gives true, a zero computed offset always gives false, and a null computed
    /// offset gives true whenever the actual offset is set.
    /// </summary>
    [DependsOn(DependsOnContext.ViewDisplayString, nameof(ActualStartDiff))]
    [DependsOn(DependsOnContext.ViewBinding, nameof(ComputedStartDiff))]
    public bool IsWaveStart => Computed.ComputedStartDiff != TimeSpan.Zero && ActualStartDiff != Computed.ComputedStartDiff;

    [DependsOn(DependsOnContext.ViewDisplayString, nameof(ActualStartDiff))]
    public string? ActualStartDiffString => this.ActualStartDiff?.ToShortString();

    [DependsOn(DependsOnContext.ViewDisplayString, nameof(TotalTime))]
    public string? TotalTimeString => TotalTime?.ToShortString(true);

    [DependsOn(DependsOnContext.ViewDisplayString, nameof(TotalTimeBehind))]
    public string? TotalTimeBehindString => TotalTimeBehind?.ToShortString(true);

    [DependsOn(DependsOnContext.ViewDisplayString, nameof(KombiTime))]
    public string? KombiTimeString => KombiTime?.ToShortString(true);

    [TimeSpanString]
    [DependsOn(DependsOnContext.ViewDisplayString, nameof(RunTime))]
    public string? RunTimeString
    {
        // The custom TimeSpan format escapes its separators, as TimeSpan formatting requires, and
        // shows tenths of a second.
        get => _timeHelper.TrySetValue(RunTime, @"hh\:mm\:ss\.f");
        set
        {
            // Only input the helper accepts goes further. Clearing the run time also clears the
            // finish, directly when combined start/finish is enabled and otherwise through
            // FinishTimeString, before one recompute of the cross-country class.
            if (_timeHelper.SetInput(value, out TimeSpan? timeSpan))
            {
                RunTime = timeSpan;
                if (timeSpan == null)
                {
                    if (Model.Competition.EnableCombinedStartFinish)
                        CombinedFinishTime = null;
                    else
                        FinishTimeString = null;
                }

                CalculateCombined();
            }
        }
    }

    [TimeSpanString]
    [DependsOn(nameof(CombinedStartTime))]
    public string? StartTimeString
    {
        // Start times show whole seconds; finish times below add tenths.
        get => _startTimeHelper.TrySetValue(CombinedStartTime, "HH:mm:ss");
        set
        {
            if (_startTimeHelper.SetInput(value, out TimeOnly? time))
            {
                CombinedStartTime = time;
                CalculateCombined();
            }
        }
    }

    [TimeSpanString]
    [DependsOn(nameof(CombinedFinishTime))]
    public string? FinishTimeString
    {
        get => _finishTimeHelper.TrySetValue(CombinedFinishTime, "HH:mm:ss.f");
        set
        {
            if (_finishTimeHelper.SetInput(value, out TimeOnly? time))
            {
                CombinedFinishTime = time;
                // A cleared finish also clears the run time string before the recompute.
                if (CombinedFinishTime == null)
                    RunTimeString = null;

                CalculateCombined();
            }
        }
    }

    [DependsOn("DataCompetitor.CombinedTag")]
    public string? DataCompetitorCombinedTag => Model.DataCompetitor?.CombinedTag;

    [DependsOn("DataCompetitor.FISCode")]
    public int? FISCode => Model.DataCompetitor?.FISCode;

    [DependsOn("DataCompetitor.EwoxxCode")]
    public string? EwoxxCode => Model.DataCompetitor?.EwoxxCode;

    [DependsOn("DataCompetitor.Firstname")]
    public string? Firstname => Model.DataCompetitor?.Firstname;

    [DependsOn("DataCompetitor.Lastname")]
    public string? Lastname => Model.DataCompetitor?.Lastname;

    [DependsOn("DataCompetitor.Fullname")]
    public string? Fullname => Model.DataCompetitor?.Fullname ?? string.Empty;

    [DependsOn("DataCompetitor.FisFullname")]
    public string? FisFullname => Model.DataCompetitor?.FisFullname ?? string.Empty;

    [DependsOn("DataCompetitor.Birthdate")]
    public DateTime? Birthdate => Model.DataCompetitor?.Birthdate;

    [DependsOn("DataCompetitor.Club")]
    public string? Club => Model.DataCompetitor?.Club;

    [DependsOn("DataCompetitor.District")]
    public string? District => Model.DataCompetitor?.District;

    [DependsOn("DataCompetitor.Team")]
    public string? Team => Model.DataCompetitor?.Team;

    [DependsOn("DataCompetitor.Nation")]
    public string? Nation => Model.DataCompetitor?.Nation;

    [PositiveInt(true)]
    [DependsOn("DataCompetitor.Seed")]
    public int? Seed { get => Model.DataCompetitor?.Seed; set { if (Model.DataCompetitor != null) Model.DataCompetitor.Seed = value; } }

    #endregion

    #region Bindings

    /// <summary>
    /// Read-only pass-throughs to Computed, notified through view binding rather than through model
    /// paths.
    /// </summary>
    [DependsOn(DependsOnContext.ViewBinding)]
    public int SelectedOrder => Computed.SelectedOrder;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? SelectedRank => Computed.SelectedRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? SelectedPoints => Computed.SelectedPoints;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? SelectedPointsBehind => Computed.SelectedPointsBehind;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? JumpingOnlyPoints => Computed.JumpingOnlyPoints;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? JumpingOnlyRank => Computed.JumpingOnlyRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int CcOrder => Computed.CcOrder;
    [DependsOn(DependsOnContext.ViewBinding)]
    public bool PhotoFinish => Computed.PhotoFinish;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? CcTotalTimeRank => Computed.CcTotalTimeRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? CcTimeRank => Computed.CcTimeRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? CcStartRank => Computed.CcStartRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? CcLatestRank => Computed.CcLatestRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int? CcPointsRank => Computed.CcPointsRank;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? CcPoints => Computed.CcPoints;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? CcPointsBehind => Computed.CcPointsBehind;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? CcMasterPointsBehind => Computed.CcMasterPointsBehind;
    [DependsOn(DependsOnContext.ViewBinding)]
    public decimal? StartPoints => Computed.StartPoints;
    [DependsOn(DependsOnContext.ViewBinding)]
    public int BonusSeconds => Computed.BonusSeconds;
    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? ComputedStartDiff => Computed.ComputedStartDiff;
    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? ComputedMasterStartDiff => Computed.ComputedMasterStartDiff;
    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? TotalTime => Computed.TotalTime;
    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? TotalTimeBehind => Computed.TotalTimeBehind;
    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? KombiTime => Computed.KombiTime;

    [DependsOn(DependsOnContext.ViewBinding)]
    public TimeSpan? RunTime
    {
        get => Computed.RunTime;
        set
        {
            // Without combined start/finish the run time is stored as a custom value on the model.
            // With it, the finish is derived from start plus run: start 10:00:00 and run
            // 00:25:30.5 give finish 10:25:30.5, and TimeOnly.Add wraps past midnight, so 23:50
            // plus 0:20 gives 00:10.
            if (!Model.Competition.EnableCombinedStartFinish)
                Model.ConvertedCustomRunTime = value;
            else
            {
                // A null run or missing start leaves the finish untouched, so clearing the finish
                // is done by RunTimeString instead.
                if (value == null || CombinedStartTime == null)
                    return;

                CombinedFinishTime = CombinedStartTime.Value.Add(value.Value);
            }
        }
    }

    /// <summary>
    /// Formatted counterpart of ComputedStartDiff, null when no offset was computed.
    /// </summary>
    [DependsOn(DependsOnContext.ViewBinding, nameof(ComputedStartDiff))]
    public string? ComputedStartDiffString => Computed.ComputedStartDiff?.ToShortString();

    #endregion

    /// <summary>
    /// One helper per text property, so each keeps its own parsing and formatting state apart from
    /// the others.
    /// </summary>
    private readonly TimeStringHelper _timeHelper = new TimeStringHelper();
    private readonly TimeStringHelper _startTimeHelper = new TimeStringHelper();
    private readonly TimeStringHelper _finishTimeHelper = new TimeStringHelper();
}
