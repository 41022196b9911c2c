/*
 * Defines the object shapes for EXM messages and responses, which are meant for JSON. Each is
 * wrapped in a class with a single EXM property, so the payload sits under an "EXM" key.
 * ExmMessage and ExmResponse make every member nullable, so one message carries only the sections
 * it needs. The nested section types mark their members required: an object initializer must set
 * them all, and System.Text.Json deserialization fails if the JSON lacks one. Nullable required
 * members must still be present, but they may be null.
 */
using System.Text.Json.Serialization;

namespace SelreLin.Servers.Types
{
    /// <summary>
    /// Outer envelope for an outgoing or incoming message. The whole message sits under the EXM
    /// property.
    /// </summary>
    public class ExmMessageWrapper
    {
        public ExmMessage EXM { get; set; }
    }

    public class ExmMessage
    {
        /// <summary>
        /// A null member is simply absent from the message. Callers choose MessageType and fill
        /// only the sections that type uses.
        /// </summary>
        public ExmMessageType? MessageType { get; set; }
        public string? CompetitionCode { get; set; }
        public string? MessageId { get; set; }
        public bool? IsCorrection { get; set; }
        public string? AthleteCode { get; set; }
        public string? Heat { get; set; }
        public ExmBaseInfo? BaseInfo { get; set; }
        public ExmCurrent? Current { get; set; }
        public ExmBool? Finished { get; set; }
        public ExmDecimal? Speed { get; set; }
        public ExmDistance? Distance { get; set; }
        public ExmFall? Fall { get; set; }
        public ExmDecimal? Wind { get; set; }
        /// <summary>
        /// Each entry carries its judge position, so the order of this list has no effect on which
        /// judge a score belongs to.
        /// </summary>
        public List<ExmJudgePoints>? JudgePoints { get; set; }
        public ExmIrm? IRM { get; set; }
        /// <summary>
        /// Holds per-athlete results for a heat. Unlike the top-level fields, every member of each
        /// entry is required.
        /// </summary>
        public List<ExmHeatData>? HeatData { get; set; }
    }

    /// <summary>
    /// Envelope for replies, mirroring ExmMessageWrapper with the reply under EXM.
    /// </summary>
    public class ExmResponseWrapper
    {
        public ExmResponse EXM { get; set; }
    }

    public class ExmResponse
    {
        /// <summary>
        /// IsOk and ErrorDescription report success or failure. The list and data members are
        /// filled only for the kind of data the reply returns.
        /// </summary>
        public bool? IsOk { get; set; }
        public string? ErrorDescription { get; set; }
        public string? MessageID { get; set; }
        public ExmEventData? EventData { get; set; }
        public ExmStartlistEntry[]? Startlist { get; set; }
        public ExmSchedule[]? Schedule { get; set; }
        public ExmHillData? HillData { get; set; }
        public ExmOfficial[]? JuryJP { get; set; }
        public ExmOfficial[]? JuryCC { get; set; }
        public ExmOfficial[]? Judges { get; set; }
    }

    /// <summary>
    /// Start-light state, light timing, base gate and wind for the current moment. All four members
    /// are required.
    /// </summary>
    public class ExmBaseInfo
    {
        public required StartlightType Startlight { get; set; }

        /// <summary>
        /// Four light phases numbered 0 to 3. The descriptive names are aliases that share those
        /// numbers.
        /// </summary>
        public enum PhaseType
        {
            OFF = 0,
            RED = 1,
            YELLOW = 2,
            GREEN = 3,
            None = OFF,
            Startlights = RED,
            Yellow = YELLOW,
            Jump = GREEN
        }

        public class StartlightType
        {
            public required PhaseType Phase { get; set; }
            /// <summary>
            /// Value must be assigned, but it may be null, for example when the phase carries no
            /// count.
            /// </summary>
            public required int? Value { get; set; }
        }

        public required StartlightTimesType StartlightTimes { get; set; }

        /// <summary>
        /// Four required timing values, one per light stage. Yellow has a minimum and a maximum
        /// instead of one value.
        /// </summary>
        public class StartlightTimesType
        {
            public required int Red { get; set; }
            public required int YellowMin { get; set; }
            public required int YellowMax { get; set; }
            public required int Green { get; set; }
        }

        public required int BaseGate { get; set; }

        public required WindType Wind { get; set; }

        public class WindType
        {
            public required decimal TanWind3 { get; set; }
        }
    }

    public class ExmCurrent
    {
        /// <summary>
        /// Both the next and the current athlete must be supplied together.
        /// </summary>
        public required ExmAthlete NextAthlete { get; set; }
        public required ExmAthlete CurrentAthlete { get; set; }
    }

    public class ExmAthlete
    {
        /// <summary>
        /// Code is required, so initializers and JSON must still supply it. The empty default does
        /// not remove that need.
        /// </summary>
        public required string Code { get; set; } = "";
        public required int GateJury { get; set; }
        /// <summary>
        /// GateCoach and IsCoachRequest must be present but may be null when no coach request
        /// applies.
        /// </summary>
        public required int? GateCoach { get; set; }
        public required bool? IsCoachRequest { get; set; }
    }

    /// <summary>
    /// ExmBool, ExmDecimal, ExmDistance and ExmFall wrap single values. Each becomes a nested
    /// object with a Value or IsFall member rather than a bare JSON value.
    /// </summary>
    public class ExmBool
    {
        public required bool Value { get; set; }
    }

    public class ExmDecimal
    {
        public required decimal Value { get; set; }
    }

    public class ExmDistance
    {
        public required decimal Value { get; set; }
        /// <summary>
        /// IsManual must be set but may be null alongside the distance value.
        /// </summary>
        public required bool? IsManual { get; set; }
    }

    public class ExmFall
    {
        public required bool IsFall { get; set; }
    }

    public class ExmJudgePoints
    {
        /// <summary>
        /// Judge position, with the total Value and three deduction parts for flight, landing and
        /// outrun.
        /// </summary>
        public required int Pos { get; set; }
        public required decimal Value { get; set; }
        public required decimal DeductionFlight { get; set; }
        public required decimal DeductionLanding { get; set; }
        public required decimal DeductionOutrun { get; set; }
    }

    /// <summary>
    /// IRM status for an athlete: a type with a rule and reason text, all three required.
    /// </summary>
    public class ExmIrm
    {
        public required ExmIrmType IRMType { get; set; }
        public required string Rule { get; set; }
        public required string Reason { get; set; }
    }

    public class ExmHeatData
    {
        public required ExmAthlete Athlete { get; set; }
        public required ExmDecimal Speed { get; set; }
        public required ExmDistance Distance { get; set; }
        public required ExmFall Fall { get; set; }
        public required List<ExmJudgePoints> JudgePoints { get; set; }
        public required ExmDecimal Wind { get; set; }
        public required ExmIrm IRM { get; set; }
    }

    /// <summary>
    /// Event description as sent back in responses. Dates are kept as the raw strings received, not
    /// parsed.
    /// </summary>
    public class ExmEventData
    {
        public string? Title { get; set; }
        public string? Title2 { get; set; }
        public string? Title3 { get; set; }
        public string? Place { get; set; }
        public string? Country { get; set; }
        public string? DateTraining { get; set; }
        public string? DateJP { get; set; }
        public string? DateCC { get; set; }
        public string? DatePCR { get; set; }
        public string? Gender { get; set; }
        public string? Discipline { get; set; }
        public string? Format { get; set; }
        public string? FISCategory { get; set; }
        public List<string>? Heats { get; set; }
    }

    /// <summary>
    /// Startorder and Bib are plain ints, so they read as 0 when the JSON leaves them out.
    /// </summary>
    public class ExmStartlistEntry
    {
        public string? AthleteCode { get; set; }
        public string? Lastname { get; set; }
        public string? Firstname { get; set; }
        public string? FISCode { get; set; }
        public string? NOC { get; set; }
        public string? Club { get; set; }
        public string? Gender { get; set; }
        public string? Birthdate { get; set; }
        public int Startorder { get; set; }
        public int Bib { get; set; }
    }

    public class ExmSchedule
    {
        /// <summary>
        /// Heat defaults to an empty string instead of null when absent.
        /// </summary>
        public string Heat { get; set; } = "";
        public string? Date { get; set; }
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public bool? IsFollowing { get; set; }
    }

    /// <summary>
    /// Hill geometry and scoring factors. KPoint and HillSize are whole numbers, while HillSize95
    /// and MeterValue are decimals.
    /// </summary>
    public class ExmHillData
    {
        public string? Name { get; set; }
        public int KPoint { get; set; }
        public int HillSize { get; set; }
        public decimal HillSize95 { get; set; }
        public decimal MeterValue { get; set; }
        public decimal? FactorGate { get; set; }
        public decimal? FactorWindHead { get; set; }
        public decimal? FactorWindTail { get; set; }
        public ExmHillGate[]? Gates { get; set; }
    }

    /// <summary>
    /// Maps a gate range to one distance expressed in whole centimetres.
    /// </summary>
    public class ExmHillGate
    {
        public int LowerGate { get; set; }
        public int UpperGate { get; set; }
        public int DistanceInCM { get; set; }
    }

    public class ExmOfficial
    {
        public int Order { get; set; }
        public string? Function { get; set; }
        public string? Lastname { get; set; }
        public string? Firstname { get; set; }
        public string? NOC { get; set; }
    }
}
