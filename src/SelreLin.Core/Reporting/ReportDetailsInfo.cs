/*
 * Holds the title, details text, times and logo images for a report header or footer. ShowDetails
 * starts as true, and ProcessingTime is fixed when the object is constructed.
 */
namespace SelreLin.Core.Reporting;

/// <summary>
/// Information for a header or footer of a report.
/// </summary>
public class ReportDetailsInfo
{
    public string? Title { get; set; }
    public string? DetailsTitle { get; set; }
    public string? DetailsInfo1 { get; set; }
    public string? DetailsInfo2 { get; set; }
    public DateTime? DetailsStartTime { get; set; }
    public TimeOnly? DetailsEndTime { get; set; }
    public byte[]? DetailsLogo1 { get; set; }
    public byte[]? DetailsLogo2 { get; set; }
    public byte[]? DetailsLogoFooter { get; set; }
    public bool ShowDetails { get; set; } = true;

    /// <summary>
    /// Read-only and set by the initializer, so it holds the local time at which this instance was
    /// created.
    /// </summary>
    public DateTime? ProcessingTime { get; } = DateTime.Now;

    public ReportDetailsInfo()
    {

    }
}
