/*
 * Writes every course in the entity layer to CSV, ordered by name, as IntermediateCourse rows. The
 * header names and decimal formatting come from the attributes on IntermediateCourse, because no
 * class map is registered here.
 */
using SelreLin.App.Business;
using SelreLin.Core.ImportExport;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CsvHelper.Configuration;
using CsvHelper;
using SelreLin.Core.Data;


namespace SelreLin.App.ImportExport;
public class CourseExporter : ICsvExporter
{
    private EntityLayer _entityLayer;

    public CourseExporter(EntityLayer entityLayer)
    {
        _entityLayer = entityLayer;
    }

    public void Export(CsvWriter writer)
    {
        // The list is filled before anything is written, so the sorted query is enumerated only
        // once.
        List<IntermediateCourse> courses = new List<IntermediateCourse>();
        foreach (var course in _entityLayer.Courses.OrderBy(x => x.Name))
        {
            courses.Add(new IntermediateCourse(course));
        }

        writer.WriteRecords(courses);

    }
}
