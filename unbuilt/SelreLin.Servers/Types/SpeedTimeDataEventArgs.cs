/*
 * Carries one timestamp under the TimestampSpeed judge type with optional round and bib.
 */
namespace SelreLin.Servers.Types;

public class SpeedTimeDataEventArgs : JudgeDataEventArgs
{
    public SpeedTimeDataEventArgs(long timestamp, string? round = null, string? bib = null)
        : base(JudgeType.TimestampSpeed, round, bib)
    {
        Timestamp = timestamp;
    }

    public long Timestamp { get; }
}
