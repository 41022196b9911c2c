/*
 * Carries a raw speed timestamp as judge event data under the timestamp-speed judge type, with an
 * optional round and bib.
 */
namespace SelreLin.Servers.Types
{
    public class SpeedTimeDataEventArgs(long timestamp, string? round = null, string? bib = null) : JudgeDataEventArgs(JudgeType.TimestampSpeed, round, bib)
    {
        public long Timestamp { get; } = timestamp;
    }
}
