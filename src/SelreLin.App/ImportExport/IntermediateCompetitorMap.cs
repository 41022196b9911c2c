/*
 * Defines the CSV headers for IntermediateCompetitor. Every column is optional except "First name"
 * and "Last name". Combined, Birthdate and Gender are converted by the project's own type
 * converters.
 */
using CsvHelper.Configuration;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport.TypeConverters;

namespace SelreLin.App.ImportExport;

internal sealed class IntermediateCompetitorMap : ClassMap<IntermediateCompetitor>
{
    public IntermediateCompetitorMap()
    {
        Map(m => m.Bib).Name("Bib").Optional();
        Map(m => m.Class).Name("Class").Optional();
        Map(m => m.Hill).Name("Hill").Optional();
        // Combined is written under the header "NC" and goes through BoolConverter.
        Map(m => m.Combined).Name("NC").Optional().TypeConverter<BoolConverter>();
        Map(m => m.FISCode).Name("FIS code").Optional();
        // These two columns are not marked Optional, so CsvHelper requires them in the header when
        // reading.
        Map(m => m.Firstname).Name("First name");
        Map(m => m.Lastname).Name("Last name");
        Map(m => m.Birthdate).Name("Date of birth").Optional().TypeConverter<DateConverter>();
        Map(m => m.Gender).Name("Gender").Optional().TypeConverter<GenderConverter>();
        Map(m => m.Club).Name("Club").Optional();
        Map(m => m.District).Name("District").Optional();
        Map(m => m.Team).Name("Team").Optional();
        Map(m => m.Nation).Name("Nation").Optional();
    }
}
