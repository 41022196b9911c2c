/*
 * Stores one lap row for a competitor, with split, start and finish times as TimeOnly values and a
 * custom run time in milliseconds. Setters raise change events only on real changes, and also
 * raise them for computed properties that depend on the changed field. Bib and GetLapInfo read
 * through the Competitor navigation, so both require Competitor to be set.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("Laps")]
public class Lap : EntityBase, IOrderable
{
    private int _orderIndex;
    private int? _gate;
    private int? _rank;
    private int? _heatGroup;
    private TimeOnly? _splitTime;
    private TimeOnly? _startTime;
    private TimeOnly? _finishTime;
    private int? _customRunTime;
    private int _competitorId;
    private Competitor _comp;
    public Lap()
    {
    }
    public Lap(Competitor competitor) : this()
    {
        Competitor = competitor;
    }
    /// <summary>
    /// Position of the lap in the sequence; GetLapInfo uses it to pick the matching lap definition
    /// of the competitor's class.
    /// </summary>
    public int OrderIndex
    {
        get => _orderIndex;
        set
        {
            if (_orderIndex == value) return;

            _orderIndex = value;
            OnPropertyChanged(nameof(OrderIndex));
        }
    }
    public int? Gate
    {
        get => _gate;
        set
        {
            if (Nullable.Equals(_gate, value)) return;

            _gate = value;
            OnPropertyChanged(nameof(Gate));
        }
    }
    public int? CustomRank
    {
        get => _rank;
        set
        {
            if (Nullable.Equals(_rank, value)) return;

            _rank = value;
            OnPropertyChanged(nameof(CustomRank));
        }
    }
    public int? HeatGroup
    {
        get => _heatGroup;
        set
        {
            if (Nullable.Equals(_heatGroup, value)) return;

            _heatGroup = value;
            OnPropertyChanged(nameof(HeatGroup));
        }
    }
    public TimeOnly? SplitTime
    {
        get => _splitTime;
        set
        {
            if (Nullable.Equals(_splitTime, value)) return;

            _splitTime = value;
            OnPropertyChanged(nameof(SplitTime));
        }
    }
    public TimeOnly? StartTime
    {
        get => _startTime;
        set
        {
            if (Nullable.Equals(_startTime, value)) return;

            _startTime = value;
            OnPropertyChanged(nameof(StartTime));
        }
    }
    public TimeOnly? FinishTime
    {
        get => _finishTime;
        set
        {
            if (Nullable.Equals(_finishTime, value)) return;

            _finishTime = value;
            OnPropertyChanged(nameof(FinishTime));
        }
    }
    public int? CustomRunTime
    {
        get => _customRunTime;
        set
        {
            if (Nullable.Equals(_customRunTime, value)) return;

            _customRunTime = value;
            // Also raises ConvertedCustomRunTime, because that property is computed from this
            // millisecond value.
            OnPropertyChanged(nameof(ConvertedCustomRunTime));
            OnPropertyChanged(nameof(CustomRunTime));
        }
    }
    /// <summary>
    /// Not stored on the lap: it reads and writes the competitor's LapsBib, so all laps of one
    /// competitor share a single bib value.
    /// </summary>
    [NotMapped]
    public int? Bib
    {
        get => Competitor.LapsBib;
        set
        {
            if (Nullable.Equals(Bib, value)) return;

            Competitor.LapsBib = value;
            OnPropertyChanged(nameof(Bib));
        }
    }
    [NotMapped]
    public TimeSpan? ConvertedCustomRunTime
    {
        // Null stays null; otherwise, for example, 90500 ms becomes 1:30.5.
        get =>
            CustomRunTime is { } ms
            ? TimeSpan.FromMilliseconds(ms)
            : null;
        set
        {
            if (Nullable.Equals(ConvertedCustomRunTime, value)) return;

            // Casting TotalMilliseconds to int drops any fractional millisecond; the CustomRunTime
            // setter then raises this property's change event as well.
            CustomRunTime = (int?)value?.TotalMilliseconds;
            OnPropertyChanged(nameof(ConvertedCustomRunTime));
        }
    }
    [ForeignKey(nameof(Competitor))]
    public int CompetitorId
    {
        get => _competitorId;
        set
        {
            if (_competitorId == value) return;

            _competitorId = value;
            OnPropertyChanged(nameof(CompetitorId));
        }
    }
    [XmlIgnore]
    public virtual Competitor Competitor
    {
        get => _comp;
        set
        {
            if (Equals(_comp, value)) return;

            _comp = value;
            // Bib depends on the competitor, so assigning a new competitor also signals a Bib
            // change.
            OnPropertyChanged(nameof(Bib));
            OnPropertyChanged(nameof(Competitor));
        }
    }
    /// <summary>
    /// Looks up the lap definition at the same OrderIndex in the competitor's CcClass; returns null
    /// if the competitor has no CcClass.
    /// </summary>
    public LapInfo GetLapInfo() => Competitor.CcClass?.GetLapInfo(OrderIndex);
}
