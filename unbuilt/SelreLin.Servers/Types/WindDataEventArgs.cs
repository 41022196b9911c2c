/*
 * Carries a wind value with optional distance and two times under the Wind type.
 */
namespace SelreLin.Servers.Types;

public class WindDataEventArgs : JudgeDataEventArgs
{
    public WindDataEventArgs(decimal value, decimal? distance, long? time1, long? time2, string round, string bib)
        : base(JudgeType.Wind, round, bib)
    {
        Wind        = value;
        Distance    = distance;
        // Zero, negative or null times are stored as null: 0 gives null, while 1500 is kept.
        Time1       = time1 > 0 ? time1 : null;
        Time2       = time2 > 0 ? time2 : null;
    }

    public decimal Wind { get; set; }
    public decimal? Distance { get; set; }
    public long? Time1 { get; set; }
    public long? Time2 { get; set; }
}
