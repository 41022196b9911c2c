/*
 * A flat CSV row for one course, used both by CourseExporter and by CourseImporter. Name is the
 * only required column. The four measurements are optional nullable decimals converted by
 * DecimalConverter. HeightDiff, MaximumClimb and TotalClimb use the short headers "HD", "MC" and
 * "TC".
 */
using CsvHelper.Configuration.Attributes;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.TypeConverters;
using SelreLin.App.Data.Entities;

namespace SelreLin.App.ImportExport;

public class IntermediateCourse
{
    /// <summary>
    /// CsvHelper uses this constructor when reading rows in CourseImporter.
    /// </summary>
    public IntermediateCourse() { }

    public IntermediateCourse(Course course) 
    {
        Name = course.Name;
        Distance = course.Distance;
        HeightDiff = course.HeightDiff;
        MaximumClimb= course.MaximumClimb;
        TotalClimb= course.TotalClimb;
    }

    /// <summary>
    /// Name is not marked Optional, so reading a file without a "Name" header fails.
    /// </summary>
    [Name("Name")]
    public string? Name { get; set; }
    [Name("Distance"), Optional, TypeConverter(typeof(DecimalConverter))]
    public decimal? Distance { get; set; }
    [Name("HD"), Optional, TypeConverter(typeof(DecimalConverter))]
    public decimal? HeightDiff { get; set; }
    [Name("MC"), Optional, TypeConverter(typeof(DecimalConverter))]
    public decimal? MaximumClimb { get; set; }
    [Name("TC"), Optional, TypeConverter(typeof(DecimalConverter))]
    public decimal? TotalClimb { get; set; }
}
