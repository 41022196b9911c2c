/*
 * Carries a competitor's measurements by bib, with an optional comment and who measured them; the
 * round is always null.
 */
namespace SelreLin.Servers.Types;

public class MeasurementsDataEventArgs : JudgeDataEventArgs
{
    public MeasurementsDataEventArgs(string bib, string? comment, string? measuredBy, decimal? height, decimal? crotch, decimal? arm, decimal? neck, decimal? foot, decimal? skis)
        : base(JudgeType.Measurements, null, bib)
    {
        // Time is not passed in but taken from the local clock, so it records when this object was
        // created.
        Time        = DateTime.Now;
        Comment     = comment;
        MeasuredBy  = measuredBy;
        Height      = height;
        Crotch      = crotch;
        Arm         = arm;
        Neck        = neck;
        Foot        = foot;
        Skis        = skis;
    }

    public DateTime Time { get; set; }
    public string? Comment { get; set; }
    public string? MeasuredBy { get; set; }
    public decimal? Height { get; set; }
    public decimal? Crotch { get; set; }
    public decimal? Arm { get; set; }
    public decimal? Neck { get; set; }
    public decimal? Foot { get; set; }
    public decimal? Skis { get; set; }
}
