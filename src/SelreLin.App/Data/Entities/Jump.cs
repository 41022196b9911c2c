/*
 * Holds one competitor's jump in one round: distance, speed and wind, five judges' style marks
 * with flight, landing and outrun deductions per judge, gates, status and timing data. It is
 * mapped by Entity Framework to the Rounds table and can be serialized to XML. Every setter
 * returns early when the incoming value equals the stored one; otherwise it stores the value,
 * passing judge marks and distance through DataHelpers and speed and wind through Truncate, and
 * raises PropertyChanged. HasJumped and HasFinished judge progress from these values and the
 * hill's judge count. UpdateWindFlags compares the current timing inputs with a stored snapshot,
 * and CopyFrom, ResetWind and Reset write through the same setters before refreshing those flags.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App;
using System.Windows;
using SelreLin.Core.Data;
using System.ComponentModel.DataAnnotations.Schema;
using SelreLin.Lib.Extensions;
using SelreLin.Lib;



namespace SelreLin.App.Data.Entities;

[Serializable]
[Table("Rounds")]
public class Jump : EntityBase
{
	/// <summary>
	/// Backing fields for the public properties. Each one is written only through its property, so
	/// change notification and sanitizing are not skipped.
	/// </summary>
	private int? _overrideOrder;
	private int _landingValue;
	private decimal? _distance;
	private decimal? _speed;
	private decimal? _wind;
	private decimal? _styleA;
	private decimal? _styleB;
	private decimal? _styleC;
	private decimal? _styleD;
	private decimal? _styleE;
	private decimal? _flightA;
	private decimal? _flightB;
	private decimal? _flightC;
	private decimal? _flightD;
	private decimal? _flightE;
	private decimal? _landingA;
	private decimal? _landingB;
	private decimal? _landingC;
	private decimal? _landingD;
	private decimal? _landingE;
	private decimal? _outrunA;
	private decimal? _outrunB;
	private decimal? _outrunC;
	private decimal? _outrunD;
	private decimal? _outrunE;
	private int? _gate;
	private int? _overrideGate;
	private int? _juryGate;
	private StatusFlag _status;
	private string _reason;
	private bool _fall;
	private bool _overrideQualified;
	private DateTime? _finishTime;
	private DateTime? _speedTime;
	private DateTime? _greenTime;
	private long? _speedTimestamp;
	private long? _landingTimestamp;
	private bool _landingTimestampFallback;
	/// <summary>
	/// Wind-prefixed fields and ReceivedWind form a snapshot that UpdateWindFlags compares against
	/// the live Wind, Distance, SpeedTimestamp, LandingTimestamp and SpeedTime values.
	/// </summary>
	private DateTime? _windSpeedTime;
	private decimal? _receivedWind;
	private decimal? _windDistance;
	private long? _windSpeedTimestamp;
	private long? _windLandingTimestamp;
	/// <summary>
	/// Derived flags, recomputed only by UpdateWindFlags.
	/// </summary>
	private bool _windReady;
	private bool _windFallbackReady;
	private bool _windDirty;
	private int _competitorId;
	private Competitor _competitor;
	private int _roundInfoId;
	private Round _round;

	/// <summary>
	/// XmlSerializer needs a public parameterless constructor to create instances.
	/// </summary>
	public Jump()
	{
	}

	public Jump(Round round, Competitor competitor) : this()
	{
		// Round is assigned before Competitor, so handlers reacting to Competitor's notifications
		// for ClassRound or PreviousJump find Round already set.
		Round = round;
		Competitor = competitor;
	}

	/// <summary>
	/// Dereferences Competitor, so it throws while no competitor is linked.
	/// </summary>
	[NotMapped]
	public bool IsForejump => Competitor.IsForejumper;

	public int? OverrideOrder
	{
		get => _overrideOrder;
		set
		{
			if (_overrideOrder == value) return;
			_overrideOrder = value;
			OnPropertyChanged(nameof(OverrideOrder));
		}
	}

	public int LandingValue
	{
		get => _landingValue;
		set
		{
			if (_landingValue == value) return;
			_landingValue = value;
			OnPropertyChanged(nameof(LandingValue));
		}
	}

	public decimal? Distance
	{
		get => _distance;
		set
		{
			if (_distance == value) return;
			// The equality guard compares the raw incoming value with the stored, already
			// sanitized one, so the stored value may differ from what the caller assigned.
			_distance = DataHelpers.SanitizeDistance(value);
			OnPropertyChanged(nameof(Distance));
		}
	}

	public decimal? Speed
	{
		get => _speed;
		set
		{
			if (_speed == value) return;
			// The value stored is the result of Truncate(1), not the raw input.
			_speed = value.Truncate(1);
			OnPropertyChanged(nameof(Speed));
		}
	}

	public decimal? Wind
	{
		get => _wind;
		set
		{
			if (_wind == value) return;
			// Truncated with 2 before storing, so Wind may not equal the assigned value.
			// UpdateWindFlags compares this stored form with ReceivedWind.
			_wind = value.Truncate(2);
			OnPropertyChanged(nameof(Wind));
		}
	}

	public decimal? StyleA
	{
		get => _styleA;
		set
		{
			if (_styleA == value) return;
			// All fifteen judge fields (style, flight, landing, outrun) go through the same
			// SanitizeStyle helper.
			_styleA = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(StyleA));
		}
	}

	public decimal? StyleB
	{
		get => _styleB;
		set
		{
			if (_styleB == value) return;
			_styleB = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(StyleB));
		}
	}

	public decimal? StyleC
	{
		get => _styleC;
		set
		{
			if (_styleC == value) return;
			_styleC = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(StyleC));
		}
	}

	public decimal? StyleD
	{
		get => _styleD;
		set
		{
			if (_styleD == value) return;
			_styleD = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(StyleD));
		}
	}

	public decimal? StyleE
	{
		get => _styleE;
		set
		{
			if (_styleE == value) return;
			_styleE = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(StyleE));
		}
	}

	public decimal? FlightA
	{
		get => _flightA;
		set
		{
			if (_flightA == value) return;
			_flightA = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(FlightA));
		}
	}

	public decimal? FlightB
	{
		get => _flightB;
		set
		{
			if (_flightB == value) return;
			_flightB = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(FlightB));
		}
	}

	public decimal? FlightC
	{
		get => _flightC;
		set
		{
			if (_flightC == value) return;
			_flightC = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(FlightC));
		}
	}

	public decimal? FlightD
	{
		get => _flightD;
		set
		{
			if (_flightD == value) return;
			_flightD = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(FlightD));
		}
	}

	public decimal? FlightE
	{
		get => _flightE;
		set
		{
			if (_flightE == value) return;
			_flightE = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(FlightE));
		}
	}

	public decimal? LandingA
	{
		get => _landingA;
		set
		{
			if (_landingA == value) return;
			_landingA = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(LandingA));
		}
	}

	public decimal? LandingB
	{
		get => _landingB;
		set
		{
			if (_landingB == value) return;
			_landingB = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(LandingB));
		}
	}

	public decimal? LandingC
	{
		get => _landingC;
		set
		{
			if (_landingC == value) return;
			_landingC = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(LandingC));
		}
	}

	public decimal? LandingD
	{
		get => _landingD;
		set
		{
			if (_landingD == value) return;
			_landingD = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(LandingD));
		}
	}

	public decimal? LandingE
	{
		get => _landingE;
		set
		{
			if (_landingE == value) return;
			_landingE = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(LandingE));
		}
	}

	public decimal? OutrunA
	{
		get => _outrunA;
		set
		{
			if (_outrunA == value) return;
			_outrunA = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(OutrunA));
		}
	}

	public decimal? OutrunB
	{
		get => _outrunB;
		set
		{
			if (_outrunB == value) return;
			_outrunB = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(OutrunB));
		}
	}

	public decimal? OutrunC
	{
		get => _outrunC;
		set
		{
			if (_outrunC == value) return;
			_outrunC = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(OutrunC));
		}
	}

	public decimal? OutrunD
	{
		get => _outrunD;
		set
		{
			if (_outrunD == value) return;
			_outrunD = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(OutrunD));
		}
	}

	public decimal? OutrunE
	{
		get => _outrunE;
		set
		{
			if (_outrunE == value) return;
			_outrunE = DataHelpers.SanitizeStyle(value);
			OnPropertyChanged(nameof(OutrunE));
		}
	}

	public int? Gate
	{
		get => _gate;
		set
		{
			if (_gate == value) return;
			_gate = value;
			OnPropertyChanged(nameof(Gate));
		}
	}

	public int? OverrideGate
	{
		get => _overrideGate;
		set
		{
			if (_overrideGate == value) return;
			_overrideGate = value;
			OnPropertyChanged(nameof(OverrideGate));
		}
	}

	public int? JuryGate
	{
		get => _juryGate;
		set
		{
			if (_juryGate == value) return;
			_juryGate = value;
			// BaseOrJuryGate reads JuryGate, so bindings to it are told to refresh too.
			OnPropertyChanged(nameof(BaseOrJuryGate));
			OnPropertyChanged(nameof(JuryGate));
		}
	}

	public StatusFlag Status
	{
		get => _status;
		set
		{
			if (_status == value) return;
			_status = value;
			OnPropertyChanged(nameof(Status));
		}
	}

	public string Reason
	{
		get => _reason;
		set
		{
			if (_reason == value) return;
			_reason = value;
			OnPropertyChanged(nameof(Reason));
		}
	}

	public bool Fall
	{
		get => _fall;
		set
		{
			if (_fall == value) return;
			_fall = value;
			OnPropertyChanged(nameof(Fall));
		}
	}

	public bool OverrideQualified
	{
		get => _overrideQualified;
		set
		{
			if (_overrideQualified == value) return;
			_overrideQualified = value;
			OnPropertyChanged(nameof(OverrideQualified));
		}
	}

	public DateTime? FinishTime
	{
		get => _finishTime;
		set
		{
			if (_finishTime == value) return;
			_finishTime = value;
			OnPropertyChanged(nameof(FinishTime));
		}
	}

	public DateTime? SpeedTime
	{
		get => _speedTime;
		set
		{
			if (_speedTime == value) return;
			_speedTime = value;
			OnPropertyChanged(nameof(SpeedTime));
		}
	}

	public DateTime? GreenTime
	{
		get => _greenTime;
		set
		{
			if (_greenTime == value) return;
			_greenTime = value;
			OnPropertyChanged(nameof(GreenTime));
		}
	}

	public long? SpeedTimestamp
	{
		get => _speedTimestamp;
		set
		{
			if (_speedTimestamp == value) return;
			_speedTimestamp = value;
			OnPropertyChanged(nameof(SpeedTimestamp));
		}
	}

	public long? LandingTimestamp
	{
		get => _landingTimestamp;
		set
		{
			if (_landingTimestamp == value) return;
			_landingTimestamp = value;
			OnPropertyChanged(nameof(LandingTimestamp));
		}
	}

	public bool LandingTimestampFallback
	{
		get => _landingTimestampFallback;
		set
		{
			if (_landingTimestampFallback == value) return;
			_landingTimestampFallback = value;
			OnPropertyChanged(nameof(LandingTimestampFallback));
		}
	}

	public DateTime? WindSpeedTime
	{
		get => _windSpeedTime;
		set
		{
			if (_windSpeedTime == value) return;
			_windSpeedTime = value;
			OnPropertyChanged(nameof(WindSpeedTime));
		}
	}

	public decimal? ReceivedWind
	{
		get => _receivedWind;
		set
		{
			if (_receivedWind == value) return;
			_receivedWind = value;
			OnPropertyChanged(nameof(ReceivedWind));
		}
	}

	public decimal? WindDistance
	{
		get => _windDistance;
		set
		{
			if (_windDistance == value) return;
			_windDistance = value;
			OnPropertyChanged(nameof(WindDistance));
		}
	}

	public long? WindSpeedTimestamp
	{
		get => _windSpeedTimestamp;
		set
		{
			if (_windSpeedTimestamp == value) return;
			_windSpeedTimestamp = value;
			OnPropertyChanged(nameof(WindSpeedTimestamp));
		}
	}

	public long? WindLandingTimestamp
	{
		get => _windLandingTimestamp;
		set
		{
			if (_windLandingTimestamp == value) return;
			_windLandingTimestamp = value;
			OnPropertyChanged(nameof(WindLandingTimestamp));
		}
	}

	// helper properties
	[NotMapped]
	public bool WindReady
	{
		get => _windReady;
		private set
		{
			if (_windReady == value)
				return;
			_windReady = value;
			OnPropertyChanged(nameof(WindReady));
		}
	}

	[NotMapped]
	public bool WindFallbackReady
	{
		get => _windFallbackReady;
		private set
		{
			if (_windFallbackReady == value)
				return;
			_windFallbackReady = value;
			OnPropertyChanged(nameof(WindFallbackReady));
		}
	}

	[NotMapped]
	public bool WindDirty
	{
		get => _windDirty;
		private set
		{
			if (_windDirty == value)
				return;
			_windDirty = value;
			OnPropertyChanged(nameof(WindDirty));
		}
	}

	[NotMapped]
	public int? BaseOrJuryGate
	{
		// Requires Competitor and its Competition to be set. When ActualCoachRequest is false, the
		// base gate comes from the matching class round, or null if there is none. Otherwise the
		// jury gate is used.
		get
		{
			if (!Competitor.Competition.ActualCoachRequest)
				return ClassRound?.BaseGate;
			return JuryGate;
		}
	}

	/// <summary>
	/// Memo for ClassRound, keyed on the Competitor.Class reference the lookup was made for.
	/// </summary>
	private Class _cachedClass;
	private ClassRound _cachedClassRound;

	[NotMapped]
	public ClassRound ClassRound
	{
		get
		{
			// A new lookup runs only when Competitor.Class is a different reference than last
			// time. Both cache fields start null, so a competitor with no class gets null without
			// searching.
			if (_cachedClass == Competitor.Class)
				return _cachedClassRound;
			_cachedClass = Competitor.Class;
			// Takes the first class round of this round whose Class matches, or null when none
			// does.
			_cachedClassRound = Round.ClassRounds.FirstOrDefault(x => x.Class == _cachedClass);
			return _cachedClassRound;
		}
	}

	private Class _cachedClass2;
	private ClassRound _cachedClassRound2;

	/// <summary>
	/// Same memo scheme as ClassRound, but for the competitor's Class2 with its own cache fields.
	/// </summary>
	[NotMapped]
	public ClassRound ClassRound2
	{
		get
		{
			if (_cachedClass2 == Competitor.Class2)
				return _cachedClassRound2;
			_cachedClass2 = Competitor.Class2;
			_cachedClassRound2 = Round.ClassRounds.FirstOrDefault(x => x.Class == _cachedClass2);
			return _cachedClassRound2;
		}
	}

	/// <summary>
	/// Picks the competition's first hill entry whose Hill equals the hill of the competitor's
	/// class. HasFinished treats a null result as not finished.
	/// </summary>
	[NotMapped]
	public HillInfo HillInfo => Competitor.Competition.HillsInfo.FirstOrDefault(x => x.Hill == Competitor.Class?.Hill);

	/// <summary>
	/// Finds the competitor's jump in the round whose OrderIndex is one lower, e.g. round 3 looks
	/// for round 2. It is null for the first round or when that jump is absent.
	/// </summary>
	[NotMapped]
	public Jump PreviousJump => Competitor.Jumps.FirstOrDefault(x => x.Round.OrderIndex == Round.OrderIndex - 1);

	[NotMapped]
	public Jump NextJump => Competitor.Jumps.FirstOrDefault(x => x.Round.OrderIndex == Round.OrderIndex + 1);

	/// <summary>
	/// Foreign key column for Competitor. XML keeps this id because the navigation property below
	/// is XmlIgnore.
	/// </summary>
	[ForeignKey(nameof(Competitor))]
	public int CompetitorId
	{
		get => _competitorId;
		set
		{
			if (_competitorId == value) return;
			_competitorId = value;
			OnPropertyChanged(nameof(CompetitorId));
		}
	}

	[XmlIgnore]
	public virtual Competitor Competitor
	{
		get => _competitor;
		// Every computed property that reads Competitor is notified, so bindings re-evaluate them
		// after the link changes.
		set
		{
			if (Equals(_competitor, value)) return;
			_competitor = value;
			OnPropertyChanged(nameof(IsForejump));
			OnPropertyChanged(nameof(BaseOrJuryGate));
			OnPropertyChanged(nameof(ClassRound));
			OnPropertyChanged(nameof(ClassRound2));
			OnPropertyChanged(nameof(HillInfo));
			OnPropertyChanged(nameof(PreviousJump));
			OnPropertyChanged(nameof(NextJump));
			OnPropertyChanged(nameof(Competitor));
		}
	}

	[ForeignKey(nameof(Round))]
	public int RoundInfoId
	{
		get => _roundInfoId;
		set
		{
			if (_roundInfoId == value) return;
			_roundInfoId = value;
			OnPropertyChanged(nameof(RoundInfoId));
		}
	}

	[XmlIgnore]
	public virtual Round Round
	{
		get => _round;
		set
		{
			// Reference or Equals comparison, so assigning the same round again raises no events.
			if (Equals(_round, value)) return;
			_round = value;
			OnPropertyChanged(nameof(PreviousJump));
			OnPropertyChanged(nameof(NextJump));
			OnPropertyChanged(nameof(Round));
		}
	}

	/// <summary>
	/// Index 0 to 4 maps to judges A to E. Any other index yields null rather than throwing.
	/// </summary>
	public decimal? GetStyle(int index) => index switch
	{
		0 => StyleA,
		1 => StyleB,
		2 => StyleC,
		3 => StyleD,
		4 => StyleE,
		_ => null
	};

	/// <summary>
	/// Returns one judge's three deductions together. An out-of-range index gives three nulls.
	/// </summary>
	public (decimal? Flight, decimal? Landing, decimal? Outrun) GetDeductions(int index) => index switch
	{
		0 => (FlightA, LandingA, OutrunA),
		1 => (FlightB, LandingB, OutrunB),
		2 => (FlightC, LandingC, OutrunC),
		3 => (FlightD, LandingD, OutrunD),
		4 => (FlightE, LandingE, OutrunE),
		_ => (null, null, null)
	};

	/// <summary>
	/// An index outside 0 to 4 matches no case and changes nothing.
	/// </summary>
	public void SetStyle(int index, decimal? style, decimal? flight, decimal? landing, decimal? outrun)
	{
		switch (index)
		{
			case 0:
				// Clearing first makes the next assignment pass the equality guard whenever style
				// is not null. The style is then sanitized and notified again even if it equals
				// the stored mark.
				StyleA = null;
				StyleA = style;
				FlightA = flight;
				LandingA = landing;
				OutrunA = outrun;
				break;
			case 1:
				StyleB = null;
				StyleB = style;
				FlightB = flight;
				LandingB = landing;
				OutrunB = outrun;
				break;
			case 2:
				StyleC = null;
				StyleC = style;
				FlightC = flight;
				LandingC = landing;
				OutrunC = outrun;
				break;
			case 3:
				StyleD = null;
				StyleD = style;
				FlightD = flight;
				LandingD = landing;
				OutrunD = outrun;
				break;
			case 4:
				StyleE = null;
				StyleE = style;
				FlightE = flight;
				LandingE = landing;
				OutrunE = outrun;
				break;
		}
	}

	/// <summary>
	/// Delegates to the Status extension IsAnyFlag.
	/// </summary>
	public bool HasFlag() => Status.IsAnyFlag();

	/// <summary>
	/// True once the jump is flagged or any measured or scored value exists. A LandingValue of 0
	/// counts as not entered.
	/// </summary>
	public bool HasJumped() =>
		HasFlag() ||
		Speed != null ||
		Distance != null ||
		LandingValue > 0 ||
		Speed != null ||
		Wind != null ||
		StyleA != null ||
		StyleB != null ||
		StyleC != null ||
		StyleD != null ||
		StyleE != null;

	/// <summary>
	/// Requires Round to be set, because it reads Round.ActualStyleEnabled.
	/// </summary>
	public bool HasFinished(bool requireWind)
	{
		var hillInfo = HillInfo;
		if (hillInfo == null)
			return false;

		// The judge count sets which style marks are required.
		var judgeCount = hillInfo.NumJudges;
		var noStyle = !Round.ActualStyleEnabled;

		// Because && binds tighter than ||, a flagged jump is finished on its own. Otherwise the
		// jump must have a distance and a wind value, unless wind is not required, is disabled for
		// the class round, or is disabled globally. Each judge up to the count needs a style mark;
		// with 3 judges, StyleA to StyleC are needed and StyleD and StyleE are skipped because 3 <
		// 4. With style disabled no marks are needed. A count of -1 instead demands a LandingValue
		// above 0.
		return
			HasFlag() ||
			HasJumped() &&
			Distance != null &&
			(Wind != null || !requireWind || ClassRound?.EnableWind != true || !CompetitionOptions.Instance.EnableWind) &&
			(noStyle || StyleE != null || judgeCount < 5) &&
			(noStyle || StyleD != null || judgeCount < 4) &&
			(noStyle || StyleC != null || judgeCount < 3) &&
			(noStyle || StyleB != null || judgeCount < 2) &&
			(noStyle || StyleA != null || judgeCount < 1) &&
			(noStyle || LandingValue > 0 || judgeCount != -1);
	}

	/// <summary>
	/// The three flags are computed in this order because WindReady reads WindFallbackReady and
	/// WindDirty reads WindReady.
	/// </summary>
	public void UpdateWindFlags()
	{
		// Fallback case: a distance and a GreenTime exist, but none of the speed timestamp,
		// landing timestamp or speed time does.
		WindFallbackReady =
			Distance != null &&
			SpeedTimestamp == null &&
			LandingTimestamp == null &&
			SpeedTime == null &&
			GreenTime != null;

		// Ready when a distance exists together with at least one timing input, or when the
		// fallback case holds.
		WindReady =
			Distance != null &&
			(SpeedTimestamp != null ||
			LandingTimestamp != null ||
			SpeedTime != null) ||
			WindFallbackReady;

		// Dirty when ready and any live input differs from its snapshot. A landing timestamp
		// difference counts only when there is no speed timestamp or LandingTimestampFallback is
		// false.
		WindDirty =
			WindReady &&
			(Wind != ReceivedWind ||
			Distance != WindDistance ||
			SpeedTimestamp != WindSpeedTimestamp ||
			LandingTimestamp != WindLandingTimestamp &&
			(SpeedTimestamp == null ||
			!LandingTimestampFallback) ||
			SpeedTime != WindSpeedTime);
	}

	/// <summary>
	/// A null source clears every wind field and sets the fallback flag to false. The flags are
	/// then recomputed so they match the copied values.
	/// </summary>
	private void CopyWindFrom(Jump jump)
	{
		Wind = jump?.Wind;
		SpeedTime = jump?.SpeedTime;
		SpeedTimestamp = jump?.SpeedTimestamp;
		LandingTimestamp = jump?.LandingTimestamp;
		LandingTimestampFallback = jump?.LandingTimestampFallback ?? false;
		ReceivedWind = jump?.ReceivedWind;
		WindDistance = jump?.WindDistance;
		WindSpeedTime = jump?.WindSpeedTime;
		WindSpeedTimestamp = jump?.WindSpeedTimestamp;
		WindLandingTimestamp = jump?.WindLandingTimestamp;
		UpdateWindFlags();
	}

	/// <summary>
	/// Copies all scoring, gate, status and timing values through the setters, so sanitizing and
	/// notifications run again. OverrideOrder, the ids and the Competitor and Round links are left
	/// unchanged. A null source resets values to null, 0, false or StatusFlag.None.
	/// </summary>
	public void CopyFrom(Jump jump)
	{
		Distance = jump?.Distance;
		LandingValue = jump?.LandingValue ?? 0;
		Speed = jump?.Speed;
		Gate = jump?.Gate;
		OverrideGate = jump?.OverrideGate;
		JuryGate = jump?.JuryGate;
		StyleA = jump?.StyleA;
		StyleB = jump?.StyleB;
		StyleC = jump?.StyleC;
		StyleD = jump?.StyleD;
		StyleE = jump?.StyleE;
		Status = jump?.Status ?? StatusFlag.None;
		Reason = jump?.Reason;
		Fall = jump?.Fall ?? false;
		OverrideQualified = jump?.OverrideQualified ?? false;
		FinishTime = jump?.FinishTime;
		GreenTime = jump?.GreenTime;
		FlightA = jump?.FlightA;
		FlightB = jump?.FlightB;
		FlightC = jump?.FlightC;
		FlightD = jump?.FlightD;
		FlightE = jump?.FlightE;
		LandingA = jump?.LandingA;
		LandingB = jump?.LandingB;
		LandingC = jump?.LandingC;
		LandingD = jump?.LandingD;
		LandingE = jump?.LandingE;
		OutrunA = jump?.OutrunA;
		OutrunB = jump?.OutrunB;
		OutrunC = jump?.OutrunC;
		OutrunD = jump?.OutrunD;
		OutrunE = jump?.OutrunE;
		CopyWindFrom(jump);
	}

	/// <summary>
	/// Clears only the wind inputs and snapshot, leaving distance, marks and status as they are.
	/// </summary>
	public void ResetWind()
	{
		CopyWindFrom(null);
	}

	/// <summary>
	/// Clears everything CopyFrom writes while keeping the jump linked to its competitor and round.
	/// </summary>
	public void Reset()
	{
		CopyFrom(null);
	}
}
