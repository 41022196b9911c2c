/*
 * Carries one distance reading as judge event data under the distance judge type. It can also hold
 * an optional landing timestamp and a flag saying that timestamp is a fallback value.
 */
namespace SelreLin.Servers.Types
{
    public class DistanceDataEventArgs : JudgeDataEventArgs
    {
        public decimal Distance { get; set; }
        public long? LandingTimestamp { get; set; }
        public bool LandingTimestampFallback { get; set; }

        /// <summary>
        /// Only value is required, and the constructor copies each argument unchanged. A round and
        /// bib left out stay null in the base class.
        /// </summary>
        public DistanceDataEventArgs(
            decimal value,
            long? landingTimestamp = null,
            bool timestampFallback = false,
            string? round = null,
            string? bib = null) : base(JudgeType.Distance, round, bib)
        {
            Distance = value;
            LandingTimestamp = landingTimestamp;
            LandingTimestampFallback = timestampFallback;
        }
    }
}
