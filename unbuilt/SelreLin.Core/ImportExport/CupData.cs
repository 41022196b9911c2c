/*
 * Reads and writes cup standings CSV files laid out as a competition detail row (name, start
 * time), an empty row, then a header and one row per competitor. Import fills the competition from
 * the first row by column position and reads the standings through the class map. Export writes
 * the competition record without a header, then the header and the rows, using the same map with
 * the Female column left out.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.Types;
using SelreLin.Core.ImportExport.TypeConverters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.Core.ImportExport
{
    public static class CupData
    {
        public sealed class IntermediateCupDataMap : ClassMap<IntermediateCupData>
        {
            public IntermediateCupDataMap(bool includeFemaleColumn)
            {
                Map(m => m.FISCode).Name("FIS code").Optional();
                // First name is the only mapping not marked Optional, so CsvHelper treats that
                // column as required.
                Map(m => m.Firstname).Name("First name");
                Map(m => m.Lastname).Name("Last name").Optional();
                Map(m => m.Birthdate).Name("Date of birth").Optional().TypeConverter<DateConverter>();
                Map(m => m.Gender).Name("Gender").Optional().TypeConverter<GenderConverter>();
                Map(m => m.Club).Name("Club").Optional();
                Map(m => m.District).Name("District").Optional();
                Map(m => m.Team).Name("Team").Optional();
                Map(m => m.Nation).Name("Nation").Optional();
                Map(m => m.Group).Name("Group").Optional().TypeConverter<CsvCupGroupConverter>();
                Map(m => m.Points).Name("Points").Optional();
                Map(m => m.Flags).Name("Remarks").Optional().TypeConverter<StatusFlagsConverter>();

                if(includeFemaleColumn)
                {
                    Map(m => m.Female).Name("Female").Optional();
                }
            }
        }

        public static (IntermediateCompetition, IEnumerable<IntermediateCupData>) Import(CsvReader reader)
        {
            var result = new List<IntermediateCupData>();
            reader.Context.RegisterClassMap(new IntermediateCupDataMap(true));

            // read detail row
            reader.Read();
            var competition = new IntermediateCompetition();
            // A missing or unparsable field leaves the name or start time at its default instead
            // of failing the import.
            if(reader.TryGetField<string>(0, out var name))
                competition.Name = name;
            if(reader.TryGetField<DateTime?>(1, out var startTime))
                competition.StartTime = startTime;

            // empty row
            reader.Read();
            // ReadHeader uses the record this Read lands on as the column names, so the standings
            // rows are read after it.
            reader.ReadHeader();
            while(reader.Read())
            {
                var cupData = reader.GetRecord<IntermediateCupData>();
                if(cupData != null)
                {
                    result.Add(cupData);
                }
            }
            return (competition, result);
        }

        public static void Export(CsvWriter writer, IntermediateCompetition intCompetition, IEnumerable<IntermediateCupData> cupdata)
        {
            writer.Context.RegisterClassMap(new IntermediateCupDataMap(false));

            // write competition details without header
            writer.WriteRecord(intCompetition);
            // NextRecord ends the detail line before the header is written, so the two never share
            // a row.
            writer.NextRecord();

            // write header
            writer.WriteHeader<IntermediateCupData>();
            writer.NextRecord();

            writer.WriteRecords(cupdata.ToArray());
        }
    }
}
