/*
 * Stores one competition's settings, weather readings, logos and related collections as a
 * persisted entity, and derives read-only flags from them that tell which options apply. Each
 * stored property's setter returns early when the new value equals the old one. Otherwise it
 * stores the value and calls OnPropertyChanged for the property and for the derived flags or
 * ordered views that read it. Derived members carry NotMapped and are recomputed on every read
 * from Type, CombinedFormat, the timing and tag modes, the local switches and the global
 * CompetitionOptions.Instance. Collections start as empty HashSets and are skipped by XML
 * serialization, CopyFrom transfers settings between instances, and two helpers query class rounds
 * and laps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("Competitions")]
public class Competition : EntityBase
{
	private CompetitionType _type;
	private CombinedFormat _combinedFormat;
	private TimingMode _prologueTimingMode;
	private TimingMode _lapTimingMode;
	private CcTagMode _ccTagMode;
	private string _name;
	private string _club;
	private string _place;
	private string _code;
	private DateTime? _startTime;
	private bool _customClassOrder;
	private bool _distanceGates;
	private bool _coachRequest;
	private bool _useCcClasses;
	private bool _useEwoxx;
	private bool _useGate95;
	/// <summary>
	/// Raw stored value. The CombinedGates getter passes it through Clamp(1, 3) again on every
	/// read, so a value that never went through the setter, such as the default 0 of a new
	/// instance, is still read through those bounds.
	/// </summary>
	private int _combinedGates;
	private int? _prologueInterval;
	private string _weather;
	private string _snowConditions;
	private decimal? _airTemp;
	private decimal? _snowTemp;
	private decimal? _humidity;
	private string _importedFunctionaries;
	private byte[]? _logo1;
	private byte[]? _logo2;
	private byte[]? _logoFooter;
	private ICollection<Class> _classes;
	private ICollection<Competitor> _competitors;
	private ICollection<HillInfo> _hillsInfo;
	private ICollection<TeamClass> _teamClasses;
	private ICollection<JumpingTeam> _jumpingTeams;
	private ICollection<Round> _rounds;
	private ICollection<MasterClass> _masterClasses;
	private ICollection<MissingBib> _missingBibs;

	/// <summary>
	/// Each collection starts as an empty HashSet, so the navigation properties are not null on a
	/// new instance and items can be added before the entity is saved.
	/// </summary>
	public Competition()
	{
		Classes = new HashSet<Class>();
		Competitors = new HashSet<Competitor>();
		HillsInfo = new HashSet<HillInfo>();
		TeamClasses = new HashSet<TeamClass>();
		JumpingTeams = new HashSet<JumpingTeam>();
		Rounds = new HashSet<Round>();
		MasterClasses = new HashSet<MasterClass>();
		MissingBibs = new HashSet<MissingBib>();
	}

	/// <summary>
	/// Chains to the parameterless constructor first, so the collections exist before the setters
	/// below run and raise their notifications.
	/// </summary>
	public Competition(string name, CompetitionType type, CombinedFormat combinedFormat)
		: this()
	{
		Name = name;
		Type = type;
		CombinedFormat = combinedFormat;
	}

	public CompetitionType Type
	{
		get => _type;
		set
		{
			// Unchanged values return early and raise nothing. A real change re-announces every
			// flag that reads Type, because those flags store nothing and are computed on read, so
			// this is their only notification.
			if (_type == value)
			{
				return;
			}

			_type = value;
			OnPropertyChanged(nameof(EnableTeams));
			OnPropertyChanged(nameof(EnableLaps));
			OnPropertyChanged(nameof(EnableCombinedStartFinish));
			OnPropertyChanged(nameof(EnableLapTiming));
			OnPropertyChanged(nameof(EnableLapTimingStartFinish));
			OnPropertyChanged(nameof(EnableLapTimingTimeOnly));
			OnPropertyChanged(nameof(CrossCountryStart));
			OnPropertyChanged(nameof(CrossCountryFinish));
			OnPropertyChanged(nameof(AllCompetitorsCombined));
			OnPropertyChanged(nameof(EnableCombinedTeams));
			OnPropertyChanged(nameof(EnableClass2));
			OnPropertyChanged(nameof(EnableCombinedTrialRounds));
			OnPropertyChanged(nameof(EnablePointFactor));
			OnPropertyChanged(nameof(EnableSecondaryTags));
			OnPropertyChanged(nameof(EnableCombinedSelection));
			OnPropertyChanged(nameof(ActualUseCcClasses));
			OnPropertyChanged(nameof(Type));
		}
	}

	public CombinedFormat CombinedFormat
	{
		get => _combinedFormat;
		set
		{
			// Same list as the Type setter minus EnableSecondaryTags, which reads Type and
			// CcTagMode but not CombinedFormat.
			if (_combinedFormat == value)
			{
				return;
			}

			_combinedFormat = value;
			OnPropertyChanged(nameof(EnableTeams));
			OnPropertyChanged(nameof(EnableLaps));
			OnPropertyChanged(nameof(EnableCombinedStartFinish));
			OnPropertyChanged(nameof(EnableLapTiming));
			OnPropertyChanged(nameof(EnableLapTimingStartFinish));
			OnPropertyChanged(nameof(EnableLapTimingTimeOnly));
			OnPropertyChanged(nameof(CrossCountryStart));
			OnPropertyChanged(nameof(CrossCountryFinish));
			OnPropertyChanged(nameof(AllCompetitorsCombined));
			OnPropertyChanged(nameof(EnableCombinedTeams));
			OnPropertyChanged(nameof(EnableClass2));
			OnPropertyChanged(nameof(EnableCombinedTrialRounds));
			OnPropertyChanged(nameof(EnablePointFactor));
			OnPropertyChanged(nameof(EnableCombinedSelection));
			OnPropertyChanged(nameof(ActualUseCcClasses));
			OnPropertyChanged(nameof(CombinedFormat));
		}
	}

	public TimingMode PrologueTimingMode
	{
		get => _prologueTimingMode;
		set
		{
			if (_prologueTimingMode == value)
			{
				return;
			}

			// EnableCombinedStartFinish is the only derived flag that reads the prologue mode, so
			// it is the one re-announced here.
			_prologueTimingMode = value;
			OnPropertyChanged(nameof(EnableCombinedStartFinish));
			OnPropertyChanged(nameof(PrologueTimingMode));
		}
	}

	public TimingMode LapTimingMode
	{
		get => _lapTimingMode;
		set
		{
			if (_lapTimingMode == value)
			{
				return;
			}

			// All three lap timing flags also require EnableLaps, so a change here alters their
			// values only for a Combined competition in a lap format.
			_lapTimingMode = value;
			OnPropertyChanged(nameof(EnableLapTiming));
			OnPropertyChanged(nameof(EnableLapTimingStartFinish));
			OnPropertyChanged(nameof(EnableLapTimingTimeOnly));
			OnPropertyChanged(nameof(LapTimingMode));
		}
	}

	public CcTagMode CcTagMode
	{
		get => _ccTagMode;
		set
		{
			if (_ccTagMode == value)
			{
				return;
			}

			_ccTagMode = value;
			OnPropertyChanged(nameof(EnableSecondaryTags));
			OnPropertyChanged(nameof(CcTagMode));
		}
	}

	public string Name
	{
		get => _name;
		set
		{
			// The static string.Equals with Ordinal treats two nulls as equal and is case
			// sensitive, so changing only the letter case still stores the value and notifies.
			if (string.Equals(_name, value, StringComparison.Ordinal))
			{
				return;
			}

			_name = value;
			OnPropertyChanged(nameof(Name));
		}
	}

	public string Club
	{
		get => _club;
		set
		{
			if (string.Equals(_club, value, StringComparison.Ordinal))
			{
				return;
			}

			_club = value;
			OnPropertyChanged(nameof(Club));
		}
	}

	public string Place
	{
		get => _place;
		set
		{
			if (string.Equals(_place, value, StringComparison.Ordinal))
			{
				return;
			}

			_place = value;
			OnPropertyChanged(nameof(Place));
		}
	}

	public string Code
	{
		get => _code;
		set
		{
			if (string.Equals(_code, value, StringComparison.Ordinal))
			{
				return;
			}

			_code = value;
			OnPropertyChanged(nameof(Code));
		}
	}

	public DateTime? StartTime
	{
		get => _startTime;
		set
		{
			// Nullable.Equals compares both presence and value: null to null counts as unchanged,
			// while null to a date counts as a change.
			if (Nullable.Equals(_startTime, value))
			{
				return;
			}

			_startTime = value;
			OnPropertyChanged(nameof(StartTime));
		}
	}

	public bool CustomClassOrder
	{
		get => _customClassOrder;
		set
		{
			if (_customClassOrder == value)
			{
				return;
			}

			_customClassOrder = value;
			OnPropertyChanged(nameof(CustomClassOrder));
		}
	}

	public bool DistanceGates
	{
		get => _distanceGates;
		set
		{
			if (_distanceGates == value)
			{
				return;
			}

			_distanceGates = value;
			OnPropertyChanged(nameof(ActualDistanceGates));
			OnPropertyChanged(nameof(DistanceGates));
		}
	}

	public bool CoachRequest
	{
		get => _coachRequest;
		set
		{
			if (_coachRequest == value)
			{
				return;
			}
			_coachRequest = value;
			OnPropertyChanged(nameof(ActualCoachRequest));
			OnPropertyChanged(nameof(CoachRequest));
		}
	}

	public bool UseCcClasses
	{
		get => _useCcClasses;
		set
		{
			if (_useCcClasses == value)
			{
				return;
			}
			// ActualUseCcClasses, and the two flags built on it, change value only when Type is
			// Combined and the format is Gundersen or Compact. In other cases the notifications
			// still fire but the derived values stay the same.
			_useCcClasses = value;
			OnPropertyChanged(nameof(ActualUseCcClasses));
			OnPropertyChanged(nameof(EnableClass2));
			OnPropertyChanged(nameof(EnableCombinedSelection));
			OnPropertyChanged(nameof(UseCcClasses));
		}
	}

	public bool UseEwoxx
	{
		get => _useEwoxx;
		set
		{
			if (_useEwoxx == value)
			{
				return;
			}

			_useEwoxx = value;
			OnPropertyChanged(nameof(UseEwoxx));
		}
	}

	public bool UseGate95
	{
		get => _useGate95;
		set
		{
			if (_useGate95 == value)
			{
				return;
			}
			// The effective flag also needs the global EnableAdvancedGates option. A change to
			// that option raises nothing from this entity.
			_useGate95 = value;
			OnPropertyChanged(nameof(ActualUseGate95));
			OnPropertyChanged(nameof(UseGate95));
		}
	}

	public int CombinedGates
	{
		get => _combinedGates.Clamp(1, 3);
		set
		{
			// The unclamped input is compared with the stored value before Clamp(1, 3) is applied
			// below.
			if (_combinedGates == value)
			{
				return;
			}
			_combinedGates = value.Clamp(1, 3);
			OnPropertyChanged(nameof(CombinedGates));
		}
	}

	public int? PrologueInterval
	{
		get => _prologueInterval;
		set
		{
			if (Nullable.Equals(_prologueInterval, value))
			{
				return;
			}

			// The lifted % keeps null as null and reduces other values modulo 3600, so 3725
			// becomes 125; C# keeps the sign, so -10 stays -10. The check above compares the
			// unreduced input, so setting 3725 while 125 is stored passes it, stores 125 again and
			// raises the notification.
			_prologueInterval = value % 3600;
			OnPropertyChanged(nameof(PrologueInterval));
		}
	}

	public string Weather
	{
		get => _weather;
		set
		{
			if (string.Equals(_weather, value, StringComparison.Ordinal))
			{
				return;
			}

			_weather = value;
			OnPropertyChanged(nameof(Weather));
		}
	}

	public string SnowConditions
	{
		get => _snowConditions;
		set
		{
			if (string.Equals(_snowConditions, value, StringComparison.Ordinal))
			{
				return;
			}

			_snowConditions = value;
			OnPropertyChanged(nameof(SnowConditions));
		}
	}

	public decimal? AirTemp
	{
		get => _airTemp;
		set
		{
			if (Nullable.Equals(_airTemp, value))
			{
				return;
			}

			_airTemp = value;
			OnPropertyChanged(nameof(AirTemp));
		}
	}

	public decimal? SnowTemp
	{
		get => _snowTemp;
		set
		{
			if (Nullable.Equals(_snowTemp, value))
			{
				return;
			}

			_snowTemp = value;
			OnPropertyChanged(nameof(SnowTemp));
		}
	}

	public decimal? Humidity
	{
		get => _humidity;
		set
		{
			if (Nullable.Equals(_humidity, value))
			{
				return;
			}

			_humidity = value;
			OnPropertyChanged(nameof(Humidity));
		}
	}

	public string ImportedFunctionaries
	{
		get => _importedFunctionaries;
		set
		{
			if (string.Equals(_importedFunctionaries, value, StringComparison.Ordinal))
			{
				return;
			}

			_importedFunctionaries = value;
			OnPropertyChanged(nameof(ImportedFunctionaries));
		}
	}

	/// <summary>
	/// MaxLength with no argument asks for the provider's maximum length instead of a fixed size
	/// for the byte array.
	/// </summary>
	[MaxLength]
	public byte[]? Logo1
	{
		get => _logo1;
		set
		{
			// Equals on arrays compares references, so assigning a new array with identical bytes
			// still counts as a change and raises the notification.
			if (Equals(_logo1, value))
			{
				return;
			}

			_logo1 = value;
			OnPropertyChanged(nameof(Logo1));
		}
	}

	[MaxLength]
	public byte[]? Logo2
	{
		get => _logo2;
		set
		{
			if (Equals(_logo2, value))
			{
				return;
			}

			_logo2 = value;
			OnPropertyChanged(nameof(Logo2));
		}
	}

	[MaxLength]
	public byte[]? LogoFooter
	{
		get => _logoFooter;
		set
		{
			if (Equals(_logoFooter, value))
			{
				return;
			}

			_logoFooter = value;
			OnPropertyChanged(nameof(LogoFooter));
		}
	}

	/// <summary>
	/// XmlIgnore keeps XmlSerializer from writing the collection. Being virtual lets a derived type
	/// override the getter and setter.
	/// </summary>
	[XmlIgnore]
	public virtual ICollection<Class> Classes
	{
		get => _classes;
		set
		{
			// This is a reference comparison. Replacing the collection announces both it and its
			// ordered view, while adding or removing items in the existing collection raises
			// nothing here.
			if (Equals(_classes, value))
			{
				return;
			}

			_classes = value;
			OnPropertyChanged(nameof(ClassesOrdered));
			OnPropertyChanged(nameof(Classes));
		}
	}

	[XmlIgnore]
	public virtual ICollection<Competitor> Competitors
	{
		get => _competitors;
		set
		{
			if (Equals(_competitors, value))
			{
				return;
			}
			// CombinedCompetitors filters this collection, so it is re-announced whenever the
			// collection is replaced.
			_competitors = value;
			OnPropertyChanged(nameof(CombinedCompetitors));
			OnPropertyChanged(nameof(Competitors));
		}
	}

	[XmlIgnore]
	public virtual ICollection<HillInfo> HillsInfo
	{
		get => _hillsInfo;
		set
		{
			if (Equals(_hillsInfo, value))
			{
				return;
			}

			_hillsInfo = value;
			OnPropertyChanged(nameof(HillsInfoOrdered));
			OnPropertyChanged(nameof(HillsInfo));
		}
	}

	[XmlIgnore]
	public virtual ICollection<TeamClass> TeamClasses
	{
		get => _teamClasses;
		set
		{
			if (Equals(_teamClasses, value))
			{
				return;
			}

			_teamClasses = value;
			OnPropertyChanged(nameof(TeamClassesOrdered));
			OnPropertyChanged(nameof(TeamClasses));
		}
	}

	[XmlIgnore]
	public virtual ICollection<JumpingTeam> JumpingTeams
	{
		get => _jumpingTeams;
		set
		{
			if (Equals(_jumpingTeams, value))
			{
				return;
			}

			_jumpingTeams = value;
			OnPropertyChanged(nameof(TeamsOrdered));
			OnPropertyChanged(nameof(JumpingTeams));
		}
	}

	[XmlIgnore]
	public virtual ICollection<Round> Rounds
	{
		get => _rounds;
		set
		{
			if (Equals(_rounds, value))
			{
				return;
			}

			_rounds = value;
			OnPropertyChanged(nameof(RoundsOrdered));
			OnPropertyChanged(nameof(Rounds));
		}
	}

	[XmlIgnore]
	public virtual ICollection<MasterClass> MasterClasses
	{
		get => _masterClasses;
		set
		{
			if (Equals(_masterClasses, value))
			{
				return;
			}

			_masterClasses = value;
			OnPropertyChanged(nameof(MasterClasses));
		}
	}

	[XmlIgnore]
	public virtual ICollection<MissingBib> MissingBibs
	{
		get => _missingBibs;
		set
		{
			if (Equals(_missingBibs, value))
			{
				return;
			}

			_missingBibs = value;
			OnPropertyChanged(nameof(MissingBibs));
		}
	}

	/// <summary>
	/// Pattern combinators bind tighter than &amp;&amp;, and &amp;&amp; binds tighter than ||. So
	/// this reads as the Team type, or Combined with one of the three team formats. For the Team
	/// type, CombinedFormat is not consulted.
	/// </summary>
	[NotMapped]
	public bool EnableTeams => Type == CompetitionType.Team || Type == CompetitionType.Combined && CombinedFormat is CombinedFormat.Team or CombinedFormat.TeamSprint or CombinedFormat.ClassicSprintFIS;

	/// <summary>
	/// For a lap format, EnableCombinedStartFinish depends on the prologue mode and
	/// CrossCountryStart becomes true.
	/// </summary>
	[NotMapped]
	public bool EnableLaps => Type == CompetitionType.Combined && CombinedFormat is CombinedFormat.SuperSprint or CombinedFormat.KombiSprint or CombinedFormat.SingleJumpPrependScores or CombinedFormat.Boenisch;

	[NotMapped]
	public bool EnableCombinedTeams => Type == CompetitionType.Combined && CombinedFormat is CombinedFormat.Team or CombinedFormat.TeamSprint or CombinedFormat.ClassicSprintFIS;

	/// <summary>
	/// True for every Combined format except Compact, and false for every other type.
	/// </summary>
	[NotMapped]
	public bool EnablePointFactor => Type == CompetitionType.Combined && CombinedFormat != CombinedFormat.Compact;

	/// <summary>
	/// True for any setup without laps, including types other than Combined. In a lap format it
	/// needs a StartFinish prologue, so SuperSprint with a TimeOnly prologue gives false.
	/// </summary>
	[NotMapped]
	public bool EnableCombinedStartFinish => !EnableLaps || PrologueTimingMode == TimingMode.StartFinish;

	/// <summary>
	/// Equals the two flags below ORed together. Any other lap timing mode leaves all three false.
	/// </summary>
	[NotMapped]
	public bool EnableLapTiming => EnableLaps && LapTimingMode is TimingMode.StartFinish or TimingMode.TimeOnly;

	[NotMapped]
	public bool EnableLapTimingStartFinish => EnableLaps && LapTimingMode == TimingMode.StartFinish;

	[NotMapped]
	public bool EnableLapTimingTimeOnly => EnableLaps && LapTimingMode == TimingMode.TimeOnly;

	[NotMapped]
	public bool EnableSecondaryTags => Type == CompetitionType.Combined && CcTagMode == CcTagMode.Individual;

	/// <summary>
	/// True for the Combined team formats, or when CC classes are in effect.
	/// </summary>
	[NotMapped]
	public bool EnableClass2 => EnableCombinedTeams || ActualUseCcClasses;

	/// <summary>
	/// For a Combined Gundersen or Compact competition this is exactly the negation of
	/// ActualUseCcClasses, because both test the same type and formats and differ only in
	/// UseCcClasses. In every other case both are false.
	/// </summary>
	[NotMapped]
	public bool EnableCombinedSelection => Type == CompetitionType.Combined && CombinedFormat is CombinedFormat.Gundersen or CombinedFormat.Compact && !ActualUseCcClasses;

	[NotMapped]
	public bool EnableCombinedTrialRounds => Type == CompetitionType.Combined && !EnableCombinedTeams;

	/// <summary>
	/// Only for Combined: true for the four listed formats or for any lap format, since EnableLaps
	/// is ORed in.
	/// </summary>
	[NotMapped]
	public bool CrossCountryStart => Type == CompetitionType.Combined && (CombinedFormat is CombinedFormat.MassStart or CombinedFormat.Inverted or CombinedFormat.SeparateDay or CombinedFormat.CompactMassStart || EnableLaps);

	/// <summary>
	/// Within Combined this is the exact complement of CrossCountryStart, so every Combined format
	/// falls into one of the two. For other types both are false.
	/// </summary>
	[NotMapped]
	public bool CrossCountryFinish => Type == CompetitionType.Combined && !CrossCountryStart;

	/// <summary>
	/// Implies Combined, because both operands require that type.
	/// </summary>
	[NotMapped]
	public bool AllCompetitorsCombined => CrossCountryStart || EnableCombinedTeams;

	/// <summary>
	/// The global switch gates the local setting at read time. The DistanceGates setter announces
	/// this flag, but a change to the global option does not.
	/// </summary>
	[NotMapped]
	public bool ActualDistanceGates => DistanceGates && CompetitionOptions.Instance.EnableAdvancedGates;

	[NotMapped]
	public bool ActualUseGate95 => UseGate95 && CompetitionOptions.Instance.EnableAdvancedGates;

	[NotMapped]
	public bool ActualCoachRequest => CoachRequest && CompetitionOptions.Instance.EnableCoachRequest;

	[NotMapped]
	public bool ActualUseCcClasses => Type == CompetitionType.Combined && CombinedFormat is CombinedFormat.Gundersen or CombinedFormat.Compact && UseCcClasses;

	/// <summary>
	/// The filter is deferred and runs again on each enumeration, so it reflects the collection's
	/// contents at the time it is enumerated.
	/// </summary>
	[NotMapped]
	public IEnumerable<Competitor> CombinedCompetitors => Competitors.Where(x => x.IsCombinedCompetitor);

	[NotMapped]
	public IEnumerable<Class> ClassesOrdered => Classes.OrderBy(x => x.DisplayName);

	[NotMapped]
	public IEnumerable<TeamClass> TeamClassesOrdered => TeamClasses.OrderBy(x => x.Name);

	/// <summary>
	/// Reads each element's Hill during sorting, so that navigation must be populated when the
	/// result is enumerated.
	/// </summary>
	[NotMapped]
	public IEnumerable<HillInfo> HillsInfoOrdered => HillsInfo.OrderBy(x => x.Hill.KPoint);

	[NotMapped]
	public IEnumerable<JumpingTeam> TeamsOrdered => JumpingTeams.OrderBy(x => x.Bib);

	[NotMapped]
	public IEnumerable<Round> RoundsOrdered => Rounds.OrderBy(x => x.OrderIndex);

	/// <summary>
	/// Copies settings through the setters, so only values that differ raise notifications. Name,
	/// Type, CombinedFormat, StartTime, the weather fields, ImportedFunctionaries, the logos and
	/// all collections are left untouched. The argument must not be null, because the first line
	/// dereferences it. CombinedGates arrives already clamped by the source's getter, and the
	/// setter reduces PrologueInterval modulo 3600 again.
	/// </summary>
	public void CopyFrom(Competition from)
	{
		PrologueTimingMode = from.PrologueTimingMode;
		LapTimingMode = from.LapTimingMode;
		CcTagMode = from.CcTagMode;
		Club = from.Club;
		Place = from.Place;
		Code = from.Code;
		CustomClassOrder = from.CustomClassOrder;
		DistanceGates = from.DistanceGates;
		CoachRequest = from.CoachRequest;
		UseCcClasses = from.UseCcClasses;
		UseEwoxx = from.UseEwoxx;
		UseGate95 = from.UseGate95;
		CombinedGates = from.CombinedGates;
		PrologueInterval = from.PrologueInterval;
	}

	/// <summary>
	/// Checks each class on its own and returns false as soon as one class has rounds with two or
	/// more distinct OrderIndex values: rounds 0 and 0 pass, while 0 and 1 fail. A class with no
	/// rounds or one round always passes, and an empty Classes returns true. Values are not
	/// compared across classes.
	/// </summary>
	public bool AllClassOrdersSame()
	{
		foreach (var cls in Classes)
		{
			if (cls.ClassRounds.Select(x => x.OrderIndex).Distinct().Count() > 1)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Flattens LapsInfo across all classes and returns the highest OrderIndex; laps 0 and 2 in one
	/// class and 1 in another give 2. It returns -1 when no class has laps, which also avoids
	/// calling Max on an empty list. ToList keeps the query from running once for Any and again for
	/// Max.
	/// </summary>
	public int GetMaxLapOrder()
	{
		var laps = Classes.SelectMany(x => x.LapsInfo).ToList();
		return laps.Any() ? laps.Max(x => x.OrderIndex) : -1;
	}
}
