/*
 * Maps competitor records to and from CSV columns with CsvHelper, sharing one class map between
 * import and export. Every column is optional, so files with any subset of the headers can be
 * read; the constructor flags decide whether the body-measurement columns and the Female column
 * take part. Import turns on both groups and drops rows with no first or last name, while export
 * never writes Female and includes measurements only on request.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.Types;
using SelreLin.Core.ImportExport.TypeConverters;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.Core.ImportExport
{
    public static class Competitors
    {
        public sealed class IntermediateCompetitorMap : ClassMap<IntermediateCompetitor>
        {
            public IntermediateCompetitorMap(bool bodyMeasurements, bool includeFemaleColumn)
            {
                Map(m => m.FISCode).Name("FIS code").Optional();
                Map(m => m.Firstname).Name("First name").Optional();
                Map(m => m.Lastname).Name("Last name").Optional();
                // Dates and gender go through project converters, so their text format is whatever
                // DateConverter and GenderConverter read and write.
                Map(m => m.Birthdate).Name("Date of birth").Optional().TypeConverter<DateConverter>();
                Map(m => m.Gender).Name("Gender").Optional().TypeConverter<GenderConverter>();
                Map(m => m.Club).Name("Club").Optional();
                Map(m => m.District).Name("District").Optional();
                Map(m => m.Team).Name("Team").Optional();
                Map(m => m.Nation).Name("Nation").Optional();
                Map(m => m.Seed).Name("Seed").Optional();
                Map(m => m.CombinedTag).Name("Tag number").Optional();

                if(bodyMeasurements)
                {
                    Map(m => m.MeasHeight).Name("Height").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasCrotch).Name("Crotch").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasArm).Name("Arm").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasNeck).Name("Neck").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasFoot).Name("Foot").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasSkis).Name("Skis").Optional().TypeConverter<DecimalConverter>();
                    Map(m => m.MeasTime).Name("Measurement date").Optional().TypeConverter<DateConverter>();
                    Map(m => m.MeasComment).Name("Measurement comment").Optional();
                    Map(m => m.MeasuredBy).Name("Measured by").Optional();
                }

                // Female is a second view of Gender on IntermediateCompetitor, so it is accepted
                // on import, and exported files carry gender only through the Gender column.
                if(includeFemaleColumn)
                {
                    Map(m => m.Female).Name("Female").Optional();
                }
            }
        }

        public static IntermediateCompetitor[] Import(CsvReader reader)
        {
            reader.Context.RegisterClassMap(new IntermediateCompetitorMap(true, true));
            // A row is kept when either name has non-whitespace text; a row holding only a FIS
            // code, for example, is dropped.
            return reader.GetRecords<IntermediateCompetitor>().Where(x => !string.IsNullOrWhiteSpace(x.Firstname) || !string.IsNullOrWhiteSpace(x.Lastname)).ToArray();
        }

        public static void Export(CsvWriter writer, IEnumerable<IntermediateCompetitor> competitors, bool bodyMeasurements)
        {
            writer.Context.RegisterClassMap(new IntermediateCompetitorMap(bodyMeasurements, false));
            writer.WriteRecords(competitors);
        }
    }
}
