/*
 * Holds one team as a persisted, XML-serializable entity whose setters call OnPropertyChanged only
 * when the value really changes. The Competition, TeamClass and Competitors navigations carry
 * XmlIgnore, so XML output holds CompetitionId and TeamClassId instead of those objects.
 * Equivalent matches teams on a few identity fields, CopyFrom moves scalar values between
 * instances, and GetStartDiff turns a points gap into a start-time gap using the team class's
 * factor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("JumpingTeams")]
public class JumpingTeam : EntityBase
{
    private string _name;
    private string _nation;
    private int? _fisCode;
    private int? _bib;
    private int? _combBib;
    private bool _unofficial;
    private int _competitionId;
    private Competition _competition;

    // FK
    private int? _teamClassId = null;
    private TeamClass _teamClass = null;
    private ICollection<Competitor> _competitors;
    /// <summary>
    /// For deserialization and ORM. Do not use directly.
    /// </summary>
    /// <seealso cref="JumpingTeam(Competition, string, bool, int?, TeamClass)"/>
    public JumpingTeam()
    {
        // Competitors starts as an empty HashSet, so it is not null after construction; the full
        // constructor chains here before it assigns its arguments.
        Competitors = new HashSet<Competitor>();
    }
    /// <summary>
    /// Assigns the Competition and TeamClass objects, not CompetitionId or TeamClassId; Nation,
    /// FISCode and CombinedBib stay null until set.
    /// </summary>
    public JumpingTeam(Competition competition, string name, bool unofficial = false, int? bib = null, TeamClass teamClass = null) : this()
    {
        Competition = competition;
        Name = name;
        Unofficial = unofficial;
        Bib = bib;
        TeamClass = teamClass;
    }
    public string Name
    {
        get => _name;
        set
        {
            // Ordinal comparison: a difference in case alone counts as a change and raises the
            // event, while an identical string raises nothing.
            if (string.Equals(_name, value, StringComparison.Ordinal)) return;

            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    public string Nation
    {
        get => _nation;
        set
        {
            if (string.Equals(_nation, value, StringComparison.Ordinal)) return;

            _nation = value;
            OnPropertyChanged(nameof(Nation));
        }
    }
    public int? FISCode
    {
        get => _fisCode;
        set
        {
            if (Nullable.Equals(_fisCode, value)) return;

            _fisCode = value;
            OnPropertyChanged(nameof(FISCode));
        }
    }
    public int? Bib
    {
        get => _bib;
        set
        {
            if (Nullable.Equals(_bib, value)) return;

            _bib = value;
            OnPropertyChanged(nameof(Bib));
        }
    }
    public int? CombinedBib
    {
        get => _combBib;
        set
        {
            if (Nullable.Equals(_combBib, value)) return;

            _combBib = value;
            OnPropertyChanged(nameof(CombinedBib));
        }
    }
    public bool Unofficial
    {
        get => _unofficial;
        set
        {
            if (_unofficial == value) return;

            _unofficial = value;
            OnPropertyChanged(nameof(Unofficial));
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
    [ForeignKey(nameof(TeamClass))]
    public int? TeamClassId
    {
        get => _teamClassId;
        set
        {
            if (Nullable.Equals(_teamClassId, value)) return;

            _teamClassId = value;
            OnPropertyChanged(nameof(TeamClassId));
        }
    }
    [XmlIgnore]
    public virtual TeamClass TeamClass
    {
        get => _teamClass;
        set
        {
            if (Equals(_teamClass, value)) return;

            _teamClass = value;
            OnPropertyChanged(nameof(TeamClass));
        }
    }
    [XmlIgnore]
    public virtual ICollection<Competitor> Competitors
    {
        get => _competitors;
        set
        {
            if (Equals(_competitors, value)) return;

            _competitors = value;
            OnPropertyChanged(nameof(Competitors));
        }
    }
    /// <summary>
    /// Matches on Name, Unofficial and TeamClass only, with TeamClass compared by ==; Nation,
    /// FISCode and both bibs are ignored.
    /// </summary>
    public bool Equivalent(string name, bool unofficial, TeamClass teamClass) => Name == name && Unofficial == unofficial && TeamClass == teamClass;
    public bool Equivalent(JumpingTeam team)
    {
        // A null team, or a team without a name, never matches, even when this team's Name is also
        // null.
        if (team?.Name is null)
            return false;

        return Equivalent(team.Name, team.Unofficial, team.TeamClass);
    }
    /// <summary>
    /// Copies scalar fields only; Competition, TeamClass, the ids and Competitors keep this
    /// instance's values, and only fields that differ raise change events.
    /// </summary>
    public void CopyFrom(JumpingTeam from)
    {
        Name = from.Name;
        Nation = from.Nation;
        FISCode = from.FISCode;
        Bib = from.Bib;
        CombinedBib = from.CombinedBib;
        Unofficial = from.Unofficial;
    }
    public TimeSpan? GetStartDiff(decimal? pointsBehind)
    {
        // Returns null when no points gap is given, when there is no team class or factor, or when
        // the factor is zero, which would otherwise divide by zero.
        if (!pointsBehind.HasValue || TeamClass?.CombinedPointFactor is not { } pf || pf == 0)
            return null;

        // Seconds = points / factor * 60, rounded with ties away from zero: 1 point at factor 7
        // gives 8.57, so 9 s; 0.125 at factor 15 gives exactly 0.5, so 1 s.
        return TimeSpan.FromSeconds((int)Math.Round(pointsBehind.Value / pf * 60, MidpointRounding.AwayFromZero));
    }
}
