/*
 * Defines a team class within a competition, with its combined-event settings: distance, laps,
 * point factor, start time and two wave offsets. Setters skip unchanged values and, before
 * notifying for themselves, also notify the unmapped properties derived from them, so the distance
 * and wave-time views stay current in bindings. Distance comes either from a manual value or from
 * course distance times laps. Competitor lists are flattened from the teams on each read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Data.Entities
{
    [Serializable]
    [Table("TeamClasses")]
    public class TeamClass : EntityBase
    {
        private string                     _name;
        private decimal?                   _combinedDistance;
        private int?                       _combinedLaps;
        private decimal?                   _combinedPointFactor;
        private TimeOnly?                  _combinedStartTime;
        private int?                       _combinedWave1;
        private int?                       _combinedWave2;
        private int                        _competitionId;
        private Competition?               _competition;
        private int?                       _courseId;
        private Course?                    _course;
        private ICollection<JumpingTeam>?  _teams;

        /// <summary>
        /// Begins with an empty team set so teams can be added to a new class right away.
        /// </summary>
        public TeamClass()
        {
            Teams = new HashSet<JumpingTeam>();
        }

        public TeamClass(Competition competition, string name, TimeOnly? combinedStartTime = null) : this()
        {
            Competition      = competition;
            Name             = name;
            CombinedStartTime = combinedStartTime;
        }


        public string Name
        {
            get => _name;
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public decimal? CombinedDistance
        {
            get => _combinedDistance;
            set
            {
                if (_combinedDistance == value) return;
                _combinedDistance = value;
                // A manual distance overrides the computed one, so only ActualDistance depends on
                // it.
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged();
            }
        }

        public int? CombinedLaps
        {
            get => _combinedLaps;
            set
            {
                if (_combinedLaps == value) return;
                _combinedLaps = value;
                OnPropertyChanged(nameof(ComputedDistance));
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged();
            }
        }

        public decimal? CombinedPointFactor
        {
            get => _combinedPointFactor;
            set
            {
                if (_combinedPointFactor == value) return;
                _combinedPointFactor = value;
                OnPropertyChanged();
            }
        }

        public TimeOnly? CombinedStartTime
        {
            get => _combinedStartTime;
            set
            {
                if (_combinedStartTime == value) return;
                _combinedStartTime = value;
                OnPropertyChanged();
            }
        }

        public int? CombinedWave1
        {
            get => _combinedWave1;
            set
            {
                if (_combinedWave1 == value) return;
                // Seconds are wrapped into one hour, so 3725 is stored as 125. The equality test
                // runs on the raw value, so assigning 3725 while 125 is stored still writes and
                // notifies. In C# the remainder keeps the sign, so a value of -30 stays -30.
                _combinedWave1 = value is null ? null : value % (60 * 60);
                OnPropertyChanged(nameof(CombinedWaveTime1));
                OnPropertyChanged();
            }
        }

        public int? CombinedWave2
        {
            get => _combinedWave2;
            set
            {
                if (_combinedWave2 == value) return;
                // The same one-hour wrap as the first wave.
                _combinedWave2 = value is null ? null : value % (60 * 60);
                OnPropertyChanged(nameof(CombinedWaveTime2));
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Navigation objects are excluded from XML; the key values above and below are still
        /// written.
        /// </summary>
        [XmlIgnore]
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

        [ForeignKey(nameof(Course))]
        public int? CourseId
        {
            get => _courseId;
            set
            {
                if (_courseId == value) return;
                _courseId = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public virtual Course? Course
        {
            get => _course;
            set
            {
                if (Equals(_course, value)) return;
                _course = value;
                // Course supplies the per-lap distance, so replacing it changes both distance
                // views.
                OnPropertyChanged(nameof(ComputedDistance));
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public virtual ICollection<JumpingTeam>? Teams
        {
            get => _teams;
            set
            {
                if (Equals(_teams, value)) return;
                _teams = value;
                // The competitor views are refreshed only when a whole new team collection is
                // assigned, not when teams are added to or removed from the current one.
                OnPropertyChanged(nameof(Competitors));
                OnPropertyChanged(nameof(CombinedCompetitors));
                OnPropertyChanged();
            }
        }

        [NotMapped]
        public decimal? ComputedDistance => Course?.Distance * CombinedLaps;

        [NotMapped]
        public decimal? ActualDistance => CombinedDistance ?? ComputedDistance;

        [NotMapped]
        public TimeSpan? CombinedWaveTime1 => TimeExtensions.SecondsToTimeSpan(CombinedWave1);

        [NotMapped]
        public TimeSpan? CombinedWaveTime2 => TimeExtensions.SecondsToTimeSpan(CombinedWave2);

        [NotMapped]
        public IEnumerable<Competitor> Competitors => Teams.SelectMany(x => x.Competitors);

        [NotMapped]
        public IEnumerable<Competitor> CombinedCompetitors => Competitors.Where(x => x.IsCombinedCompetitor);

        public Boolean Equivalent(String name) => Name == name;
        /// <summary>
        /// False when the other class or its name is null; otherwise compares by name.
        /// </summary>
        public Boolean Equivalent(TeamClass cls) => cls?.Name is not null && Equivalent(cls.Name);

        /// <summary>
        /// Copies the settings and the Course reference; CourseId, the competition and the teams
        /// are left alone.
        /// </summary>
        public void CopyFrom(TeamClass from)
        {
            Name                = from.Name;
            CombinedDistance   = from.CombinedDistance;
            CombinedLaps       = from.CombinedLaps;
            CombinedPointFactor = from.CombinedPointFactor;
            CombinedStartTime   = from.CombinedStartTime;
            CombinedWave1       = from.CombinedWave1;
            CombinedWave2       = from.CombinedWave2;
            Course             = from.Course;
        }

        /// <summary>
        /// Returns the hill of the first competitor, in team order, whose class has a hill, or null
        /// when none does.
        /// </summary>
        public Hill? GetAnyHill() =>
            Competitors.Select(x => x.Class?.Hill).FirstOrDefault(x => x != null);
    }
}
