/*
 * Carries a distance judge result with an optional landing timestamp, round and bib, under the
 * Distance judge type.
 */
namespace SelreLin.Servers.Types;

public class DistanceDataEventArgs : JudgeDataEventArgs
{
    public DistanceDataEventArgs(decimal value, long? landingTimestamp = default, string? round = null, string? bib = null)
        : base(JudgeType.Distance, round, bib)
    {
        Distance = value;
        LandingTimestamp = landingTimestamp;
    }

    public decimal Distance { get; set; }
    public long? LandingTimestamp { get; set; }
}
