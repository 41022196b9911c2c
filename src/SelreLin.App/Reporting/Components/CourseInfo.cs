using SelreLin.App.Data.Entities;

namespace SelreLin.App.Reporting.Components;

/// <summary>Course of a cross-country group as the details box shows it.</summary>
public record CourseInfo(Course? Course, int? NumLaps, decimal? PointFactor, decimal? TotalDistance, HillInfo HillInfo);
