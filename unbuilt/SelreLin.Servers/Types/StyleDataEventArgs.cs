/*
 * Carries a style score with an optional split into flight, landing and outrun parts.
 */
namespace SelreLin.Servers.Types;

public class StyleDataEventArgs : JudgeDataEventArgs
{
    public StyleDataEventArgs(JudgeType type, decimal style, decimal? flight = default, decimal? landing = default, decimal? outrun = default, string? round = null, string? bib = null)
        : base(type, round, bib)
    {
        // Once any part is given all three must be, since a null part makes the sum null; e.g.
        // style 17.5 needs parts totalling 2.5. Style outside 0 to 20 is rejected only here.
        if (flight.HasValue || landing.HasValue || outrun.HasValue)
        {
            decimal? total = (flight + landing) + outrun;
            var styleTotal = 20 - style;
            if (total != styleTotal || style > 20 || style < decimal.Zero)
            {
                throw new ArgumentException("Invalid style values");
            }
        }

        Style = style;
        Flight = flight;
        Landing = landing;
        Outrun = outrun;
    }

    public decimal Style { get; set; }
    public decimal? Flight { get; set; }
    public decimal? Landing { get; set; }
    public decimal? Outrun { get; set; }
}
