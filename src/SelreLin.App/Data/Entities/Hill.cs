/*
 * Stores a hill's name, K-point, meter value and optional factors, together with a
 * semicolon-separated list of integers in Gates. Gates is the stored form: GatesList parses it and
 * writes it back, and GatesDict caches running totals that GetGateDistance reads. That cache is
 * rebuilt only on the first read after a change to Gates marks it dirty. GetHillInfo looks up this
 * hill's entry in a given competition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

/// <summary>
/// Mapped to the Hills table and marked Serializable.
/// </summary>
[Serializable]
[System.ComponentModel.DataAnnotations.Schema.Table("Hills")]
public class Hill : EntityBase
{
    private string _name;
    private int _kPoint;
    private decimal _meterValue;
    private int? _hillSize;
    private decimal? _hillRecord;
    private decimal? _gateFactor;
    private decimal? _headFactor;
    private decimal? _tailFactor;
    private decimal? _juryDistance;
    private decimal? _gateDistanceFactor;
    private string _gates;
    private ICollection<Class> _classes;
    private ICollection<HillInfo> _hillsInfo;
    /// <summary>
    /// Starts true so the first GatesDict read builds the lookup; the Gates setter sets it to true
    /// again, and GatesDict clears it after each rebuild.
    /// </summary>
    private bool _gatesDictDirty = true;
    /// <summary>
    /// This empty dictionary is replaced on the first GatesDict read, because the dirty flag starts
    /// true.
    /// </summary>
    private Dictionary<int, int> _gatesDict = new();

    public Hill()
    {
        Classes = new HashSet<Class>();
        HillsInfo = new HashSet<HillInfo>();
    }

    /// <summary>
    ///     Create a new hill
    /// </summary>
    public Hill(string name, int kpoint, decimal meterValue, int? hillSize = null, decimal? hillRecord = null,
        decimal? gateFactor = null, decimal? juryDistance = null)
        : this()
    {
        // HeadFactor, TailFactor and GateDistanceFactor are not constructor parameters and stay
        // null, as do the optional ones the caller omits.
        Name = name;
        KPoint = kpoint;
        MeterValue = meterValue;
        HillSize = hillSize;
        HillRecord = hillRecord;
        GateFactor = gateFactor;
        JuryDistance = juryDistance;
    }

    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    public int KPoint
    {
        get => _kPoint;
        set
        {
            if (_kPoint == value)
                return;
            _kPoint = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(3,1)</remarks>
    public decimal MeterValue
    {
        get => _meterValue;
        set
        {
            if (decimal.Equals(_meterValue, value))
                return;
            _meterValue = value;
            OnPropertyChanged();
        }
    }

    public int? HillSize
    {
        get => _hillSize;
        set
        {
            if (Nullable.Equals(_hillSize, value))
                return;
            _hillSize = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(4,1)</remarks>
    public decimal? HillRecord
    {
        get => _hillRecord;
        set
        {
            if (Nullable.Equals(_hillRecord, value))
                return;
            _hillRecord = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(3,1)</remarks>
    public decimal? GateFactor
    {
        get => _gateFactor;
        set
        {
            if (Nullable.Equals(_gateFactor, value))
                return;
            _gateFactor = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(3,2)</remarks>
    public decimal? HeadFactor
    {
        get => _headFactor;
        set
        {
            if (Nullable.Equals(_headFactor, value))
                return;
            _headFactor = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(3,2)</remarks>
    public decimal? TailFactor
    {
        get => _tailFactor;
        set
        {
            if (Nullable.Equals(_tailFactor, value))
                return;
            _tailFactor = value;
            OnPropertyChanged();
        }
    }

    /// <remarks>Schema type decimal(5,2)</remarks>
    public decimal? JuryDistance
    {
        get => _juryDistance;
        set
        {
            if (Nullable.Equals(_juryDistance, value))
                return;
            _juryDistance = value;
            OnPropertyChanged();
        }
    }

    public decimal? GateDistanceFactor
    {
        get => _gateDistanceFactor;
        set
        {
            if (Nullable.Equals(_gateDistanceFactor, value))
                return;
            _gateDistanceFactor = value;
            OnPropertyChanged();
        }
    }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int[] GatesList
    {
        // Parses on every read into a new array. A null Gates gives an empty array, and any piece
        // that is not an integer becomes 0, so "3;x;4" gives [3, 0, 4].
        get => Gates?.Split(';').Select(s => { return int.TryParse(s, out var i) ? i : 0; }).ToArray() ??
               Array.Empty<int>();
        set
        {
            if (Equals(GatesList, value))
                return;
            // The write goes through Gates, so the dirty flag and its notifications follow from
            // that setter; [3, 2, 4] is stored as "3;2;4".
            Gates = string.Join(";", value);
            OnPropertyChanged(nameof(GatesDict));
            OnPropertyChanged();
        }
    }

    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public Dictionary<int, int> GatesDict
    {
        get
        {
            // The lookup is rebuilt at most once per change of Gates, and reads in between return
            // the same dictionary instance.
            if (_gatesDictDirty)
            {
                _gatesDict = PrecomputeGatesDict();
                _gatesDictDirty = false;
            }

            return _gatesDict;
        }
    }

    /// <remarks>Schema type char(255)</remarks>
    public string Gates
    {
        get => _gates;
        set
        {
            if (string.Equals(_gates, value, StringComparison.Ordinal))
                return;
            _gates = value;
            // The cache is marked stale before the notifications go out, so a listener that reads
            // GatesDict in response already gets the rebuilt table.
            _gatesDictDirty = true;
            OnPropertyChanged(nameof(GatesList));
            OnPropertyChanged(nameof(GatesDict));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Matches by exact, case-sensitive name only.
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
            if (Equals(_classes, value))
                return;
            _classes = value;
            OnPropertyChanged();
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public virtual ICollection<HillInfo> HillsInfo
    {
        get => _hillsInfo;
        set
        {
            if (Equals(_hillsInfo, value))
                return;
            _hillsInfo = value;
            OnPropertyChanged();
        }
    }

    public HillInfo GetHillInfo(Competition competition)
    {
        // Searches the competition's HillsInfo, not this hill's own collection. Returns the first
        // entry whose Hill equals this hill under ==, or null when none matches.
        return competition.HillsInfo.FirstOrDefault(x => x.Hill == this);
    }

    public int? GetGateDistance(int gate)
    {
        // Gate numbers start at 1. With Gates "3;2;4", gate 2 gives 3 and gate 4 gives 9, while
        // gates 0 and 5 give null.
        if (GatesDict.TryGetValue(gate, out var dist))
            return dist;

        return null;
    }

    private Dictionary<int, int> PrecomputeGatesDict()
    {
        var dict = new Dictionary<int, int>();
        var distance = 0;
        // Each key is the gate's 1-based position, and its value is the sum of all entries before
        // it, so "3;2;4" yields 1 to 0, 2 to 3 and 3 to 5.
        foreach (var item in GatesList)
        {
            dict.Add(dict.Count + 1, distance);
            distance += item;
        }

        // Extend dictionary to calucate start-of-landing
        dict.Add(dict.Count + 1, distance);
        // With n entries the result has n+1 keys, and the extra key holds the full total, 9 in the
        // example above. An empty GatesList still yields the single key 1 with the value 0.
        return dict;
    }
}
