/*
 * Carries a style score as judge event data with optional flight, landing and outrun deductions.
 * The judge type comes from the caller, not a fixed value.
 */
namespace SelreLin.Servers.Types
{
    public class StyleDataEventArgs : JudgeDataEventArgs
    {
        public decimal Style { get; set; }
        public decimal? Flight { get; set; }
        public decimal? Landing { get; set; }
        public decimal? Outrun { get; set; }

        public StyleDataEventArgs(
            JudgeType type,
            decimal style,
            decimal? flight = null,
            decimal? landing = null,
            decimal? outrun = null,
            string? round = null,
            string? bib = null) : base(type, round, bib)
        {
            // Checks run only when at least one deduction is given. A style score alone is
            // accepted without any range check.
            if (flight.HasValue || landing.HasValue || outrun.HasValue)
            {
                // The deductions must add up to 20 minus style, and style must lie between 0 and
                // 20. For example, style 17.5 with 1, 1 and 0.5 passes. If any one deduction is
                // null, the nullable sum is null and never equals the target, so a partial set
                // throws.
                if (flight + landing + outrun != new decimal(20) - style || style > new decimal(20) || style < decimal.Zero)
                    throw new ArgumentException("Invalid style values");
            }

            Style = style;
            Flight = flight;
            Landing = landing;
            Outrun = outrun;
        }
    }
}
