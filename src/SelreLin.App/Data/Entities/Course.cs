/*
 * Holds one course's name and its optional distance and climb figures, and links the course to the
 * classes, master classes and team classes that use it. Every property setter returns early when
 * the new value equals the stored one; otherwise it stores the value and calls OnPropertyChanged,
 * so listeners hear only of real changes. The parameterless constructor creates the three
 * collections, and the value constructor chains to it before it assigns the name and figures.
 */
using System;
using System.Collections.Generic;
using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

/// <summary>
/// Table maps the entity to the Courses table, and Serializable marks it for runtime serialization.
/// </summary>
[Serializable]
[System.ComponentModel.DataAnnotations.Schema.Table("Courses")]
public class Course : EntityBase
{
    private string _name;
    private decimal? _distance;
    private decimal? _heightDiff;
    private decimal? _maximumClimb;
    private decimal? _totalClimb;
    private ICollection<Class> _classes;
    private ICollection<MasterClass> _masterClasses;
    private ICollection<TeamClass> _teamClasses;

    public Course()
    {
        // Empty HashSets give a new course usable navigation collections, so callers can add to
        // them without first checking for null.
        Classes = new HashSet<Class>();
        MasterClasses = new HashSet<MasterClass>();
        TeamClasses = new HashSet<TeamClass>();
    }

    /// <summary>
    ///     Create a new course
    /// </summary>
    public Course(string name, decimal? distance, decimal? heightDiff, decimal? maximumClimb, decimal? totalClimb)
        : this()
    {
        Name = name;
        Distance = distance;
        HeightDiff = heightDiff;
        MaximumClimb = maximumClimb;
        TotalClimb = totalClimb;
    }

    public string Name
    {
        get => _name;
        set
        {
            // The comparison is ordinal, so a name that differs only in letter case counts as a
            // change and raises the event.
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Distanze in km
    /// </summary>
    /// <remarks>Schema type decimal(5,1)</remarks>
    public decimal? Distance
    {
        get => _distance;
        set
        {
            // Nullable.Equals treats two nulls as equal and treats null against a value as a
            // change. Decimal equality ignores scale, so setting 12.50 when 12.5 is stored returns
            // here and keeps 12.5.
            if (Nullable.Equals(_distance, value))
                return;
            _distance = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Dislivello in m
    /// </summary>
    /// <remarks>Schema type decimal(4,0)</remarks>
    public decimal? HeightDiff
    {
        get => _heightDiff;
        set
        {
            if (Nullable.Equals(_heightDiff, value))
                return;
            _heightDiff = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Massima salita in m
    /// </summary>
    /// <remarks>Schema type decimal(4,0)</remarks>
    public decimal? MaximumClimb
    {
        get => _maximumClimb;
        set
        {
            if (Nullable.Equals(_maximumClimb, value))
                return;
            _maximumClimb = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    ///     Salita totale in m
    /// </summary>
    /// <remarks>Schema type decimal(6,0)</remarks>
    public decimal? TotalClimb
    {
        get => _totalClimb;
        set
        {
            if (Nullable.Equals(_totalClimb, value))
                return;
            _totalClimb = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Matches by exact, case-sensitive name only; the distance and climb figures play no part.
    /// </summary>
    public bool Equivalent(string name)
    {
        return Name == name;
    }

    [System.Xml.Serialization.XmlIgnore]
    public virtual ICollection<Class> Classes
    {
        get => _classes;
        set
        {
            // For a HashSet, Equals on two collections falls back to reference identity, so
            // assigning a new set with the same members still stores it and raises the event.
            if (Equals(_classes, value))
                return;
            _classes = value;
            OnPropertyChanged();
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public virtual ICollection<MasterClass> MasterClasses
    {
        get => _masterClasses;
        set
        {
            if (Equals(_masterClasses, value))
                return;
            _masterClasses = value;
            OnPropertyChanged();
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public virtual ICollection<TeamClass> TeamClasses
    {
        get => _teamClasses;
        set
        {
            if (Equals(_teamClasses, value))
                return;
            _teamClasses = value;
            OnPropertyChanged();
        }
    }
}
