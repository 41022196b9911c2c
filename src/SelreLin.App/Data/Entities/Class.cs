/*
 * Holds one competition class as a persisted entity in the Classes table, with its settings, its
 * links to competition, hill, course and master class, and its competitor, round and lap
 * collections. Each setter returns early when the value is unchanged; otherwise it stores the
 * value and calls OnPropertyChanged for the property and for the unmapped derived properties that
 * read it. The derived Actual* properties take their values from MasterClass when one is linked
 * and otherwise from this class's own Combined* fields and Course. Competition flags decide
 * ranking, point factor and which competitor collection counts. CopyFrom transfers settings
 * between two instances through the same notifying setters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelreLin.Core.Data;
using System.Xml.Serialization;

namespace SelreLin.App.Data.Entities
{
    /// <summary>
    /// Represents a class (e.g. Boys) with a round, lap, crotch etc. configuration
    /// </summary>
    [Serializable, Table("Classes")]
    public class Class : EntityBase
    {
        /// <summary>
        /// Backing fields for the notifying properties below. Writing them directly skips both the
        /// unchanged-value check and the change notifications.
        /// </summary>
        private string? _name;
        private bool _ranked;
        private int _extraCompetitors;
        private int? _groupBib;
        private int? _firstBib;
        private int? _lastBib;
        private int? _crotchExtra;
        private decimal? _combinedDistance;
        private int? _combinedLaps;
        private decimal? _combinedPointFactor;
        private TimeOnly? _combinedStartTime;
        private int? _combinedWave1;
        private int? _combinedWave2;
        private CupGroup _cupGroup;
        private KombiMode _kombiMode;
        private int _competitionId;
        private Competition? _competition;
        private int? _hillId;
        private Hill? _hill;
        private int? _courseId;
        private Course? _course;
        private int? _masterClassId;
        private MasterClass? _masterClass;
        /// <summary>
        /// Two separate competitor sets: the first is filled through Competitor.Class and the
        /// second through Competitor.Class2, per the InverseProperty attributes.
        /// </summary>
        private ICollection<Competitor>? _competitors;
        private ICollection<Competitor>? _competitors2;
        private ICollection<ClassRound>? _classRounds;
        private ICollection<LapInfo>? _lapsInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="Class" /> class.
        /// </summary>
        public Class()
        {
            // All four collections start as empty HashSets, so the collection getters'
            // null-forgiving reads hold for any instance built with new.
            Competitors = new HashSet<Competitor>();
            Competitors2 = new HashSet<Competitor>();
            ClassRounds = new HashSet<ClassRound>();
            LapsInfo = new HashSet<LapInfo>();
        }

        /// <summary>
        /// Create a new class.
        /// </summary>
        public Class(
            Competition competition,
            Hill hill,
            MasterClass masterClass,
            Course course,
            string name,
            bool ranked = true,
            int extraCompetitors = 0,
            int? groupBib = default,
            decimal? combinedDistance = default,
            decimal? combinedPointFactor = default,
            TimeOnly? combinedStartTime = default,
            int? combinedWave1 = default,
            int? combinedWave2 = default
        ) : this()
        {
            // Navigation objects are assigned here but not the *Id fields, so those keys stay at
            // their defaults until set separately.
            Competition = competition;
            Hill = hill;
            MasterClass = masterClass;
            Course = course;
            Name = name;
            Ranked = ranked;
            ExtraCompetitors = extraCompetitors;
            GroupBib = groupBib;
            CombinedDistance = combinedDistance;
            CombinedPointFactor = combinedPointFactor;
            CombinedStartTime = combinedStartTime;
            CombinedWave1 = combinedWave1;
            CombinedWave2 = combinedWave2;
        }

        /// <summary>
        /// Create a head classification class used for combined events.
        /// </summary>
        public Class(Competition competition, string name, int? groupBib)
            : this(competition, null, null, null, name, true, 0, groupBib)
        { }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string? Name
        {
            get { return _name; }
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and
                // raises notifications.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;

                // DisplayName is built from Name, so bindings to it are refreshed along with Name.
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool Ranked
        {
            get => _ranked;
            set
            {
                if (_ranked == value)
                    return;

                _ranked = value;

                // ActualRanked ORs this flag with ForceRanked, so it is refreshed too.
                OnPropertyChanged(nameof(ActualRanked));
                OnPropertyChanged(nameof(Ranked));
            }
        }

        /// <summary>
        /// Gets or sets the extra competitors.
        /// </summary>
        public int ExtraCompetitors
        {
            get => _extraCompetitors;
            set
            {
                if (_extraCompetitors == value)
                    return;

                _extraCompetitors = value;
                OnPropertyChanged(nameof(ExtraCompetitors));
            }
        }

        public int? GroupBib
        {
            get => _groupBib;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different,
                // so null to null returns early.
                if (Nullable.Equals(_groupBib, value))
                    return;

                _groupBib = value;
                OnPropertyChanged(nameof(GroupBib));
            }
        }

        /// <summary>
        /// A competitor with this most starting order qualified as first in class.
        /// </summary>
        public int? FirstBib
        {
            get => _firstBib;
            set
            {
                if (Nullable.Equals(_firstBib, value))
                    return;

                _firstBib = value;
                OnPropertyChanged(nameof(FirstBib));
            }
        }

        /// <summary>
        /// A competitor with this most starting order qualified as last in class.
        /// </summary>
        public int? LastBib
        {
            get => _lastBib;
            set
            {
                if (Nullable.Equals(_lastBib, value))
                    return;

                _lastBib = value;
                OnPropertyChanged(nameof(LastBib));
            }
        }

        public int? CrotchExtra
        {
            get => _crotchExtra;
            set
            {
                if (Nullable.Equals(_crotchExtra, value))
                    return;

                _crotchExtra = value;

                // ActualCrotchExtra substitutes 3 when this is null, so clearing CrotchExtra still
                // changes the derived value.
                OnPropertyChanged(nameof(ActualCrotchExtra));
                OnPropertyChanged(nameof(CrotchExtra));
            }
        }

        public decimal? CombinedDistance
        {
            get => _combinedDistance;
            set
            {
                if (Nullable.Equals(_combinedDistance, value))
                    return;

                _combinedDistance = value;

                // ActualDistance prefers this value over the Course times laps product when no
                // MasterClass is linked.
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged(nameof(CombinedDistance));
            }
        }

        public int? CombinedLaps
        {
            get => _combinedLaps;
            set
            {
                if (Nullable.Equals(_combinedLaps, value))
                    return;

                _combinedLaps = value;

                // CombinedLaps feeds both ActualLaps and the fallback distance computed as
                // Course.Distance multiplied by laps.
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged(nameof(ActualLaps));
                OnPropertyChanged(nameof(CombinedLaps));
            }
        }

        public decimal? CombinedPointFactor
        {
            get => _combinedPointFactor;
            set
            {
                if (Nullable.Equals(_combinedPointFactor, value))
                    return;

                _combinedPointFactor = value;

                OnPropertyChanged(nameof(ActualPointFactor));
                OnPropertyChanged(nameof(CombinedPointFactor));
            }
        }

        public TimeOnly? CombinedStartTime
        {
            get => _combinedStartTime;
            set
            {
                if (Nullable.Equals(_combinedStartTime, value))
                    return;

                _combinedStartTime = value;

                OnPropertyChanged(nameof(ActualStartTime));
                OnPropertyChanged(nameof(CombinedStartTime));
            }
        }

        public int? CombinedWave1
        {
            get => _combinedWave1;
            set
            {
                if (Nullable.Equals(_combinedWave1, value))
                    return;

                // The modulo keeps the remainder after whole multiples of 3600. For example, 3700
                // is stored as 100 and 7200 as 0. A negative value keeps its sign, so -10 stays
                // -10. Null stays null through the lifted operator. The early-return check above
                // compares the incoming value before reduction.
                _combinedWave1 = value % 3600;

                OnPropertyChanged(nameof(ActualWave1));
                OnPropertyChanged(nameof(CombinedWave1));
            }
        }

        public int? CombinedWave2
        {
            get => _combinedWave2;
            set
            {
                if (Nullable.Equals(_combinedWave2, value))
                    return;

                // Reduced the same way as CombinedWave1: the stored value is the remainder of the
                // input modulo 3600.
                _combinedWave2 = value % 3600;

                OnPropertyChanged(nameof(ActualWave2));
                OnPropertyChanged(nameof(CombinedWave2));
            }
        }

        public CupGroup CupGroup
        {
            get => _cupGroup;
            set
            {
                if (_cupGroup == value)
                    return;

                _cupGroup = value;
                OnPropertyChanged(nameof(CupGroup));
            }
        }

        public KombiMode KombiMode
        {
            get => _kombiMode;
            set
            {
                if (_kombiMode == value)
                    return;

                _kombiMode = value;
                OnPropertyChanged(nameof(KombiMode));
            }
        }

        /// <summary>
        /// CompetitionId and the Competition navigation are separate properties with separate
        /// backing fields, so setting one does not update the other in this class.
        /// </summary>
        [ForeignKey(nameof(Competition))]
        public int CompetitionId
        {
            get => _competitionId;
            set
            {
                if (_competitionId == value)
                    return;

                _competitionId = value;
                OnPropertyChanged(nameof(CompetitionId));
            }
        }

        /// <summary>
        /// Gets or sets the competition.
        /// </summary>
        /// <value>The competition.</value>
        [XmlIgnore]
        public virtual Competition? Competition
        {
            get => _competition;
            set
            {
                if (object.Equals(_competition, value))
                    return;

                _competition = value;

                // Nearly every derived property that reads Competition is refreshed here,
                // including the competitor views, ranking and point factor.
                OnPropertyChanged(nameof(HillInfo));
                OnPropertyChanged(nameof(AllCcCompetitors));
                OnPropertyChanged(nameof(CombinedCompetitors));
                OnPropertyChanged(nameof(ForceRanked));
                OnPropertyChanged(nameof(ActualRanked));
                OnPropertyChanged(nameof(ActualPointFactor));
                OnPropertyChanged(nameof(Competition));
            }
        }

        /// <summary>
        /// Gets or sets the hill identifier.
        /// </summary>
        /// <value>The hill identifier.</value>
        [ForeignKey(nameof(Hill))]
        public int? HillId
        {
            get => _hillId;
            set
            {
                if (Nullable.Equals(_hillId, value))
                    return;

                _hillId = value;
                OnPropertyChanged(nameof(HillId));
            }
        }

        /// <summary>
        /// Gets or sets the hill.
        /// </summary>
        /// <value>The hill.</value>
        [XmlIgnore]
        public virtual Hill? Hill
        {
            get => _hill;
            set
            {
                if (object.Equals(_hill, value))
                    return;

                _hill = value;

                // DisplayName appends the hill's KPoint, and HillInfo is looked up by this hill,
                // so both depend on it.
                OnPropertyChanged(nameof(HillInfo));
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(Hill));
            }
        }

        /// <summary>
        /// Gets or sets the Course identifier.
        /// </summary>
        [ForeignKey(nameof(Course))]
        public int? CourseId
        {
            get => _courseId;
            set
            {
                if (Nullable.Equals(_courseId, value))
                    return;

                _courseId = value;
                OnPropertyChanged(nameof(CourseId));
            }
        }

        /// <summary>
        /// Gets or sets the competition Course.
        /// </summary>
        /// <value>The Course.</value>
        [XmlIgnore]
        public virtual Course? Course
        {
            get => _course;
            set
            {
                if (object.Equals(_course, value))
                    return;

                _course = value;

                // Only ActualCourse and ActualDistance read Course directly, and both only when no
                // MasterClass is linked.
                OnPropertyChanged(nameof(ActualCourse));
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged(nameof(Course));
            }
        }

        /// <summary>
        /// Gets or sets the MasterClass identifier.
        /// </summary>
        [ForeignKey(nameof(MasterClass))]
        public int? MasterClassId
        {
            get => _masterClassId;
            set
            {
                if (Nullable.Equals(_masterClassId, value))
                    return;

                _masterClassId = value;
                OnPropertyChanged(nameof(MasterClassId));
            }
        }

        /// <summary>
        /// Gets or sets the MasterClass.
        /// </summary>
        /// <value>The MasterClass.</value>
        [XmlIgnore]
        public virtual MasterClass? MasterClass
        {
            get => _masterClass;
            set
            {
                if (object.Equals(_masterClass, value))
                    return;

                _masterClass = value;

                // Linking or unlinking a master class switches the source of every Actual* value
                // except ranking and crotch extra, so all of them are announced.
                OnPropertyChanged(nameof(ActualCourse));
                OnPropertyChanged(nameof(ActualDistance));
                OnPropertyChanged(nameof(ActualLaps));
                OnPropertyChanged(nameof(ActualPointFactor));
                OnPropertyChanged(nameof(ActualStartTime));
                OnPropertyChanged(nameof(ActualWave1));
                OnPropertyChanged(nameof(ActualWave2));
                OnPropertyChanged(nameof(MasterClass));
            }
        }

        /// <summary>
        /// Gets or sets the competitors.
        /// </summary>
        /// <value>The competitors.</value>
        [XmlIgnore, InverseProperty(nameof(Entities.Competitor.Class))]
        public virtual ICollection<Competitor> Competitors
        {
            get => _competitors!;
            set
            {
                if (object.Equals(_competitors, value))
                    return;

                _competitors = value;

                // Replacing the collection object is announced. Adding or removing items inside
                // the existing set raises nothing here.
                OnPropertyChanged(nameof(AllCcCompetitors));
                OnPropertyChanged(nameof(CombinedCompetitors));
                OnPropertyChanged(nameof(Competitors));
            }
        }

        /// <summary>	
        /// Gets or sets the Competitors. Used for Combined Scoring.	
        /// </summary>	
        /// <value>The competitors.</value>	
        [XmlIgnore, InverseProperty(nameof(Entities.Competitor.Class2))]
        public virtual ICollection<Competitor> Competitors2
        {
            get => _competitors2!;
            set
            {
                if (object.Equals(_competitors2, value))
                    return;

                _competitors2 = value;

                OnPropertyChanged(nameof(AllCcCompetitors));
                OnPropertyChanged(nameof(CombinedCompetitors));
                OnPropertyChanged(nameof(Competitors2));
            }
        }

        [XmlIgnore]
        public virtual ICollection<ClassRound> ClassRounds
        {
            get => _classRounds!;
            set
            {
                if (object.Equals(_classRounds, value))
                    return;

                _classRounds = value;

                // FirstCountingClassRound is recomputed from this collection on every read; the
                // notification tells bindings to read it again.
                OnPropertyChanged(nameof(FirstCountingClassRound));
                OnPropertyChanged(nameof(ClassRounds));
            }
        }

        [XmlIgnore]
        public virtual ICollection<LapInfo> LapsInfo
        {
            get => _lapsInfo!;
            set
            {
                if (object.Equals(_lapsInfo, value))
                    return;

                _lapsInfo = value;
                OnPropertyChanged(nameof(LapsInfo));
            }
        }

        /// <summary>
        /// Sorts the rounds by their Round's Trial value, then by OrderIndex, and takes the first.
        /// It returns null when ClassRounds is empty. Each ClassRound needs its Round loaded for
        /// the sort.
        /// </summary>
        [NotMapped]
        public ClassRound? FirstCountingClassRound =>
            ClassRounds
                .OrderBy(x => x.Round.Trial)
                .ThenBy(x => x.Round.OrderIndex)
                .FirstOrDefault();

        /// <summary>
        /// Gets the hill information.
        /// </summary>
        /// <value>The hill information.</value>
        [NotMapped]
        public HillInfo? HillInfo => Competition.HillsInfo.FirstOrDefault(x => x.Hill == Hill);

        /// <summary>
        /// With CC classes in use, the Class2 set is the full list. Otherwise all competitors
        /// linked through Class are returned, unfiltered.
        /// </summary>
        [NotMapped]
        public ICollection<Competitor>? AllCcCompetitors =>
            Competition.ActualUseCcClasses ? Competitors2 : Competitors;

        /// <summary>
        /// Differs from AllCcCompetitors only without CC classes, where the Class-linked
        /// competitors are narrowed to those flagged IsCombinedCompetitor.
        /// </summary>
        [NotMapped]
        public IEnumerable<Competitor> CombinedCompetitors =>
            Competition.ActualUseCcClasses ? Competitors2 : Competitors.Where(x => x.IsCombinedCompetitor);

        /// <summary>
        /// A class set to unranked still ranks whenever ForceRanked is true.
        /// </summary>
        [NotMapped]
        public bool ActualRanked => Ranked || ForceRanked;

        /// <summary>
        /// Enabling teams on the competition forces ranking for every class of that competition.
        /// </summary>
        [NotMapped]
        public bool ForceRanked => Competition.EnableTeams;

        /// <summary>
        /// When CrotchExtra is null the value is 3; a stored 0 is kept as 0.
        /// </summary>
        [NotMapped]
        public int ActualCrotchExtra => CrotchExtra ?? 3;

        [NotMapped]
        public Course? ActualCourse => MasterClass == null ? Course : MasterClass.Course;

        /// <summary>
        /// Without a MasterClass, an explicit CombinedDistance wins. Otherwise the course distance
        /// is multiplied by CombinedLaps; for example 2.5 and 4 give 10. Either factor being null
        /// makes the result null. With a MasterClass its own ActualDistance is used.
        /// </summary>
        [NotMapped]
        public decimal? ActualDistance => MasterClass == null ? CombinedDistance ?? Course?.Distance * CombinedLaps : MasterClass.ActualDistance;

        [NotMapped]
        public int? ActualLaps => MasterClass == null ? CombinedLaps : MasterClass.Laps;

        /// <summary>
        /// Null whenever the competition disables point factors. Otherwise this class's
        /// CombinedPointFactor overrides the master class factor even when a MasterClass is linked,
        /// unlike the other Actual* values.
        /// </summary>
        [NotMapped]
        public decimal? ActualPointFactor => Competition.EnablePointFactor ? CombinedPointFactor ?? MasterClass?.PointFactor : null;

        [NotMapped]
        public TimeOnly? ActualStartTime => MasterClass == null ? CombinedStartTime : MasterClass.StartTime;

        /// <summary>
        /// With a MasterClass the wave comes from it directly and bypasses the modulo 3600 applied
        /// to CombinedWave1.
        /// </summary>
        [NotMapped]
        public int? ActualWave1 => MasterClass == null ? CombinedWave1 : MasterClass.Wave1;

        [NotMapped]
        public int? ActualWave2 => MasterClass == null ? CombinedWave2 : MasterClass.Wave2;

        /// <summary>
        /// For a hill with KPoint 90, Name "Boys" gives "Boys K90". With a null Name the text "
        /// K90" is trimmed to "K90". Without a KPoint, Name is returned as is, possibly null.
        /// </summary>
        [NotMapped]
        public string DisplayName =>
            Hill?.KPoint is not null ? $"{Name} K{Hill!.KPoint}".Trim() : Name;

        /// <summary>
        /// Returns the first LapInfo whose OrderIndex equals the argument. When none matches it
        /// returns the default, which is null, despite the non-nullable return type.
        /// </summary>
        public LapInfo GetLapInfo(int lapIndex) => LapsInfo.FirstOrDefault(x => x.OrderIndex == lapIndex);

        /// <summary>
        /// Checks whether a Class is equivalent to another.
        /// </summary>
        public bool Equivalent(string name, Hill? hill) => Name == name && Hill == hill;

        /// <summary>
        /// Checks whether a Class is equivalent to another.
        /// </summary>
        public bool Equivalent(Class cls) => cls?.Name is not null && Equivalent(cls.Name, cls.Hill);

        /// <summary>
        /// Copies settings and the Hill and Course links through the setters, so notifications fire
        /// for each changed value. FirstBib, LastBib, KombiMode, MasterClass, Competition, the id
        /// properties and the collections are left untouched.
        /// </summary>
        public void CopyFrom(Class from)
        {
            Name = from.Name;
            Ranked = from.Ranked;
            ExtraCompetitors = from.ExtraCompetitors;
            GroupBib = from.GroupBib;
            CrotchExtra = from.CrotchExtra;
            CombinedDistance = from.CombinedDistance;
            CombinedLaps = from.CombinedLaps;
            CombinedPointFactor = from.CombinedPointFactor;
            CombinedStartTime = from.CombinedStartTime;
            CombinedWave1 = from.CombinedWave1;
            CombinedWave2 = from.CombinedWave2;
            CupGroup = from.CupGroup;
            // Only the navigations are copied, so HillId and CourseId keep their previous values
            // in this object.
            Hill = from.Hill;
            Course = from.Course;
        }
    }
}
