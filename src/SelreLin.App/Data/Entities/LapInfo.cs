/*
 * Describes one lap or stage of a class: its distance, start time, optional custom name and start
 * interval. The display name is built from the zero-based OrderIndex and a localized lap or stage
 * label, chosen by the owning competition's EnableLaps flag. Because of this, the OrderIndex,
 * CustomName and Class setters also raise change events for DefaultName or ActualName.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

using SelreLin.Core.Data;

using LocR = SelreLin.Localization.Properties.R;
using RExtensions = SelreLin.Localization.Properties.RExtensions;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("LapsInfo")]
public class LapInfo : EntityBase, IOrderable
{
    /// <summary>
    /// Neither limit is referenced or enforced within this class.
    /// </summary>
    public const int MaxLaps = 8, MaxKombiLaps = 3;

    private int _orderIndex;
    private decimal? _distance;
    private TimeOnly? _startTime;
    private string _customName;
    private int? _startInterval;
    private int _classId;
    private Class _cls;
    public LapInfo()
    {
    }
    /// <summary>
    /// With the default orderIndex of -1, DefaultName shows number 0 until a real index is set.
    /// </summary>
    public LapInfo(Class cls, int orderIndex = -1) : this()
    {
        Class = cls;
        OrderIndex = orderIndex;
    }
    public int OrderIndex
    {
        get => _orderIndex;
        set
        {
            if (_orderIndex == value) return;

            _orderIndex = value;
            OnPropertyChanged(nameof(DefaultName));
            OnPropertyChanged(nameof(ActualName));
            OnPropertyChanged(nameof(OrderIndex));
        }
    }
    public decimal? Distance
    {
        get => _distance;
        set
        {
            if (Nullable.Equals(_distance, value)) return;

            _distance = value;
            OnPropertyChanged(nameof(Distance));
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
    public string CustomName
    {
        get => _customName;
        set
        {
            if (string.Equals(_customName, value, StringComparison.Ordinal)) return;

            _customName = value;
            OnPropertyChanged(nameof(ActualName));
            OnPropertyChanged(nameof(CustomName));
        }
    }
    public int? StartInterval
    {
        get => _startInterval;
        set
        {
            if (Nullable.Equals(_startInterval, value)) return;

            // Reduced modulo 3600: 3700 is stored as 100, null stays null, and a negative value
            // keeps its sign.
            _startInterval = value % 3600;
            OnPropertyChanged(nameof(StartInterval));
        }
    }
    [ForeignKey(nameof(Class))]
    public int ClassId
    {
        get => _classId;
        set
        {
            if (_classId == value) return;

            _classId = value;
            OnPropertyChanged(nameof(ClassId));
        }
    }
    /// <summary>
    /// Needs Class and Class.Competition to be set; OrderIndex 0 is shown as number 1.
    /// </summary>
    [NotMapped]
    public string DefaultName => string.Format("{0} {1}", Class.Competition.EnableLaps ? RExtensions.Get(LocR.LapName_Num) : RExtensions.Get(LocR.StageName_Num), OrderIndex + 1);
    [NotMapped]
    public string ActualName => string.IsNullOrEmpty(CustomName) ? DefaultName : CustomName;
    [XmlIgnore]
    public virtual Class Class
    {
        get => _cls;
        set
        {
            if (Equals(_cls, value)) return;

            _cls = value;
            OnPropertyChanged(nameof(DefaultName));
            OnPropertyChanged(nameof(ActualName));
            OnPropertyChanged(nameof(Class));
        }
    }
    /// <summary>
    /// Equivalent when the indices match and the owning class is equivalent; a lap definition with
    /// no Class is never equivalent.
    /// </summary>
    public bool Equivalent(Class cls, int orderIndex)
    {
        if (OrderIndex != orderIndex)
            return false;

        return Class?.Equivalent(cls) ?? false;
    }
    public bool Equivalent(LapInfo lapInfo) => Equivalent(lapInfo.Class, lapInfo.OrderIndex);
    /// <summary>
    /// Copies values but leaves Class and ClassId unchanged, so the target stays attached to its
    /// own class.
    /// </summary>
    public void CopyFrom(LapInfo lapInfo)
    {
        OrderIndex = lapInfo.OrderIndex;
        Distance = lapInfo.Distance;
        StartTime = lapInfo.StartTime;
        CustomName = lapInfo.CustomName;
        StartInterval = lapInfo.StartInterval;
    }
}
