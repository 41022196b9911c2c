/*
 * Carries a speed reading as judge event data, with an optional hill id and an optional capture
 * time.
 */
namespace SelreLin.Servers.Types
{
    public class SpeedDataEventArgs : JudgeDataEventArgs
    {
        public decimal Speed { get; }
        public int? HillId { get; set; }
        public DateTime? Time { get; set; }

        /// <summary>
        /// Delegates with useTime set to true, so readings built this way always get a timestamp.
        /// </summary>
        public SpeedDataEventArgs(decimal speed, int? hillId = null, string? round = null, string? bib = null)
            : this(true, speed, hillId, round, bib)
        {
        }

        /// <summary>
        /// With useTime false, Time stays null and can be set later through its setter.
        /// </summary>
        public SpeedDataEventArgs(
            bool useTime,
            decimal speed,
            int? hillId = null,
            string? round = null,
            string? bib = null) : base(JudgeType.Speed, round, bib)
        {
            Speed = speed;
            HillId = hillId;

            if (useTime)
            {
                DateTime now = DateTime.Now;
                // Drops sub-millisecond ticks. TicksPerMillisecond is 10000, so a tick count
                // ending in 12345 loses its remainder of 2345 and now ends in 10000.
                Time = now.AddTicks(-now.Ticks % TimeSpan.TicksPerMillisecond);
            }
        }
    }
}
