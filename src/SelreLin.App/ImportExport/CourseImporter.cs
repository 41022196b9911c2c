/*
 * Reads course rows from CSV and merges them into the entity layer inside a single AutoContext.
 * Each row is looked up or created through FindOrAddCourse. Its four measurements are then
 * registered with the shared ConflictsResolver under a group named after the course. All groups
 * are resolved together only after the last row has been read.
 */
using SelreLin.App.Business;
using CsvHelper;
using SelreLin.Core.ImportExport;
using System.Runtime.CompilerServices;
using SelreLin.Core.Data;
using SelreLin.Localization;
using SelreLin.Lib;
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;

namespace SelreLin.App.ImportExport;
public class CourseImporter : ICsvImporter
{
    private EntityLayer _entityLayer;
    private ConflictsResolver _conflictsResolver;
    public CourseImporter(EntityLayer entityLayer, ConflictsResolver conflictsResolver)
    {
        _entityLayer = entityLayer;
        _conflictsResolver = conflictsResolver;
    }

    public void Import(CsvReader reader)
    {
        using (new AutoContext(_entityLayer))
        {
            foreach (IntermediateCourse record in reader.GetRecords<IntermediateCourse>())
            {
                var course = _entityLayer.FindOrAddCourse(record.Name, record.Distance, record.HeightDiff, record.MaximumClimb, record.TotalClimb);
                // Rows for which FindOrAddCourse returns null are skipped without registering any
                // conflicts.
                if(course != null)
                {
                    // A course with a null name is grouped under an empty string.
                    ConflictsResolver.ConflictGroup<Course> cag0 = _conflictsResolver.Add(course, course.Name ?? "");

                    // Each call passes a localized label, a getter for the stored value and the
                    // value read from the row.
                    cag0.AutoResolve(R.CourseDistance.Get(), () => course.Distance, record.Distance);
                    cag0.AutoResolve(R.CourseHeightDiff.Get(), () => course.HeightDiff, record.HeightDiff);
                    cag0.AutoResolve(R.CourseMaximumClimb.Get(), () => course.MaximumClimb, record.MaximumClimb);
                    cag0.AutoResolve(R.CourseTotalClimb.Get(), () => course.TotalClimb, record.TotalClimb);

                }

                
            }

            // This stays inside the using block, so the resolution runs while the AutoContext is
            // still open.
            _conflictsResolver.Resolve();
        }
    }

}
