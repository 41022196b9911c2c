/*
 * Stores a bib number and a Combined flag for a competition as a persisted entity whose setters
 * raise change events only on real changes.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("MissingBibs")]
public class MissingBib : EntityBase
{
    private int _number;
    private bool _combined;
    private int? _competitionId;
    private Competition _competition;
    public MissingBib()
    {
    }
    /// <summary>
    /// Sets the Competition object; CompetitionId itself is not assigned here.
    /// </summary>
    public MissingBib(Competition competition, int number, bool combined) : this()
    {
        Competition = competition;
        Number = number;
        Combined = combined;
    }
    public int Number
    {
        get => _number;
        set
        {
            if (_number == value) return;

            _number = value;
            OnPropertyChanged(nameof(Number));
        }
    }
    public bool Combined
    {
        get => _combined;
        set
        {
            if (_combined == value) return;

            _combined = value;
            OnPropertyChanged(nameof(Combined));
        }
    }
    /// <summary>
    /// The competition key is nullable here, unlike on the other entities, so a row can exist
    /// without a competition.
    /// </summary>
    [ForeignKey(nameof(Competition))]
    public int? CompetitionId
    {
        get => _competitionId;
        set
        {
            if (Nullable.Equals(_competitionId, value)) return;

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
}
