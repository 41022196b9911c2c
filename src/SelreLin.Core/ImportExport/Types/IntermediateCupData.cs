/*
 * Holds one cup standings row and reads or writes a whole standings CSV: a first row with the
 * competition name and start time, then a header row, then one row per competitor. Import and
 * Export each register CupEntryMap on the reader or writer before any record is touched, so column
 * names and converters come from that map. The Female column is accepted only when importing;
 * Export writes Gender alone.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.TypeConverters;
using System.Diagnostics.CodeAnalysis;

namespace SelreLin.Core.ImportExport.Types
{
    public class IntermediateCupData
    {
        public IntermediateCupData()
        {
        }
        /// <param name="rank">To fill <see cref="Points"/> with the FIS points</param>
        public IntermediateCupData(int? fisCode, string firstname, string lastname, DateTime? birthdate, Gender gender, string club, string district, string team, string nation, CupGroup group, int? points, FlagEntry[] flags, int? rank = null)
        {
            FISCode = fisCode;
            Firstname = firstname;
            Lastname = lastname;
            Birthdate = birthdate;
            Gender = gender;
            Club = club;
            District = district;
            Team = team;
            Nation = nation;
            Group = group;
            Points = points ?? 0; // For custom points
            Flags = flags;
            // A rank from 1 to 30 overrides the given points with the table value, so rank 3 gives
            // 60; rank 0, null or above 30 keeps the given points, or 0 when those are null.
            if (rank is > 0 && rank <= PointsLookup.Length)
            {
                Points = PointsLookup[rank!.Value - 1];
            }
        }

        public int? FISCode { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public DateTime? Birthdate { get; set; }
        public Gender Gender { get; set; }
        public string? Club { get; set; }
        public string? District { get; set; }
        public string? Team { get; set; }
        public string Nation { get; set; }
        public CupGroup Group { get; set; }
        public int Points { get; set; }
        public FlagEntry[] Flags { get; set; }

        /// <summary>
        /// FIS points: https://www.fis-ski.com/en/disciplines/ski-jumping/documents
        /// Section "II. SKI JUMPING","5.3.6.2 World Cup" Points system  (page 11 of the pdf).
        /// </summary>
        private static readonly int[] PointsLookup = { 100, 80, 60, 50, 45, 40, 36, 32, 29, 26, 24, 22, 20, 18, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };

        // the tree holds no other scale than the FIS one, so a rekrutt cup (cupTypeRc) uses it too
        public static int? LookupPoints(int? rank, bool cupTypeRc) => rank is > 0 && rank <= PointsLookup.Length ? PointsLookup[rank.Value - 1] : null;

        public class FlagEntry
        {
            public FlagEntry(StatusFlag status, string reason)
            {
                Status = status;
                Reason = reason;
            }

            public StatusFlag Status { get; set; }
            public string Reason { get; set; }
        }

        public bool? Female
        {
            // Female is a view on Gender: it reads true only for Gender.Female, a null assignment
            // leaves Gender unchanged, and false sets Male.
            get => Gender == Gender.Female;
            set
            {
                if (value.HasValue)
                    Gender = value == true ? Gender.Female : Gender.Male;
            }
        }

        public static (IntermediateCompetition, IEnumerable<IntermediateCupData>) Import(CsvReader reader)
        {
            var intCupdatas = new List<IntermediateCupData>();

            // Register class map for CupEntry
            reader.Context.RegisterClassMap(new CupEntryMap(true));
            // The first Read loads the competition row; its fields are fetched by index because no
            // header has been read yet.
            reader.Read();

            IntermediateCompetition competition = new IntermediateCompetition();
            if (reader.TryGetField(0, out string name))
            {
                competition.Name = name;
            }

            // Column 1 uses CsvHelper's default DateTime? conversion, not DateConverter, since the
            // class map only covers record members.
            if (reader.TryGetField<DateTime?>(1, out var startime))
            {
                competition.StartTime = startime;
            }

            // The second Read loads the header row, which ReadHeader then takes as the column
            // names for the records that follow.
            reader.Read();
            // Read header
            reader.ReadHeader();

            while (reader.Read())
            {
                var intCup = reader.GetRecord<IntermediateCupData>();
                if (intCup is not null)
                    intCupdatas.Add(intCup);
            }

            return (competition, intCupdatas);
        }

        public static void Export(CsvWriter writer, IntermediateCompetition intCompetition, IEnumerable<IntermediateCupData> cupdata)
        {
            writer.Context.RegisterClassMap(new CupEntryMap(false));

            // The competition goes out as a single headerless row ahead of the cup header, since
            // Import expects a one-row preamble before the header.
            writer.WriteRecord(intCompetition);
            writer.NextRecord();

            writer.WriteHeader<IntermediateCupData>();
            writer.NextRecord();

            writer.WriteRecords(cupdata.ToArray());
        }
    }

    sealed class CupEntryMap : ClassMap<IntermediateCupData>
    {
        public CupEntryMap(bool includeFemaleColumn)
        {
            // https://csvhelper.com/getting-started
            Map(m => m.FISCode).Name("FIS code").Optional();
            // First name is the only column without Optional, so reading records fails if it is
            // absent; every other column may be missing.
            Map(m => m.Firstname).Name("First name");
            Map(m => m.Lastname).Name("Last name").Optional();
            Map(m => m.Birthdate).Name("Date of birth").Optional().TypeConverter<DateConverter>();
            Map(m => m.Gender).Name("Gender").Optional().TypeConverter<GenderConverter>();
            Map(m => m.Club).Name($"Club").Optional();
            Map(m => m.District).Name("District").Optional();
            Map(m => m.Team).Name("Team").Optional();
            Map(m => m.Nation).Name("Nation").Optional();
            Map(m => m.Group).Name("Group").Optional().TypeConverter<CsvCupGroupConverter>();
            Map(m => m.Points).Name("Points").Optional();
            Map(m => m.Flags).Name("Remarks").Optional().TypeConverter<StatusFlagsConverter>();
            if (includeFemaleColumn)
            {
                // Female is mapped only when reading, so an exported file never carries it.
                Map(m => m.Female).Name("Female").Optional();
            }
        }
    }
}
