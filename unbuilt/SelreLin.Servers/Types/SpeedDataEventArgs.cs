/*
 * Carries a speed reading with an optional hill id, round and bib under the Speed type.
 */
namespace SelreLin.Servers.Types;

public class SpeedDataEventArgs : JudgeDataEventArgs
{
    public SpeedDataEventArgs(bool useTime, decimal speed, int? hillId = default, string? round = null, string? bib = null)
        : base(JudgeType.Speed, round, bib)
    {
        Speed = speed;
        HillId = hillId;

        // useTime false leaves Time null; the overload without useTime passes true, so it always
        // stamps local DateTime.Now.
        if (useTime)
        {
            Time = DateTime.Now;
        }
    }

    public SpeedDataEventArgs(decimal speed, int? hillId = default, string? round = null, string? bib = null)
        : this(true, speed, hillId, round, bib)
    { }

    public decimal Speed { get; }
    public int? HillId { get; set; }
    public DateTime? Time { get; set; }
}
