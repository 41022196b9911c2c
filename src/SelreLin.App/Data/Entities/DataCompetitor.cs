/*
 * Stores one competitor's personal data, FIS and Ewoxx codes and measurement values, and links the
 * record to the Competitor entries that refer to it. Each setter skips equal values; otherwise it
 * stores the value and calls OnPropertyChanged, and the name setters also announce the derived
 * Fullname or FisFullname. Equivalent decides whether a given set of codes and names describes
 * this same record. ReplaceReferences points every linked Competitor entry at another record and
 * reports how many it touched.
 */
using System;
using System.Collections.Generic;
using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

/// <summary>
/// Mapped to the DataCompetitors table and marked Serializable; the class also implements
/// ICompetitorFields.
/// </summary>
[Serializable]
[System.ComponentModel.DataAnnotations.Schema.Table("DataCompetitors")]
public class DataCompetitor : EntityBase, ICompetitorFields
{
    private string _firstname;
    private string _lastname;
    private string _fisFirstname;
    private string _fisLastname;
    private DateTime? _birthdate;
    private Gender _gender;
    private string _club;
    private string _district;
    private string _team;
    private string _nation;
    private int? _seed;
    private int? _fisCode;
    private string _ewoxxCode;
    private string _combinedTag;
    /// <summary>
    /// All measurement fields are nullable, so a record without measurements keeps them null rather
    /// than zero.
    /// </summary>
    private decimal? _measHeight;
    private decimal? _measCrotch;
    private decimal? _measArm;
    private decimal? _measNeck;
    private decimal? _measFoot;
    private decimal? _measSkis;
    private DateTime? _measTime;
    private string _measComment;
    private string _measuredBy;
    private ICollection<Competitor> _competitors;

    public DataCompetitor()
    {
        // Starting with an empty HashSet means Competitors is not null on a new object, so
        // ReplaceReferences can enumerate it at once.
        Competitors = new HashSet<Competitor>();
    }

    /// <summary>
    ///     Create a new competitor
    /// </summary>
    public DataCompetitor(string firstname, string lastname, int? fisCode)
        : this()
    {
        // Only the two names and the FIS code are set here; every other field keeps its default,
        // and each nullable field stays null.
        Firstname = firstname;
        Lastname = lastname;
        FISCode = fisCode;
    }

    public string Firstname
    {
        get => _firstname;
        set
        {
            if (string.Equals(_firstname, value, StringComparison.Ordinal))
                return;
            _firstname = value;
            // Fullname is computed from this field, so it is announced too; without this, views
            // bound to the full name would keep showing the old text.
            OnPropertyChanged(nameof(Fullname));
            OnPropertyChanged();
        }
    }

    public string Lastname
    {
        get => _lastname;
        set
        {
            if (string.Equals(_lastname, value, StringComparison.Ordinal))
                return;
            _lastname = value;
            OnPropertyChanged(nameof(Fullname));
            OnPropertyChanged();
        }
    }

    public string FisFirstname
    {
        get => _fisFirstname;
        set
        {
            if (string.Equals(_fisFirstname, value, StringComparison.Ordinal))
                return;
            _fisFirstname = value;
            // The same pattern applies to FisFullname, which is built from the FIS name pair.
            OnPropertyChanged(nameof(FisFullname));
            OnPropertyChanged();
        }
    }

    public string FisLastname
    {
        get => _fisLastname;
        set
        {
            if (string.Equals(_fisLastname, value, StringComparison.Ordinal))
                return;
            _fisLastname = value;
            OnPropertyChanged(nameof(FisFullname));
            OnPropertyChanged();
        }
    }

    public DateTime? Birthdate
    {
        get => _birthdate;
        set
        {
            if (Nullable.Equals(_birthdate, value))
                return;
            _birthdate = value;
            OnPropertyChanged();
        }
    }

    public Gender Gender
    {
        get => _gender;
        set
        {
            if (_gender == value)
                return;
            _gender = value;
            OnPropertyChanged();
        }
    }

    public string Club
    {
        get => _club;
        set
        {
            if (string.Equals(_club, value, StringComparison.Ordinal))
                return;
            _club = value;
            OnPropertyChanged();
        }
    }

    public string District
    {
        get => _district;
        set
        {
            if (string.Equals(_district, value, StringComparison.Ordinal))
                return;
            _district = value;
            OnPropertyChanged();
        }
    }

    public string Team
    {
        get => _team;
        set
        {
            if (string.Equals(_team, value, StringComparison.Ordinal))
                return;
            _team = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type char(3)</remarks>
    public string Nation
    {
        get => _nation;
        set
        {
            if (string.Equals(_nation, value, StringComparison.Ordinal))
                return;
            _nation = value;
            OnPropertyChanged();
        }
    }

    public int? Seed
    {
        get => _seed;
        set
        {
            if (Nullable.Equals(_seed, value))
                return;
            _seed = value;
            OnPropertyChanged();
        }
    }

    public int? FISCode
    {
        get => _fisCode;
        set
        {
            // Nullable.Equals counts a move from null to 0 as a real change, so that change raises
            // the event.
            if (Nullable.Equals(_fisCode, value))
                return;
            _fisCode = value;
            OnPropertyChanged();
        }
    }

    public string EwoxxCode
    {
        get => _ewoxxCode;
        set
        {
            if (string.Equals(_ewoxxCode, value, StringComparison.Ordinal))
                return;
            _ewoxxCode = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type varchar(50)</remarks>
    public string CombinedTag
    {
        get => _combinedTag;
        set
        {
            if (string.Equals(_combinedTag, value, StringComparison.Ordinal))
                return;
            _combinedTag = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,1)</remarks>
    public decimal? MeasHeight
    {
        get => _measHeight;
        set
        {
            if (Nullable.Equals(_measHeight, value))
                return;
            _measHeight = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,2)</remarks>
    public decimal? MeasCrotch
    {
        get => _measCrotch;
        set
        {
            if (Nullable.Equals(_measCrotch, value))
                return;
            _measCrotch = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,2)</remarks>
    public decimal? MeasArm
    {
        get => _measArm;
        set
        {
            if (Nullable.Equals(_measArm, value))
                return;
            _measArm = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,2)</remarks>
    public decimal? MeasNeck
    {
        get => _measNeck;
        set
        {
            if (Nullable.Equals(_measNeck, value))
                return;
            _measNeck = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(5,2)</remarks>
    public decimal? MeasFoot
    {
        get => _measFoot;
        set
        {
            if (Nullable.Equals(_measFoot, value))
                return;
            _measFoot = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,1)</remarks>
    public decimal? MeasSkis
    {
        get => _measSkis;
        set
        {
            if (Nullable.Equals(_measSkis, value))
                return;
            _measSkis = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type datetime</remarks>
    public DateTime? MeasTime
    {
        get => _measTime;
        set
        {
            if (Nullable.Equals(_measTime, value))
                return;
            _measTime = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type varchar(128)</remarks>
    public string MeasComment
    {
        get => _measComment;
        set
        {
            if (string.Equals(_measComment, value, StringComparison.Ordinal))
                return;
            _measComment = value;
            OnPropertyChanged();
        }
    }

    public string MeasuredBy
    {
        get => _measuredBy;
        set
        {
            if (string.Equals(_measuredBy, value, StringComparison.Ordinal))
                return;
            _measuredBy = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Computed on each read, and NotMapped keeps it out of the database. Concatenation treats null
    /// as empty, so Firstname "Anna" with a null Lastname gives "Anna " and Trim leaves "Anna";
    /// when both names are null, the result is an empty string.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string Fullname => (Firstname + " " + Lastname).Trim();

    /// <summary>
    /// The surname comes first, the reverse of Fullname: FisLastname "X" and FisFirstname "Y" give
    /// "X Y".
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public string FisFullname => (FisLastname + " " + FisFirstname).Trim();

    /// <summary>
    /// XmlIgnore keeps these back-references out of XML output, and for a HashSet the setter's
    /// Equals check is reference identity.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public virtual ICollection<Competitor> Competitors
    {
        get => _competitors;
        set
        {
            if (Equals(_competitors, value))
                return;
            _competitors = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Checks three rules in order and stops at the first that matches. The lifted comparison
    /// FISCode &gt; 0 is false when FISCode is null, so a null or zero code never matches, and a
    /// stored 0 against an argument of 0 falls through. An Ewoxx match needs a non-empty argument
    /// equal to the stored code. The last rule needs both names to be equal under ordinal,
    /// case-sensitive ==, where null equals null; so FIS codes 0 and 0, no Ewoxx code and names
    /// differing only in case give false.
    /// </summary>
    public bool Equivalent(int? fisCode, string firstname, string lastname, string ewoxxCode)
    {
        if (FISCode > 0 && FISCode == fisCode)
            return true;

        if (!string.IsNullOrEmpty(ewoxxCode) && EwoxxCode == ewoxxCode)
            return true;

        return Firstname == firstname && Lastname == lastname;
    }

    public int ReplaceReferences(DataCompetitor replaceWith)
    {
        // Points each linked Competitor's DataCompetitor at replaceWith, then returns the
        // collection's Count as read after the loop, which is 0 for an empty collection.
        foreach (var competitor in Competitors)
            competitor.DataCompetitor = replaceWith;
        return Competitors.Count;
    }
}
