/*
 * JSON shapes for wind data. A WindStatus holds a time, overall values, hill info and an array of
 * readings. WindResult holds the wind value tied to one jump, and WindMessage wraps a status.
 * Every member is optional except the two plain values in WindStatus.
 */
using System.Text.Json.Serialization;

namespace SelreLin.Servers.Types
{
    public class WindStatus
    {
        public long Time { get; set; }
        public decimal? Tws { get; set; }
        public bool Alarm { get; set; }
        public WindHill? Hill { get; set; }
        public WindValue[]? Wind { get; set; }
    }

    public class WindHill
    {
        public WindHillMode? Mode { get; set; }

        /// <summary>
        /// Kept only so old messages still bind. New code reads the side from each WindValue
        /// instead.
        /// </summary>
        [Obsolete("Replaced by WindValue.Side")]
        public string? Direction { get; set; }

        public decimal? Kpoint { get; set; }
        public decimal? HillSize { get; set; }
    }

    /// <summary>
    /// One reading with three components, a speed value and integer alarm and side codes.
    /// </summary>
    public class WindValue
    {
        public decimal? X { get; set; }
        public decimal? Y { get; set; }
        public decimal? Z { get; set; }
        public decimal? Tws { get; set; }
        public int? Alarm { get; set; }
        public int? Side { get; set; }

        /// <summary>
        /// A null Alarm compares false, so an absent alarm code counts as no alarm, and so do 0 and
        /// negative codes.
        /// </summary>
        public bool HasAlarm() => Alarm > 0;
    }

    public class WindResult
    {
        public string? Round { get; set; }
        public string? Bib { get; set; }
        public decimal? Tws { get; set; }
        public decimal? Distance { get; set; }
        /// <summary>
        /// Two raw timestamps for the jump, kept as received.
        /// </summary>
        public long? Time1 { get; set; }
        public long? Time2 { get; set; }
    }

    public class WindMessage
    {
        public WindStatus? Status { get; set; }
    }
}
