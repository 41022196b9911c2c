/*
 * Mapped to the Competitors table, this entity ties a person record (DataCompetitor) to a
 * Competition, up to two Classes and an optional JumpingTeam, and holds the jumps, laps and
 * cross-country results. Each stored property's setter returns early when the value is unchanged.
 * Otherwise it stores the value and raises change notifications for itself and for every computed
 * property that reads it, so bound views refresh derived values too. The [NotMapped] computed
 * properties read through Competition, which must be assigned before they are used. CcClass, or
 * the team's TeamClass in combined-team mode, supplies the cross-country distance, point factor,
 * start time and waves.
 */
using System.ComponentModel.DataAnnotations.Schema;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelreLin.Lib;
using TimeExtensions = SelreLin.Lib.Extensions.TimeExtensions;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("Competitors")]
public class Competitor : EntityBase
{
    /// <summary>
    /// Readonly backing field; it can only be written through the init accessor below, so
    /// forejumper status is fixed once the object is initialized.
    /// </summary>
    private readonly bool _isForejumper;

    /// <summary>
    /// Not stored in the table; it only changes what DisplayBib returns.
    /// </summary>
    [NotMapped]
    public bool IsForejumper
    {
        get => _isForejumper;
        init
        {
            // Initializing with false matches the default field value and returns here, so no
            // notification is raised.
            if (_isForejumper == value)
                return;

            _isForejumper = value;
            OnPropertyChanged(nameof(DisplayBib));
            OnPropertyChanged(nameof(IsForejumper));
        }
    }

    /// <summary>
    /// Starts both collections as empty sets, so Jumps and Laps are non-null for new instances;
    /// LapsOrdered depends on Laps being non-null.
    /// </summary>
    public Competitor()
    {
        Jumps = new HashSet<Jump>();
        Laps = new HashSet<Lap>();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the collections exist before
    /// DataCompetitor is assigned.
    /// </summary>
    public Competitor(DataCompetitor dataCompetitor) : this()
    {
        DataCompetitor = dataCompetitor;
    }

    /// <summary>
    /// Every argument is assigned through its property setter, so change notifications fire during
    /// construction. Competition is assigned first. Null or default optional arguments hit the
    /// setters' unchanged-value check and raise nothing.
    /// </summary>
    public Competitor(Competition competition, DataCompetitor dataCompetitor, bool combined,
        string? combinedTag = null, string? combinedTagSecondary = null, Class? cls = null, JumpingTeam? jumpingTeam = null, int? bib = null,
        bool lateEntry = false, bool hasLicense = false) : this()

    {
        Competition = competition;
        DataCompetitor = dataCompetitor;
        Combined = combined;
        Class = cls;
        JumpingTeam = jumpingTeam;
        Bib = bib;
        LateEntry = lateEntry;
        HasLicense = hasLicense;
        CombinedTag = combinedTag;
        CombinedTagSecondary = combinedTagSecondary;
    }

    private int? _bib;

    public int? Bib
    {
        get => _bib;
        set
        {
            if (_bib == value)
                return;

            _bib = value;
            // ConditionalBib returns Bib whenever the competition has no cross-country finish, so
            // it must be re-announced here.
            OnPropertyChanged(nameof(ConditionalBib));
            OnPropertyChanged(nameof(DisplayBib));
            OnPropertyChanged(nameof(Bib));
        }
    }

    private bool _lateEntry;

    public bool LateEntry
    {
        get => _lateEntry;
        set
        {
            if (_lateEntry == value)
                return;

            _lateEntry = value;
            OnPropertyChanged(nameof(LateEntry));
        }
    }

    private bool _hasLicense;

    public bool HasLicense
    {
        get => _hasLicense;
        set
        {
            if (_hasLicense == value)
                return;

            _hasLicense = value;
            OnPropertyChanged(nameof(HasLicense));
        }
    }

    private bool _combined;

    public bool Combined
    {
        get => _combined;
        set
        {
            if (_combined == value)
                return;

            _combined = value;
            // Combined feeds CcClass only in the Combined competition type path, but all
            // class-derived values are re-announced because any of them may change.
            OnPropertyChanged(nameof(CcClass));
            OnPropertyChanged(nameof(IsCombinedCompetitor));
            OnPropertyChanged(nameof(ClassDistance));
            OnPropertyChanged(nameof(ClassPointFactor));
            OnPropertyChanged(nameof(ClassStartTime));
            OnPropertyChanged(nameof(ClassWave1));
            OnPropertyChanged(nameof(ClassWaveTime1));
            OnPropertyChanged(nameof(ClassWave2));
            OnPropertyChanged(nameof(ClassWaveTime2));
            OnPropertyChanged(nameof(Combined));
        }
    }
    private int? _combinedBib;

    public int? CombinedBib
    {
        get => _combinedBib;
        set
        {
            if (_combinedBib == value)
                return;

            _combinedBib = value;
            // ConditionalBib returns CombinedBib when Competition.CrossCountryFinish is set.
            OnPropertyChanged(nameof(ConditionalBib));
            OnPropertyChanged(nameof(CombinedDisplayBib));
            OnPropertyChanged(nameof(CombinedBib));
        }
    }

    private StatusFlag _combinedStatus;

    public StatusFlag CombinedStatus
    {
        get => _combinedStatus;
        set
        {
            if (_combinedStatus == value)
                return;

            _combinedStatus = value;
            OnPropertyChanged(nameof(CombinedStatus));
        }
    }

    private string? _combinedReason;

    public string? CombinedReason
    {
        get => _combinedReason;
        set
        {
            // Ordinal comparison: values that differ only in letter case count as a change and are
            // stored.
            if (string.Equals(_combinedReason, value, StringComparison.Ordinal))
                return;

            _combinedReason = value;
            OnPropertyChanged(nameof(CombinedReason));
        }
    }

    private string? _combinedTag;

    public string? CombinedTag
    {
        get => _combinedTag;
        set
        {
            if (string.Equals(_combinedTag, value, StringComparison.Ordinal))
                return;

            _combinedTag = value;
            // ActualCombinedTag uses this value unless it is null or empty, in which case it falls
            // back to the DataCompetitor's tag.
            OnPropertyChanged(nameof(ActualCombinedTag));
            OnPropertyChanged(nameof(CombinedTag));
        }
    }

    private string? _combinedTagSecondary;

    public string? CombinedTagSecondary
    {
        get => _combinedTagSecondary;
        set
        {
            if (string.Equals(_combinedTagSecondary, value, StringComparison.Ordinal))
                return;

            _combinedTagSecondary = value;
            OnPropertyChanged(nameof(CombinedTagSecondary));
        }
    }

    private int? _combinedGate;

    public int? CombinedGate
    {
        get => _combinedGate;
        set
        {
            if (_combinedGate == value)
                return;

            _combinedGate = value;
            OnPropertyChanged(nameof(CombinedGate));
        }
    }

    private int? _lapsBib;

    public int? LapsBib
    {
        get => _lapsBib;
        set
        {
            if (_lapsBib == value)
                return;

            _lapsBib = value;
            OnPropertyChanged(nameof(LapsBib));
        }
    }

    private TimeOnly? _combinedStartTime;

    public TimeOnly? CombinedStartTime
    {
        get => _combinedStartTime;
        set
        {
            if (_combinedStartTime == value)
                return;

            _combinedStartTime = value;
            OnPropertyChanged(nameof(CombinedStartTime));
        }
    }

    private TimeOnly? _combinedFinishTime;

    public TimeOnly? CombinedFinishTime
    {
        get => _combinedFinishTime;
        set
        {
            if (_combinedFinishTime == value)
                return;

            _combinedFinishTime = value;
            OnPropertyChanged(nameof(CombinedFinishTime));
        }
    }

    private int? _customRunTime;

    /// <summary>
    /// Stored as whole milliseconds; ConvertedCustomRunTime exposes the same value as a TimeSpan.
    /// </summary>
    public int? CustomRunTime
    {
        get => _customRunTime;
        set
        {
            if (_customRunTime == value)
                return;

            _customRunTime = value;
            OnPropertyChanged(nameof(ConvertedCustomRunTime));
            OnPropertyChanged(nameof(CustomRunTime));
        }
    }

    private int? _photoFinishOrder;

    public int? PhotoFinishOrder
    {
        get => _photoFinishOrder;
        set
        {
            if (_photoFinishOrder == value)
                return;

            _photoFinishOrder = value;
            OnPropertyChanged(nameof(PhotoFinishOrder));
        }
    }

    private decimal? _jumpingPointsOverride;

    public decimal? JumpingPointsOverride
    {
        get => _jumpingPointsOverride;
        set
        {
            // The equality check uses the raw incoming value, while the stored value is the result
            // of Truncate(1), so the check and the stored value can differ.
            if (_jumpingPointsOverride == value)
                return;

            _jumpingPointsOverride = value.Truncate(1);
            OnPropertyChanged(nameof(JumpingPointsOverride));
        }
    }

    [NotMapped]
    public TimeSpan? ConvertedCustomRunTime
    {
        // Example: a stored 1500 becomes a TimeSpan of 1.5 seconds; null stays null.
        get => CustomRunTime.HasValue ? TimeSpan.FromMilliseconds(CustomRunTime.Value) : null;
        set
        {
            if (ConvertedCustomRunTime == value)
                return;

            // The double-to-int cast drops fractional milliseconds, e.g. 0.0015 s gives
            // TotalMilliseconds 1.5 and stores 1. Setting null clears CustomRunTime.
            CustomRunTime = (int?)value?.TotalMilliseconds;
            OnPropertyChanged(nameof(ConvertedCustomRunTime));
        }
    }

    [NotMapped]
    public bool CanCalculate => Class is { Hill: not null };

    [NotMapped]
    public int? ConditionalBib => Competition.CrossCountryFinish ? CombinedBib : Bib;

    [NotMapped]
    public int? GroupBib => Class?.GroupBib;

    /// <summary>
    /// Uses the second class's group bib when Class2 is set, falling back to Class.
    /// </summary>
    [NotMapped]
    public int? CombinedGroupBib => (Class2 ?? Class)?.GroupBib;

    [NotMapped]
    public bool IsCombinedCompetitor => CcClass != null;

    [NotMapped]
    public Class? CcClass
    {
        // The checks run in order and the first match wins. With ActualUseCcClasses on, Class2 is
        // returned even when it is null. Otherwise a Combined-type competition returns Class if
        // this competitor is flagged Combined or the competition marks all competitors combined.
        // Any other case returns null, which makes IsCombinedCompetitor false.
        get
        {
            if (Competition.ActualUseCcClasses)
                return Class2;

            if (Competition.Type == CompetitionType.Combined && (Combined || Competition.AllCompetitorsCombined))
                return Class;

            return null;
        }
    }

    [NotMapped]
    public HillInfo? HillInfo => Competition.HillsInfo.FirstOrDefault(x => x.Hill == Class?.Hill);

    [NotMapped]
    public string? DisplayBib
    {
        get
        {
            // Forejumpers always show "0", whatever Bib or team mode says.
            if (IsForejumper)
                return "0";

            // In team mode the text is built from the team's bib and the class group bib;
            // otherwise it is the plain bib number, or null when Bib is unset.
            return Competition.EnableTeams 
                ? DataHelpers.FormatTeamBib(JumpingTeam?.Bib, GroupBib) 
                : Bib?.ToString();
        }
    }

    [NotMapped]
    public string? CombinedDisplayBib => Competition.EnableTeams 
        ? DataHelpers.FormatTeamBib(JumpingTeam?.CombinedBib, CombinedGroupBib) 
        : CombinedBib?.ToString();

    [NotMapped]
    public decimal? ClassDistance => Competition.EnableCombinedTeams 
        ? JumpingTeam?.TeamClass?.ActualDistance 
        : CcClass?.ActualDistance;

    [NotMapped]
    public decimal? ClassPointFactor => Competition.EnableCombinedTeams 
        ? JumpingTeam?.TeamClass?.CombinedPointFactor 
        : CcClass?.ActualPointFactor;

    [NotMapped]
    public TimeOnly? ClassStartTime => Competition.EnableCombinedTeams 
        ? JumpingTeam?.TeamClass?.CombinedStartTime 
        : CcClass?.ActualStartTime;

    [NotMapped]
    public int? ClassWave1 => Competition.EnableCombinedTeams 
        ? JumpingTeam?.TeamClass?.CombinedWave1 
        : CcClass?.ActualWave1;

    [NotMapped]
    public int? ClassWave2 => Competition.EnableCombinedTeams 
        ? JumpingTeam?.TeamClass?.CombinedWave2 
        : CcClass?.ActualWave2;

    [NotMapped]
    public TimeSpan? ClassWaveTime1 => ClassWave1.SecondsToTimeSpan();

    [NotMapped]
    public TimeSpan? ClassWaveTime2 => ClassWave2.SecondsToTimeSpan();

    /// <summary>
    /// Empty and null local tags are treated alike, so setting CombinedTag to "" restores the
    /// DataCompetitor's tag.
    /// </summary>
    [NotMapped]
    public string? ActualCombinedTag => !string.IsNullOrEmpty(CombinedTag) ? CombinedTag : DataCompetitor?.CombinedTag;

    private int? _dataCompetitorId;

    [ForeignKey("DataCompetitor")]
    public int? DataCompetitorId
    {
        get => _dataCompetitorId;
        set
        {
            if (_dataCompetitorId == value)
                return;

            _dataCompetitorId = value;
            OnPropertyChanged(nameof(DataCompetitorId));
        }
    }

    private DataCompetitor? _dataCompetitor;

    /// <summary>
    /// XmlIgnore keeps navigation objects out of XML serialization, so in XML only the
    /// DataCompetitorId key carries this link.
    /// </summary>
    [XmlIgnore]
    public virtual DataCompetitor? DataCompetitor
    {
        get => _dataCompetitor;
        set
        {
            // Equals uses the referenced type's equality, so assigning an equal instance raises no
            // notifications.
            if (Equals(_dataCompetitor, value))
                return;

            _dataCompetitor = value;
            OnPropertyChanged(nameof(ActualCombinedTag));
            OnPropertyChanged(nameof(DataCompetitor));
        }
    }

    private int _competitionId;

    [ForeignKey("Competition")]
    public int CompetitionId
    {
        get => _competitionId;
        set
        {
            if (_competitionId == value)
                return;

            _competitionId = value;
            OnPropertyChanged(nameof(CompetitionId));
        }
    }

    private Competition? _competition;

    [XmlIgnore]
    public virtual Competition Competition
    {
        // The null-forgiving operator hides an unset field: this returns null despite the
        // non-nullable type, and the computed properties that dereference it then throw
        // NullReferenceException.
        get => _competition!;
        set
        {
            if (Equals(_competition, value))
                return;

            // Every computed property that reads Competition settings is re-announced, because
            // switching competitions can change bib display, class selection and hill info.
            _competition = value;
            OnPropertyChanged(nameof(ConditionalBib));
            OnPropertyChanged(nameof(CcClass));
            OnPropertyChanged(nameof(IsCombinedCompetitor));
            OnPropertyChanged(nameof(ClassDistance));
            OnPropertyChanged(nameof(ClassPointFactor));
            OnPropertyChanged(nameof(ClassStartTime));
            OnPropertyChanged(nameof(ClassWave1));
            OnPropertyChanged(nameof(ClassWaveTime1));
            OnPropertyChanged(nameof(ClassWave2));
            OnPropertyChanged(nameof(ClassWaveTime2));
            OnPropertyChanged(nameof(HillInfo));
            OnPropertyChanged(nameof(DisplayBib));
            OnPropertyChanged(nameof(CombinedDisplayBib));
            OnPropertyChanged(nameof(Competition));
        }
    }

    private int? _classId;

    [ForeignKey("Class")]
    public int? ClassId
    {
        get => _classId;
        set
        {
            // Changing only the key raises no notifications for the class-derived values; those
            // refresh when the Class navigation property is set.
            if (_classId == value)
                return;

            _classId = value;
            OnPropertyChanged(nameof(ClassId));
        }
    }

    private Class? _class;

    [XmlIgnore]
    public virtual Class? Class
    {
        get => _class;
        set
        {
            if (Equals(_class, value))
                return;

            _class = value;
            // Class feeds nearly every computed property, including the hill lookup, the group
            // bibs and the CcClass fallback path.
            OnPropertyChanged(nameof(CanCalculate));
            OnPropertyChanged(nameof(GroupBib));
            OnPropertyChanged(nameof(DisplayBib));
            OnPropertyChanged(nameof(CombinedGroupBib));
            OnPropertyChanged(nameof(CombinedDisplayBib));
            OnPropertyChanged(nameof(CcClass));
            OnPropertyChanged(nameof(IsCombinedCompetitor));
            OnPropertyChanged(nameof(ClassDistance));
            OnPropertyChanged(nameof(ClassPointFactor));
            OnPropertyChanged(nameof(ClassStartTime));
            OnPropertyChanged(nameof(ClassWave1));
            OnPropertyChanged(nameof(ClassWaveTime1));
            OnPropertyChanged(nameof(ClassWave2));
            OnPropertyChanged(nameof(ClassWaveTime2));
            OnPropertyChanged(nameof(HillInfo));
            OnPropertyChanged(nameof(Class));
        }
    }

    private int? _class2Id;

    [ForeignKey("Class2")]
    public int? Class2Id
    {
        get => _class2Id;
        set
        {
            if (_class2Id == value)
                return;

            _class2Id = value;
            OnPropertyChanged(nameof(Class2Id));
        }
    }

    private Class? _class2;

    [XmlIgnore]
    public virtual Class? Class2
    {
        get => _class2;
        set
        {
            if (Equals(_class2, value))
                return;

            _class2 = value;
            // Class2 does not affect DisplayBib, GroupBib, CanCalculate or HillInfo, which read
            // only Class, so those are not re-announced.
            OnPropertyChanged(nameof(CombinedGroupBib));
            OnPropertyChanged(nameof(CombinedDisplayBib));
            OnPropertyChanged(nameof(CcClass));
            OnPropertyChanged(nameof(IsCombinedCompetitor));
            OnPropertyChanged(nameof(ClassDistance));
            OnPropertyChanged(nameof(ClassPointFactor));
            OnPropertyChanged(nameof(ClassStartTime));
            OnPropertyChanged(nameof(ClassWave1));
            OnPropertyChanged(nameof(ClassWaveTime1));
            OnPropertyChanged(nameof(ClassWave2));
            OnPropertyChanged(nameof(ClassWaveTime2));
            OnPropertyChanged(nameof(Class2));
        }
    }

    private int? _jumpingTeamId;

    [ForeignKey("JumpingTeam")]
    public int? JumpingTeamId
    {
        get => _jumpingTeamId;
        set
        {
            if (_jumpingTeamId == value)
                return;

            _jumpingTeamId = value;
            OnPropertyChanged(nameof(JumpingTeamId));
        }
    }

    private JumpingTeam? _jumpingTeam;

    [XmlIgnore]
    public virtual JumpingTeam? JumpingTeam
    {
        get => _jumpingTeam;
        set
        {
            if (Equals(_jumpingTeam, value))
                return;

            _jumpingTeam = value;
            // The team supplies the team-mode bibs and, in combined-team mode, the TeamClass
            // values, so those are re-announced.
            OnPropertyChanged(nameof(DisplayBib));
            OnPropertyChanged(nameof(CombinedDisplayBib));
            OnPropertyChanged(nameof(ClassDistance));
            OnPropertyChanged(nameof(ClassPointFactor));
            OnPropertyChanged(nameof(ClassStartTime));
            OnPropertyChanged(nameof(ClassWave1));
            OnPropertyChanged(nameof(ClassWaveTime1));
            OnPropertyChanged(nameof(ClassWave2));
            OnPropertyChanged(nameof(ClassWaveTime2));
            OnPropertyChanged(nameof(JumpingTeam));
        }
    }

    private ICollection<Jump>? _jumps;

    [XmlIgnore]
    public virtual ICollection<Jump>? Jumps
    {
        get => _jumps;
        set
        {
            if (Equals(_jumps, value))
                return;

            _jumps = value;
            OnPropertyChanged(nameof(Jumps));
        }
    }

    private ICollection<Lap>? _laps;

    [XmlIgnore]
    public virtual ICollection<Lap>? Laps
    {
        get => _laps;
        set
        {
            if (Equals(_laps, value))
                return;

            _laps = value;
            // LapsOrdered is derived from Laps and is re-announced when the collection instance is
            // replaced. Adding to or removing from the existing collection does not notify.
            OnPropertyChanged(nameof(LapsOrdered));
            OnPropertyChanged(nameof(Laps));
        }
    }

    [NotMapped]
    public IEnumerable<Lap> LapsOrdered => Laps!.OrderBy(x => x.OrderIndex);

    public bool HasCombinedFlag()
    {
        // Delegates to IsAnyFlag on CombinedStatus; HasCompletedCrossCountry relies on this.
        return CombinedStatus.IsAnyFlag();
    }

    public bool HasCompletedCrossCountry()
    {
        // Either a recorded finish time or any combined status flag counts as completed, so a
        // flagged competitor without a finish time is treated as done.
        return CombinedFinishTime.HasValue || HasCombinedFlag();
    }
}
