/*
 * Checks that SportsAdmin.Import turns a single-entries XML file into one competition with its
 * officials, its class and its competitors. The test writes the embedded XML to a temporary file,
 * imports it, and compares selected fields with the values in the XML. The finally block deletes
 * the file even when an assertion fails.
 */
using System.IO;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;

namespace SelreLin.Tests.Core;

public class SportsAdminTests
{
    /// <summary>
    /// The entry block holds two single entries, but the test expects one competitor, so the import
    /// must leave out the one with status "Avmeldt". The given name has spaces around it that the
    /// import has to trim. The person's nationality "Norge" must come back as the code "NOR", and
    /// sex "K" as Gender.Female.
    /// </summary>
    private const string Xml = """
        <SingleEntries>
          <Competition name="Hopprenn" startDate="2024-01-13" startTime="1100">
            <OrganizerName>Il Hopp</OrganizerName>
            <Place>Bakken</Place>
            <CompetitionType>Hopp</CompetitionType>
            <Functionaries>
              <Functionary name="Kari Dommer" role="TD" country="Norge" countryCode="NOR" />
            </Functionaries>
          </Competition>
          <Entry day="2024-01-13" time="1100">
            <EntryClass shortName="J15" sex="Female" ageFrom="15" ageTo="15" />
            <Exercise name="K40" />
            <SingleEntry>
              <Competitor>
                <Person clubName="Il Hopp" nationality="Norge" sex="K">
                  <PersonId value="1" />
                  <Name><Given> Åse </Given><Family>Østby</Family></Name>
                  <BirthDate day="3" month="4" year="2009" />
                </Person>
              </Competitor>
            </SingleEntry>
            <SingleEntry status="Avmeldt">
              <Competitor><Person><PersonId value="2" /><Name><Given>Ola</Given><Family>Nordmann</Family></Name></Person></Competitor>
            </SingleEntry>
          </Entry>
        </SingleEntries>
        """;

    [Fact]
    public void ImportParsesCompetitionClassesCompetitorsAndOfficials()
    {
        // The import reads from a path, so the XML text has to be written to a real file first.
        var path = Path.GetTempFileName();
        File.WriteAllText(path, Xml);
        try
        {
            var competition = Assert.Single(SportsAdmin.Import(path));

            Assert.Equal(("Hopprenn", "Il Hopp", "Bakken"), (competition.Name, competition.Club, competition.Place));
            // startDate 2024-01-13 and startTime "1100" combine into 11:00 on that day.
            Assert.Equal(new DateTime(2024, 1, 13, 11, 0, 0), competition.StartTime);
            var official = Assert.Single(competition.Functionaries);
            Assert.Equal(("Kari Dommer", "TD"), (official.Name, official.Role));
            var cls = Assert.Single(competition.Classes);
            Assert.Equal(("J15", "K40", Gender.Female, 15), (cls.Name, cls.ExerciseName, cls.Gender, cls.AgeFrom));
            var competitor = Assert.Single(cls.Competitors);
            Assert.Equal(("Åse", "Østby", "NOR", Gender.Female), (competitor.Firstname, competitor.Lastname, competitor.Nation, competitor.Gender));
            // The BirthDate attributes day 3, month 4, year 2009 become 3 April 2009.
            Assert.Equal(new DateTime(2009, 4, 3), competitor.Birthdate);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
