/*
 * Carries registration rows for competitors and seeding rows, each with its own CsvHelper map
 * registered before reading or writing. Registration import accepts every optional column,
 * including body measurements and Female, and keeps only rows that have a first or last name.
 * Registration export writes the measurement columns only on request and never writes Female.
 * Seeding export writes an explicit header and then rows in Seed order, and seeding import reads
 * the header from the first row.
 */
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.TypeConverters;

namespace SelreLin.Core.ImportExport.Types
{
    public class IntermediateDataCompetitor
    {
        public IntermediateDataCompetitor()
        {
        }

        public IntermediateDataCompetitor(string firstname, string lastname, DateTime? birthdate, Gender gender, string? club, string? district, string? team, string nation, int? seed, int? fisCode, string? combinedTag)
        {
            // Null names are stored as empty strings, matching the property defaults.
            Firstname = firstname ?? "";
            Lastname = lastname ?? "";
            Birthdate = birthdate;
            Gender = gender;
            Club = club;
            District = district;
            Team = team;
            Nation = nation;
            Seed = seed;
            FISCode = fisCode;
            CombinedTag = combinedTag;
        }

        public int? FISCode { get; set; }
        public string Firstname { get; set; } = "";
        public string Lastname { get; set; } = "";
        public DateTime? Birthdate { get; set; }
        public Gender Gender { get; set; }
        public string? Club { get; set; }
        public string? District { get; set; }
        public string? Team { get; set; }
        public string Nation { get; set; }
        public int? Seed { get; set; }
        public string? CombinedTag { get; set; }

        public bool? Female
        {
            // Female mirrors Gender: it is true only for Gender.Female, assigning null leaves
            // Gender unchanged, and false sets Male.
            get => Gender == Gender.Female;
            set
            {
                if (value.HasValue)
                    Gender = value == true ? Gender.Female : Gender.Male;
            }
        }

        public decimal? MeasHeight { get; set; }
        public decimal? MeasCrotch { get; set; }
        public decimal? MeasArm { get; set; }
        public decimal? MeasNeck { get; set; }
        public decimal? MeasFoot { get; set; }
        public decimal? MeasSkis { get; set; }
        public DateTime? MeasTime { get; set; }
        public string? MeasComment { get; set; }
        public string? MeasuredBy { get; set; }
        /// <summary>
        /// Sets all nine measurement fields at once, overwriting each one with the given value,
        /// including null.
        /// </summary>
        public void SetMeasurements(decimal? measHeight, decimal? measCrotch, decimal? measArm, decimal? measNeck, decimal? measFoot, decimal? measSkis, DateTime? measTime, string? measComment, string? measuredBy)
        {
            MeasHeight = measHeight;
            MeasCrotch = measCrotch;
            MeasArm = measArm;
            MeasNeck = measNeck;
            MeasFoot = measFoot;
            MeasSkis = measSkis;
            MeasTime = measTime;
            MeasComment = measComment;
            MeasuredBy = measuredBy;
        }

        /// <summary>
        /// The header comes from the first row; a row with names " " and "" is skipped, while one
        /// with only a last name is kept.
        /// </summary>
        public static IntermediateDataCompetitor[] Import(CsvReader reader)
        {
            // With both flags true, the measurement and Female columns are read when present, and
            // because they are Optional they need not exist.
            reader.Context.RegisterClassMap(new RegistrationMap(true, true));

            // Read from first line
            return reader.GetRecords<IntermediateDataCompetitor>().Where(x => !string.IsNullOrWhiteSpace(x.Firstname) || !string.IsNullOrWhiteSpace(x.Lastname)).ToArray();
        }

        public static void Export(CsvWriter writer, IEnumerable<IntermediateDataCompetitor> competitors, bool bodyMeasurements)
        {
            // The Female column is left out on export; the Gender column carries the same
            // information.
            writer.Context.RegisterClassMap(new RegistrationMap(bodyMeasurements, false));

            writer.WriteRecords(competitors);
        }
    }

    sealed class RegistrationMap : ClassMap<IntermediateDataCompetitor>
    {
        public RegistrationMap(bool bodyMeasurements, bool includeFemaleColumn)
        {
            // https://csvhelper.com/getting-started
            Map(m => m.FISCode).Name("FIS code").Optional();
            // First name and Last name are the only required columns in this map.
            Map(m => m.Firstname).Name("First name");
            Map(m => m.Lastname).Name("Last name");
            Map(m => m.Birthdate).Name("Date of birth").Optional().TypeConverter<DateConverter>();
            Map(m => m.Gender).Name("Gender").Optional().TypeConverter<GenderConverter>();
            Map(m => m.Club).Name("Club").Optional();
            Map(m => m.District).Name("District").Optional();
            Map(m => m.Team).Name("Team").Optional();
            Map(m => m.Nation).Name("Nation").Optional();
            Map(m => m.Seed).Name("Seed").Optional();
            Map(m => m.CombinedTag).Name("Tag number").Optional();
            if (bodyMeasurements)
            {
                // DecimalConverter turns blank or unparsable measurement cells into null instead
                // of failing the row.
                Map(m => m.MeasHeight).Name("Height").Optional().TypeConverter<DecimalConverter>();
                Map(m => m.MeasCrotch).Name("Crotch").Optional().TypeConverter<DecimalConverter>();
                Map(m => m.MeasArm).Name("Arm").Optional().TypeConverter<DecimalConverter>();
                Map(m => m.MeasNeck).Name("Neck").Optional().TypeConverter<DecimalConverter>();
                Map(m => m.MeasFoot).Name("Foot").Optional().TypeConverter<DecimalConverter>();
                Map(m => m.MeasSkis).Name("Skis").Optional().TypeConverter<DecimalConverter>();
                // The measurement date gets the same date-or-year handling as Date of birth.
                Map(m => m.MeasTime).Name("Measurement date").Optional().TypeConverter<DateConverter>();
                Map(m => m.MeasComment).Name("Measurement comment").Optional();
                Map(m => m.MeasuredBy).Name("Measured by").Optional();
            }

            if (includeFemaleColumn)
            {
                Map(m => m.Female).Name("Female").Optional();
            }
        }
    }

    public class IntermediateSeedingData
    {
        public IntermediateSeedingData() { }
        /// <summary>
        /// The rank argument fills Seed, which the map reads and writes under the Rank column.
        /// </summary>
        public IntermediateSeedingData(int? fisCode, string firstname, string lastname, int? rank)
        {
            FISCode = fisCode;
            Firstname = firstname;
            Lastname = lastname;
            Seed = rank;
        }

        public int? FISCode { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int? Seed { get; set; }

        public static void Export(CsvWriter writer, IEnumerable<IntermediateSeedingData> competitors)
        {
            writer.Context.RegisterClassMap<SeedingMap>();
            writer.WriteHeader<IntermediateSeedingData>();
            writer.NextRecord();
            // Rows are sorted by Seed ascending, and competitors without a seed come before seed
            // 1, since null orders lowest.
            writer.WriteRecords(competitors.OrderBy(x => x.Seed));
        }

        public static IntermediateSeedingData[] Import(CsvReader reader)
        {
            // Unlike the registration import, no blank-name filter is applied, and the Rank column
            // is required along with both names.
            reader.Context.RegisterClassMap<SeedingMap>();

            // Read from first line
            return reader.GetRecords<IntermediateSeedingData>().ToArray();
        }
    }

    sealed class SeedingMap : ClassMap<IntermediateSeedingData>
    {
        public SeedingMap()
        {
            Map(m => m.FISCode).Name("FIS code").Optional();
            Map(m => m.Firstname).Name("First name");
            Map(m => m.Lastname).Name("Last name");
            Map(m => m.Seed).Name("Rank");
        }
    }
}
