/*
 * Models the TV data feed. The shapes include information, start-list, result-list, team-list and
 * single-athlete responses, plus live Message updates that can carry speed, distance, light and
 * gate info, status, one athlete's result or a DSQ/NPS event. TvMessageEventArgs carries one
 * Message to event handlers. Most members are required and init-only, so an instance must be fully
 * filled when created and cannot change afterwards. The exceptions are Message's settable
 * sections, StatusType's Group and Hill, and TeamName. Result types extend start-list types, which
 * extend a shared base, so a result athlete also has the bib, name and previous-round fields.
 */
namespace SelreLin.Servers.Types
{
    /// <summary>
    /// Message is init-only, so handlers share one message reference and cannot swap it for
    /// another.
    /// </summary>
    public class TvMessageEventArgs(Tv.Message message) : EventArgs
    {
        public Tv.Message Message { get; init; } = message;
    }

    namespace Tv
    {
        /// <summary>
        /// Two event kinds, DSQ and NPS. The other four names are aliases with the same two numeric
        /// values.
        /// </summary>
        public enum MessageEventType
        {
            DSQ,
            NPS,
            Dsq = DSQ,
            Nps = NPS,
            Disqualify = DSQ,
            MarkAbsent = NPS
        }

        /// <summary>
        /// A disqualification or absence event about one athlete. Data is a required free-text
        /// payload.
        /// </summary>
        public class MessageEvent
        {
            public required MessageEventType Type { get; init; }
            public required ListAthleteTypeBase Athlete { get; init; }
            public required string Data { get; init; }
        }

        /// <summary>
        /// A live update in which any mix of sections may be set. Each section is settable and
        /// starts out null.
        /// </summary>
        public class Message
        {
            public DecimalType? Speed { get; set; }
            public DecimalType? Distance { get; set; }
            public InfoType? Info { get; set; }
            public StatusType? Status { get; set; }
            public ResultListAthleteType? Athlete { get; set; }
            public MessageEvent? Event { get; set; }

            /// <summary>
            /// True when any of the five data sections is set. Event is not checked, so a message
            /// carrying only an Event reports false.
            /// </summary>
            public bool IsValid()
            {
                return Speed != null || Distance != null || Info != null || Status != null || Athlete != null;
            }
        }

        /// <summary>
        /// Wraps one read-only decimal so that speed and distance appear as nested objects.
        /// </summary>
        public class DecimalType(decimal value)
        {
            public decimal Value { get; } = value;
        }

        /// <summary>
        /// Current event, round and class, all required. Group and hill may be left unset.
        /// </summary>
        public class StatusType
        {
            public required EventType Event { get; init; }
            public required RoundType Round { get; init; }
            public required IdNameType Class { get; init; }
            public IdNameType? Group { get; init; }
            public IdNameType? Hill { get; init; }
        }

        /// <summary>
        /// Gate, gate points, wind and points to beat may be null. The three light values are
        /// always present.
        /// </summary>
        public class InfoType
        {
            public required decimal? Gate { get; init; }
            public required decimal? PointsGate { get; init; }
            public required decimal? Wind { get; init; }
            public required decimal? ToBeat { get; init; }
            public required int LightPhase { get; init; }
            public required int LightTime { get; init; }
            public required bool LightCurrent { get; init; }
        }

        /// <summary>
        /// One style score that may be missing, plus whether it counted toward the result.
        /// </summary>
        public class StyleType(decimal? value, bool counted)
        {
            public decimal? Value { get; } = value;
            public bool Counted { get; } = counted;
        }

        /// <summary>
        /// Event, rounds and classes must be given. Groups and Hills start as empty lists when not
        /// set.
        /// </summary>
        public class InformationResponse
        {
            public required EventType Event { get; init; }
            public required List<RoundType> Rounds { get; init; }
            public required List<ClassAthletesType> Classes { get; init; }
            public List<IdNameType> Groups { get; init; } = [];
            public List<InformationHillType> Hills { get; init; } = [];
        }

        public class EventType
        {
            public required string Name { get; init; }
            public required bool Teams { get; init; }
            public required bool NordicCombined { get; init; }
        }

        /// <summary>
        /// Data for one hill together with its jury and judge lists.
        /// </summary>
        public class InformationHillType
        {
            public required HillDataType HillData { get; init; }
            public required List<OfficialType> Jury { get; init; }
            public required List<OfficialType> Judges { get; init; }
        }

        /// <summary>
        /// Only Id, Name and KPoint are guaranteed values. The remaining hill figures and factors
        /// are required but may be null.
        /// </summary>
        public class HillDataType
        {
            public required int Id { get; init; }
            public required string Name { get; init; }
            public required int KPoint { get; init; }
            public required int? HillSize { get; init; }
            public required decimal? JuryDistance { get; init; }
            public required decimal? MeterValue { get; init; }
            public required decimal? GateFactor { get; init; }
            public required decimal? GateDistanceFactor { get; init; }
            public required decimal? HillRecord { get; init; }
            public required decimal? HeadFactor { get; init; }
            public required decimal? TailFactor { get; init; }
        }

        public class OfficialType
        {
            public required string Type { get; init; }
            public required string Name { get; init; }
        }

        /// <summary>
        /// Counted marks whether the round enters the result.
        /// </summary>
        public class RoundType
        {
            public required int Id { get; init; }
            public required string Name { get; init; }
            public required bool Counted { get; init; }
        }

        public class IdNameType
        {
            public required int Id { get; init; }
            public required string Name { get; init; }
        }

        /// <summary>
        /// A class, inheriting Id and Name, together with the athletes in it.
        /// </summary>
        public class ClassAthletesType : IdNameType
        {
            public required List<ListAthleteTypeBase> Athletes { get; init; }
        }

        /// <summary>
        /// Previous and next rounds are required and cannot be null, unlike most optional fields
        /// elsewhere.
        /// </summary>
        public class StartListResponse
        {
            public required IdNameType Class { get; init; }
            public required RoundType Round { get; init; }
            public required RoundType PrevRound { get; init; }
            public required RoundType NextRound { get; init; }
            public required List<StartListAthleteType> Athletes { get; init; }
        }

        public class ResultListResponse
        {
            public required IdNameType Class { get; init; }
            public required RoundType Round { get; init; }
            public required RoundType PrevRound { get; init; }
            public required RoundType NextRound { get; init; }
            public required List<ResultListAthleteType> Athletes { get; init; }
        }

        /// <summary>
        /// The team forms of the start and result lists keep the class and round framing but list
        /// teams instead of athletes.
        /// </summary>
        public class TeamStartListResponse
        {
            public required IdNameType Class { get; init; }
            public required RoundType Round { get; init; }
            public required RoundType PrevRound { get; init; }
            public required RoundType NextRound { get; init; }
            public required List<StartListTeamType> Teams { get; init; }
        }

        public class TeamResultListResponse
        {
            public required IdNameType Class { get; init; }
            public required RoundType Round { get; init; }
            public required RoundType PrevRound { get; init; }
            public required RoundType NextRound { get; init; }
            public required List<ResultListTeamType> Teams { get; init; }
        }

        public class AthleteResponse
        {
            public required ResultListAthleteType Athlete { get; init; }
        }

        /// <summary>
        /// Identity and club fields shared by every athlete shape. Only TeamName may be left out.
        /// </summary>
        public class ListAthleteTypeBase
        {
            public required int Id { get; init; }
            public required string Bib { get; init; }
            public required string Firstname { get; init; }
            public required string Lastname { get; init; }
            public required string Club { get; init; }
            public required string Team { get; init; }
            public string? TeamName { get; init; }
        }

        /// <summary>
        /// Adds the start status and previous-round rank, points and distance. The three
        /// previous-round values may be null.
        /// </summary>
        public class StartListAthleteType : ListAthleteTypeBase
        {
            public required string Status { get; init; }
            public required int? PrevRank { get; init; }
            public required decimal? PrevPoints { get; init; }
            public required decimal? PrevDistance { get; init; }
        }

        /// <summary>
        /// Adds current rank, points, gate and wind points, gap behind, distance, per-judge style
        /// scores and a time difference. All are required, and most may be null.
        /// </summary>
        public class ResultListAthleteType : StartListAthleteType
        {
            public required int? Rank { get; init; }
            public required decimal? Points { get; init; }
            public required decimal? PointsGate { get; init; }
            public required decimal? PointsWind { get; init; }
            public required decimal? Behind { get; init; }
            public required decimal? Distance { get; init; }
            /// <summary>
            /// One StyleType per judge score. Each entry's Counted flag marks whether that score
            /// was used.
            /// </summary>
            public required StyleType[] Style { get; init; }
            public required int? TimeDiff { get; init; }
        }

        public class ListTeamTypeBase
        {
            public required int Id { get; init; }
            public required string Bib { get; init; }
            public required string Name { get; init; }
        }

        /// <summary>
        /// Team lists follow the same chain as athletes, from base identity to previous-round
        /// values to current results.
        /// </summary>
        public class StartListTeamType : ListTeamTypeBase
        {
            public required int? PrevRank { get; init; }
            public required decimal? PrevPoints { get; init; }
        }

        public class ResultListTeamType : StartListTeamType
        {
            public required int? Rank { get; init; }
            public required decimal? Points { get; init; }
            public required decimal? Behind { get; init; }
            public required int? TimeDiff { get; init; }
        }
    }
}
