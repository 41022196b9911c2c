/*
 * Holds a shared definition within a competition: name, distance, lap count, point factor, start
 * time, two wave values, a course and a set of classes. The effective distance is derived, since
 * ActualDistance prefers an explicit Distance and otherwise uses ComputedDistance, the course
 * distance times Laps. For that reason the Distance, Laps and Course setters also raise change
 * events for those derived values. Equivalent compares by name only, and CopyFrom moves values
 * between instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("MasterClasses")]
public class MasterClass : EntityBase
{
    private string _name;
    private decimal? _distance;
    private int? _laps;
    private decimal? _pointFactor;
    private TimeOnly? _startTime;
    private int? _wave1;
    private int? _wave2;
    private int _competitionId;
    private Competition _competition;
    private int? _courseId;
    private Course _course;
    private ICollection<Class> _classes;
    /// <summary>
    /// For deserialization and ORM. Do not use directly.
    /// </summary>
    /// <seealso cref="MasterClass(Competition, string, Course, decimal?, decimal?, TimeOnly?, int?, int?)"/>
    public MasterClass()
    {
        // Classes starts as an empty set, so it is not null after construction; the full
        // constructor chains here first.
        Classes = new HashSet<Class>();
    }
    /// <summary>
    /// Laps is not a parameter and stays null, so ComputedDistance stays null until Laps is set.
    /// </summary>
    public MasterClass(Competition competition, string name, Course course, decimal? distance, decimal? pointFactor, TimeOnly? startTime, int? wave1, int? wave2) : this()
    {
        Competition = competition;
        Name = name;
        Course = course;
        Distance = distance;
        PointFactor = pointFactor;
        StartTime = startTime;
        Wave1 = wave1;
        Wave2 = wave2;
    }
    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal)) return;

            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    public decimal? Distance
    {
        get => _distance;
        set
        {
            if (Nullable.Equals(_distance, value)) return;

            _distance = value;
            OnPropertyChanged(nameof(ActualDistance));
            OnPropertyChanged(nameof(Distance));
        }
    }
    /// <summary>
    /// Raises ComputedDistance and ActualDistance as well, because both are derived from the lap
    /// count.
    /// </summary>
    public int? Laps
    {
        get => _laps;
        set
        {
            if (Nullable.Equals(_laps, value)) return;

            _laps = value;
            OnPropertyChanged(nameof(ComputedDistance));
            OnPropertyChanged(nameof(ActualDistance));
            OnPropertyChanged(nameof(Laps));
        }
    }
    public decimal? PointFactor
    {
        get => _pointFactor;
        set
        {
            if (Nullable.Equals(_pointFactor, value)) return;

            _pointFactor = value;
            OnPropertyChanged(nameof(PointFactor));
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
    public int? Wave1
    {
        get => _wave1;
        set
        {
            if (Nullable.Equals(_wave1, value)) return;

            // Stored modulo 3600, the same as StartInterval on LapInfo: 4000 becomes 400, and null
            // stays null.
            _wave1 = value % 3600;
            OnPropertyChanged(nameof(Wave1));
        }
    }
    public int? Wave2
    {
        get => _wave2;
        set
        {
            if (Nullable.Equals(_wave2, value)) return;

            _wave2 = value % 3600;
            OnPropertyChanged(nameof(Wave2));
        }
    }
    [ForeignKey(nameof(Competition))]
    public int CompetitionId
    {
        get => _competitionId;
        set
        {
            if (_competitionId == value) return;

            _competitionId = value;
            OnPropertyChanged(nameof(CompetitionId));
        }
    }
    [XmlIgnore]
    public virtual Competition Competition
    {
        get => _competition;
        set
        {
            if (Equals(_competition, value)) return;

            _competition = value;
            OnPropertyChanged(nameof(Competition));
        }
    }
    [ForeignKey(nameof(Course))]
    public int? CourseId
    {
        get => _courseId;
        set
        {
            if (Nullable.Equals(_courseId, value)) return;

            _courseId = value;
            OnPropertyChanged(nameof(CourseId));
        }
    }
    [XmlIgnore]
    public virtual Course Course
    {
        get => _course;
        set
        {
            if (Equals(_course, value)) return;

            _course = value;
            OnPropertyChanged(nameof(ComputedDistance));
            OnPropertyChanged(nameof(ActualDistance));
            OnPropertyChanged(nameof(Course));
        }
    }
    [XmlIgnore]
    public virtual ICollection<Class> Classes
    {
        get => _classes;
        set
        {
            if (Equals(_classes, value)) return;

            _classes = value;
            OnPropertyChanged(nameof(Classes));
        }
    }
    [NotMapped]
    public decimal? ComputedDistance => Course?.Distance * Laps;
    [NotMapped]
    public decimal? ActualDistance => Distance ?? ComputedDistance;
    public bool Equivalent(string name) => Name == name;
    /// <summary>
    /// Matches by Name alone, using string ==; a master with a null Name never matches, although
    /// calling Equivalent(null) directly matches a master whose Name is null.
    /// </summary>
    public bool Equivalent(MasterClass master) => master.Name is null ? false : Equivalent(master.Name);
    /// <summary>
    /// Copies Course as the same object reference, and leaves Competition, the ids and Classes
    /// untouched.
    /// </summary>
    public void CopyFrom(MasterClass from)
    {
        Name = from.Name;
        Distance = from.Distance;
        Laps = from.Laps;
        PointFactor = from.PointFactor;
        StartTime = from.StartTime;
        Wave1 = from.Wave1;
        Wave2 = from.Wave2;
        Course = from.Course;
    }
}
