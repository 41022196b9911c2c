/*
 * Carries a wind value and distance for one jump as judge event data under the wind judge type,
 * with two optional timestamps.
 */
namespace SelreLin.Servers.Types
{
    public class WindDataEventArgs(
        decimal? value,
        decimal? distance,
        long? time1,
        long? time2,
        string? round,
        string? bib) : JudgeDataEventArgs(JudgeType.Wind, round, bib)
    {
        public decimal? Wind { get; set; } = value;
        public decimal? Distance { get; set; } = distance;
        /// <summary>
        /// Only positive timestamps are kept. Null, 0 and negative values all become null, so 0
        /// cannot stand for a real time. A value of 5 stays 5.
        /// </summary>
        public long? Time1 { get; set; } = time1 > 0 ? time1 ?? default(long?) : null;
        public long? Time2 { get; set; } = time2 > 0 ? time2 ?? default(long?) : null;
    }
}
