/*
 * Defines the persisted settings of one round in a competition, plus its weather and wind record.
 * Every setter returns early when the value is unchanged, and otherwise raises change
 * notification, first for any derived property that reads the field (ActualStyleEnabled, HasEnded,
 * WindAvg) and then for itself. Sibling rounds are found through Competition.Rounds by OrderIndex,
 * so the neighbour and history lookups depend on the competition and its rounds being loaded.
 * CopyFrom and CopyGatesFrom carry settings and per-class base gates over from another round.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Data.Entities
{
    [Serializable]
    [Table("RoundsInfo")]
    public class Round : EntityBase, IOrderable
    {
        private int                        _orderIndex;
        private string                     _name;
        private bool                       _trial;
        private bool                       _style;
        private bool                       _combinedTrial;
        private int?                       _qualifiedNumber;
        private DateTime?                  _startTime;
        private TimeOnly?                  _endTime;
        private string?                    _ewoxxCode;
        private string?                    _weather;
        private decimal?                   _airTemp;
        private decimal?                   _snowTemp;
        private decimal?                   _humidity;
        private decimal?                   _windMin;
        private decimal?                   _windMax;
        private decimal                    _windSum;
        private int                        _windCount;
        private int                        _competitionId;
        private Competition?               _competition;
        private ICollection<ClassRound>?   _classRounds;
        private ICollection<Jump>?         _jumps;

        /// <summary>
        /// Starts both navigation collections as empty sets so a newly created round can take class
        /// rounds and jumps before anything is loaded into it.
        /// </summary>
        public Round()
        {
            ClassRounds = new HashSet<ClassRound>();
            Jumps       = new HashSet<Jump>();
        }

        /// <summary>
        /// Trial seeds both Trial and CombinedTrial, and Style is its opposite, so a trial round
        /// starts without style and an ordinary round starts with it.
        /// </summary>
        public Round(Competition competition, string name, bool trial = false, DateTime? startTime = null) : this()
        {
            Competition  = competition;
            Name         = name;
            Trial        = trial;
            CombinedTrial = trial;
            StartTime    = startTime;
            Style        = !trial;
        }


        public int OrderIndex
        {
            get => _orderIndex;
            set
            {
                if (_orderIndex == value) return;
                _orderIndex = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and raises notification.
                if (String.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged();
            }
        }
        
        public bool Trial
        {
            get => _trial;
            set
            {
                if (_trial == value) return;
                _trial = value;
                // ActualStyleEnabled reads Trial, so bindings to it must refresh whenever Trial
                // changes.
                OnPropertyChanged(nameof(ActualStyleEnabled));
                OnPropertyChanged();
            }
        }
        
        public bool Style
        {
            get => _style;
            set
            {
                if (_style == value) return;
                _style = value;
                OnPropertyChanged(nameof(ActualStyleEnabled));
                OnPropertyChanged();
            }
        }

        public bool CombinedTrial
        {
            get => _combinedTrial;
            set
            {
                if (_combinedTrial == value) return;
                _combinedTrial = value;
                OnPropertyChanged();
            }
        }

        public int? QualifiedNumber
        {
            get => _qualifiedNumber;
            set
            {
                if (_qualifiedNumber == value) return;
                _qualifiedNumber = value;
                OnPropertyChanged();
            }
        }

        public DateTime? StartTime
        {
            get => _startTime;
            set
            {
                if (_startTime == value) return;
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public TimeOnly? EndTime
        {
            get => _endTime;
            set
            {
                if (_endTime == value) return;
                _endTime = value;
                // HasEnded depends only on whether EndTime holds a value, so it is refreshed here.
                OnPropertyChanged(nameof(HasEnded));
                OnPropertyChanged();
            }
        }

        public string? EwoxxCode
        {
            get => _ewoxxCode;
            set
            {
                if (String.Equals(_ewoxxCode, value, StringComparison.Ordinal)) return;
                _ewoxxCode = value;
                OnPropertyChanged();
            }
        }

        public string? Weather
        {
            get => _weather;
            set
            {
                if (String.Equals(_weather, value, StringComparison.Ordinal)) return;
                _weather = value;
                OnPropertyChanged();
            }
        }

        public decimal? AirTemp
        {
            get => _airTemp;
            set
            {
                if (_airTemp == value) return;
                _airTemp = value;
                OnPropertyChanged();
            }
        }

        public decimal? SnowTemp
        {
            get => _snowTemp;
            set
            {
                if (_snowTemp == value) return;
                _snowTemp = value;
                OnPropertyChanged();
            }
        }

        public decimal? Humidity
        {
            get => _humidity;
            set
            {
                if (_humidity == value) return;
                _humidity = value;
                OnPropertyChanged();
            }
        }

        public decimal? WindMin
        {
            get => _windMin;
            set
            {
                if (_windMin == value) return;
                _windMin = value;
                OnPropertyChanged();
            }
        }
        public decimal? WindMax
        {
            get => _windMax;
            set
            {
                if (_windMax == value) return;
                _windMax = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Average wind is the running sum divided by the number of readings, and null when there
        /// are none rather than a division by zero; for example a sum of 3.6 over 4 readings gives
        /// 0.9.
        /// </summary>
        public decimal? WindAvg => WindCount == 0 ? null : (WindSum / WindCount);

        public decimal WindSum
        {
            get => _windSum;
            set
            {
                // The object-level Equals compares the two decimals by value.
                if (Equals(_windSum, value)) return;
                _windSum = value;
                // WindSum and WindCount are set separately, so each one refreshes WindAvg, and the
                // average always reflects whatever pair is stored at that moment.
                OnPropertyChanged(nameof(WindAvg));
                OnPropertyChanged();
            }
        }

        public int WindCount
        {
            get => _windCount;
            set
            {
                if (_windCount == value) return;
                _windCount = value;
                OnPropertyChanged(nameof(WindAvg));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The key column for the Competition navigation below.
        /// </summary>
        [ForeignKey(nameof(Competition))]
        public int CompetitionId
        {
            get => _competitionId;
            set
            {
                if (_competitionId == value) return;
                _competitionId = value;
                OnPropertyChanged();
            }
        }

        public virtual Competition? Competition
        {
            get => _competition;
            set
            {
                if (Equals(_competition, value)) return;
                _competition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The child collections are kept out of XML output.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual ICollection<ClassRound>? ClassRounds
        {
            get => _classRounds;
            set
            {
                if (Equals(_classRounds, value)) return;
                _classRounds = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual ICollection<Jump>? Jumps
        {
            get => _jumps;
            set
            {
                if (Equals(_jumps, value)) return;
                _jumps = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A round that is not a trial always has style enabled whatever Style holds; a trial round
        /// has it only when Style is set. For example Trial true with Style false gives false.
        /// </summary>
        public bool ActualStyleEnabled => Style || !Trial;

        public bool HasEnded => EndTime != null;

        /// <summary>
        /// Plain equality on the name, so the match is exact and case-sensitive.
        /// </summary>
        public Boolean Equivalent(String name) => Name == name;

        /// <summary>
        /// Copies only the round's setup. Weather, wind, end time, order index, competition and
        /// both collections stay as they are, and each assignment goes through the setter, so only
        /// the values that differ raise notifications.
        /// </summary>
        public void CopyFrom(Round from)
        {
            Name             = from.Name;
            Trial            = from.Trial;
            CombinedTrial       = from.CombinedTrial;
            Style            = from.Style;
            QualifiedNumber  = from.QualifiedNumber;
            StartTime        = from.StartTime;
            EwoxxCode        = from.EwoxxCode;
        }

        /// <summary>
        /// Neighbours are the rounds whose OrderIndex is one lower or one higher; null when no
        /// round has that index, and the first match when several do.
        /// </summary>
        public Round? PreviousRound() => Competition.Rounds.FirstOrDefault(x => x.OrderIndex == (OrderIndex - 1));
        public Round? NextRound() => Competition.Rounds.FirstOrDefault(x => x.OrderIndex == (OrderIndex + 1));

        /// <summary>
        /// Returns the earlier rounds, or with includeThis also this round, in the order of the
        /// Rounds collection. For OrderIndex 3 that is the rounds indexed below 3, or up to 3
        /// inclusive.
        /// </summary>
        public IEnumerable<Round> PreviousRounds(bool includeThis = false) => Competition.Rounds.Where(x => includeThis ? x.OrderIndex <= OrderIndex : x.OrderIndex < OrderIndex);

        /// <summary>
        /// Matches this round's class rounds to those of fromRound by Class using ==, and copies
        /// BaseGate for each match; class rounds with no counterpart keep their gate.
        /// </summary>
        public void CopyGatesFrom(Round fromRound)
        {
            foreach (var to in ClassRounds)
            {
                var from = fromRound.ClassRounds.FirstOrDefault(x => x.Class == to.Class);
                if (from != null)
                {
                    to.BaseGate = from.BaseGate;
                }
            }
        }
    }
}
