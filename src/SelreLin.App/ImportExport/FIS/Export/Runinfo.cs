/*
 * Describes a race's runs for the export. Each run keeps a number and start and end times as text,
 * and Runinfo_cc also carries a Course with its lap layout and intermediates. Runinfo_jp takes its
 * run number from an int, while Runinfo_cc always uses the fixed value "CC".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class RuninfoBase
    {
        public RuninfoBase() { }
        
        /// <summary>
        /// Times are written as 24-hour "HH:mm" in invariant culture, so 14:05:30 becomes "14:05"
        /// and seconds are dropped. A null end time leaves Endtime null, so it is omitted.
        /// </summary>
        public RuninfoBase(string no, TimeOnly startTime, TimeOnly? endTime)
        {
            No = no;
            Starttime = startTime.ToString("HH:mm", CultureInfo.InvariantCulture);
            Endtime = endTime?.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        [XmlAttribute]
        public string No { get; set; }

        public string Starttime { get; set; }
        
        public string Endtime { get; set; }
    }

    public class Runinfo_jp : RuninfoBase
    {
        public Runinfo_jp() { }
        public Runinfo_jp(int no, TimeOnly startTime, TimeOnly? endTime) : base(no.ToString(), startTime, endTime) { }
    }
    
    public class Runinfo_cc : RuninfoBase
    {
        public Runinfo_cc() { }

        public Runinfo_cc(TimeOnly startTime, TimeOnly? endTime, Course course) : base("CC",startTime, endTime) 
        {
            Course = course;
        }

        public Course Course { get; set; }
    }

    public class Course
    {
        public Course() { }

        /// <summary>
        /// Builds a single-lap course. Laplength is the whole distance, Lapnumber is 1, and one
        /// intermediate with index 99 and type "time" sits at that same distance. A null hd, mc or
        /// tc stays null rather than becoming an empty string.
        /// </summary>
        public Course(string name, int distance, int? hd, int? mc, int? tc) 
        {
            Name = name;
            HD = hd?.ToString();
            MC = mc?.ToString();
            TC = tc?.ToString();
            Laplength = distance;
            Lapnumber = 1;
            IntermediateList.Add(new CourseIntermediate(99, "time", distance));
        }

        public string Name { get; set; }

        public int Laplength { get; set; }

        public int Lapnumber { get; set; }

        public string HD { get; set; }

        public string MC { get; set; }

        public string TC { get; set; }

        [XmlElement("Intermediate")]
        public List<CourseIntermediate> IntermediateList { get; set; } = new();
    }

    [Serializable]
    public class CourseIntermediate
    {
        public CourseIntermediate() { }

        public CourseIntermediate(int index, string type, int distance)
        {
            Index = index.ToString();
            Type = type;
            Distance = distance;
        }

        [XmlAttribute("i")]
        public string Index { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        public int Distance { get; set; }
    }
}
