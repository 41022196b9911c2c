/*
 * Reads a competition-entry XML document into nested plain objects: competitions, their classes,
 * competitors, teams and functionaries. Entry elements are grouped by their day attribute, and
 * each distinct day becomes one SaCompetition carrying the shared Competition header data and its
 * own start time. For each Entry, ReadEntries builds a class, parses its SingleEntry competitors
 * first and then its TeamEntry teams, which link back to those competitors by person id. Missing
 * elements and attributes mostly become null, empty strings or empty arrays rather than errors.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using Serilog;

namespace SelreLin.Core.ImportExport
{
    public static class SportsAdmin
    {
        /// <summary>
        /// XDocument.Load reads the whole file. Its exceptions for a missing file or malformed XML
        /// reach the caller unhandled.
        /// </summary>
        public static SaCompetition[] Import(string path)
        {
            var doc = XDocument.Load(path);
            var competitions = ReadCompetitions(doc);
            return competitions;
        }

        private static SaCompetition[] ReadCompetitions(XDocument doc)
        {
            List<SaCompetition> competitions = new();
            var competitionNode = doc.XPathSelectElement("SingleEntries/Competition");
            // The grouping key is the Entry's day attribute, else the competition startDate, else
            // an empty string. Example: two entries with the same day value and one without a day
            // form two competitions. If startDate equals that day value, all three form one
            // competition.
            foreach (var entries in doc.XPathSelectElements("SingleEntries/Entry").GroupBy(x => x.Attribute("day")?.Value ?? competitionNode?.Attribute("startDate")?.Value ?? ""))
            {
                var firstEntry = entries.FirstOrDefault();
                // Date and time come from the group's first entry only. A missing day or time is
                // replaced inside ParseCompetition by the competition's startDate or startTime.
                var date = firstEntry?.Attribute("day")?.Value;
                var time = firstEntry?.Attribute("time")?.Value;
                var competition = ParseCompetition(doc, date, time);
                competitions.Add(competition);
                // The competition is added to the list before its classes exist. ReadEntries then
                // fills Classes and may set IsTeams on the same object.
                ReadEntries(competition, entries);
            }

            return competitions.ToArray();
        }

        private static void ReadEntries(SaCompetition competition, IGrouping<string, XElement> entries)
        {
            List<SaClass> classes = [];
            foreach (var entry in entries)
            {
                var entryClass = entry.XPathSelectElement("EntryClass");
                // Name, gender and age range come from the EntryClass child. Missing or
                // non-numeric ages stay null, and an unrecognised sex value gives a null Gender.
                SaClass cls = new()
                {
                    Name = entryClass?.Attribute("shortName")?.Value ?? "",
                    ExerciseName = entry.XPathSelectElement("Exercise")?.Attribute("name")?.Value ?? "",
                    Tag1 = entry.Attribute("tag1")?.Value,
                    Tag2 = entry.Attribute("tag2")?.Value,
                    Gender = TryParseGender(entryClass?.Attribute("sex")?.Value),
                    AgeFrom = TryParseInt(entryClass?.Attribute("ageFrom")?.Value),
                    AgeTo = TryParseInt(entryClass?.Attribute("ageTo")?.Value)
                };

                // competitors
                List<SaCompetitor> competitors = [];
                List<SaTeam> teams = [];
    
                foreach (var node in entry.XPathSelectElements("SingleEntry"))
                {
                    // Entries whose status, upper-cased, equals AVMELDT are skipped. SingleEntry
                    // nodes without a Competitor child are skipped as well.
                    if (node.Attribute("status")?.Value.ToUpper() == "AVMELDT") continue;
                    var personNode = node.XPathSelectElement("Competitor");
                    if (personNode != null)
                    {
                        var competitor = ParseCompetitor(personNode, cls);
                        competitors.Add(competitor);
                    }
                }

                // teams
                foreach (var node in entry.XPathSelectElements("TeamEntry"))
                {
                    if (node.Attribute("status")?.Value.ToUpper() == "AVMELDT") continue;
                    // Teams are parsed after all competitors of this entry, because ParseTeam
                    // links members only from the competitors list built above. IsTeams becomes
                    // true once any kept team exists.
                    var team = ParseTeam(node, competitors);
                    teams.Add(team);
                    competition.IsTeams = true;
                }

                cls.Competitors = competitors.ToArray();
                cls.Teams = teams.ToArray();
                classes.Add(cls);
            }

            competition.Classes = classes.ToArray();
        }

        /// <summary>
        /// Reads the same Competition node for every group, so all competitions from one file share
        /// name, club, place, type and functionaries and differ only in StartTime.
        /// </summary>
        private static SaCompetition ParseCompetition(XDocument doc, string? entryDate, string? entryTime)
        {
            var competitionNode = doc.XPathSelectElement("SingleEntries/Competition");
            var raceHeader = doc.XPathSelectElement("SingleEntries/Entry/Raceheader");
            var functionariesNode = competitionNode?.XPathSelectElement("Functionaries");
            
            entryDate ??= competitionNode?.Attribute("startDate")?.Value;
            entryTime ??= competitionNode?.Attribute("startTime")?.Value;
            // Place tries the Competition's Place element first, then the Place under the
            // document's first Raceheader, then the startingvenue attribute of CompetitionVenue,
            // else an empty string.
            SaCompetition competition = new()
            {
                Name = competitionNode?.Attribute("name")?.Value ?? "",
                Club = competitionNode?.XPathSelectElement("OrganizerName")?.Value ?? "",
                Place = competitionNode?.XPathSelectElement("Place")?.Value ?? raceHeader?.XPathSelectElement("Place")?.Value ??
                        competitionNode?.XPathSelectElement("CompetitionVenue")?.Attribute("startingvenue")?.Value ?? "",
                Type = competitionNode?.XPathSelectElement("CompetitionType")?.Value ?? "",
                StartTime = ParseStartTime(entryDate, entryTime),
                Functionaries = ParseFunctionaries(functionariesNode),
            };
            return competition;
        }

        private static SaCompetitor ParseCompetitor(XElement node, SaClass cls)
        {
            // Every value is optional: a missing element or attribute leaves its field null, and
            // Trim is applied only to names that exist.
            var personId = node.XPathSelectElement("Person/PersonId")?.Attribute("value")?.Value;
            var firstName = node.XPathSelectElement("Person/Name/Given")?.Value.Trim();
            var lastName = node.XPathSelectElement("Person/Name/Family")?.Value.Trim();
            var chipCode = node.XPathSelectElement("Person/ChipNumber")?.Value;
            DateTime? birthdate = ParseBirthdate(node.XPathSelectElement("Person/BirthDate"));
            var club = node.XPathSelectElement("Person")?.Attribute("clubName")?.Value;
            var district = node.XPathSelectElement("Person/District")?.Attribute("name")?.Value;
            var team = node.XPathSelectElement("Person/Team")?.Attribute("name")?.Value;
            var nationality = node.XPathSelectElement("Person")?.Attribute("nationality")?.Value;
            var gender = node.XPathSelectElement("Person")?.Attribute("sex")?.Value;

            var nation = GetNation(nationality);
            // Only the sex value K maps to Female. Any other value, including a missing attribute,
            // maps to Male.
            var gndr = gender == "K" ? Gender.Female : Gender.Male;

            // HasLicense is true only for the exact value J.
            var hasLicense = node.XPathSelectElement("License")?.Attribute("value")?.Value == "J";

            return new SaCompetitor
            {
                Class = cls,
                PersonId = personId,
                Firstname = firstName,
                Lastname = lastName,
                Birthdate = birthdate,
                Club = club,
                District = district,
                Team = team,
                Nation = nation,
                Gender = gndr,
                ChipNumber = chipCode,
                HasLicense = hasLicense
            };
        }

        /// <summary>
        /// Nation and team number come from a District child, or from a Club child when there is no
        /// District. A missing or non-integer teamNo leaves TeamNo null.
        /// </summary>
        private static SaTeam ParseTeam(XElement node, List<SaCompetitor> competitors)
        {
            var name = node.Attribute("name")?.Value ?? "";
            var districtNode = node.XPathSelectElement("District") ?? node.XPathSelectElement("Club");
            
            var nation = districtNode?.Attribute("nation")?.Value;
            int? teamNo = null;
            if (int.TryParse(districtNode?.Attribute("teamNo")?.Value, out var parsedTeam))
            {
                teamNo = parsedTeam;
            }

            SaTeam team = new()
            {
                Name = name,
                Nation = nation,
                TeamNo = teamNo
            };

            // load team competitors
            var competitorNodes = node.XPathSelectElements("SubCompetitors/Competitor");
            foreach (var competitorNode in competitorNodes)
            {
                var personId = competitorNode.Attribute("personId")?.Value;
                if (string.IsNullOrEmpty(personId)) continue;
                
                // Members are matched by PersonId against this entry's competitors only. Nodes
                // without a personId or without a match are skipped. A matched competitor's
                // earlier TeamEntry is overwritten.
                var competitor = competitors.FirstOrDefault(x => x.PersonId == personId);
                if (competitor == null) continue;
                
                competitor.TeamEntry = team;
                // An integer leg attribute becomes the competitor's TeamBib. Otherwise TeamBib
                // keeps its previous value.
                if (int.TryParse(competitorNode.Attribute("leg")?.Value, out var bib))
                {
                    competitor.TeamBib = bib;
                }
            }

            return team;
        }

        /// <summary>
        /// Only Norge is mapped, to NOR. Every other nationality, and null, gives null.
        /// </summary>
        private static string? GetNation(string? nationality)
        {
            switch (nationality)
            {
                case "Norge":
                    return "NOR";
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the date is empty or does not match the format. The time is read as
        /// hours followed by two minute digits: 930 gives 09:30 and 1415 gives 14:15. A time of two
        /// characters or fewer is ignored, leaving midnight.
        /// </summary>
        private static DateTime? ParseStartTime(string? dateString, string? timeString, string dateFormat = "yyyy-MM-dd")
        {
            if (dateString.IsNullOrEmpty()) return null;
            try
            {
                DateTime date = DateTime.ParseExact(dateString, dateFormat, System.Globalization.CultureInfo.InvariantCulture);

                try
                {
                    if (!timeString.IsNullOrWhiteSpace() && timeString?.Length > 2)
                    {
                        string hourString = timeString.Substring(0, timeString.Length - 2);
                        string minuteString = timeString.Substring(timeString.Length - 2);

                        int hour = int.Parse(hourString);
                        int minute = int.Parse(minuteString);

                        date = new DateTime(date.Year, date.Month, date.Day, hour, minute, 0);
                    }
                }
                catch (Exception e)
                {
                    // A time that fails to parse, or gives an out-of-range hour or minute, is only
                    // logged. The date is still returned at midnight.
                    Log.Warning(e, "Parse SportsAdmin start time");
                }

                return date;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the node is missing or any of day, month and year is missing or not an
        /// integer. Numbers that parse but form no real date, such as month 13, make the DateTime
        /// constructor throw to the caller.
        /// </summary>
        private static DateTime? ParseBirthdate(XElement? birthdateNode)
        {
            if (birthdateNode == null) return null;

            int day;
            int month;
            int year;
            if (!int.TryParse(birthdateNode.Attribute("day")?.Value, out day)) return null;
            if (!int.TryParse(birthdateNode.Attribute("month")?.Value, out month)) return null;
            if (!int.TryParse(birthdateNode.Attribute("year")?.Value, out year)) return null;
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// A missing Functionaries node gives an empty array. Each Functionary child becomes one
        /// entry with its attributes copied, null where absent.
        /// </summary>
        private static SaFunctionary[] ParseFunctionaries(XElement node)
        {
            if (node == null) return [];
            return node.XPathSelectElements("Functionary").Select(funcNode => new SaFunctionary
            {
                Name = funcNode.Attribute("name")?.Value,
                Role = funcNode.Attribute("role")?.Value,
                Country = funcNode.Attribute("country")?.Value,
                CountryCode = funcNode.Attribute("countryCode")?.Value,
                Organization = funcNode.Attribute("orgName")?.Value,
                Region = funcNode.Attribute("confederationOrRegionName")?.Value,
            }).ToArray();
        }

        private static int? TryParseInt(string? value)
        {
            if (int.TryParse(value, out var i))
                return i;
            return null;
        }

        /// <summary>
        /// Matching ignores case. The value all maps to Gender.None, and any other value or null
        /// gives null.
        /// </summary>
        private static Gender? TryParseGender(string? value) => value?.ToLower() switch
        {
            "male" => Gender.Male,
            "female" => Gender.Female,
            "all" => Gender.None,
            _ => null
        };

        /// <summary>
        /// Filled by ParseCompetition and ReadEntries. The internal setters make these objects
        /// read-only outside this assembly.
        /// </summary>
        public class SaCompetition
        {
            public string Name { get; internal set; }
            public string Club { get; internal set; }
            public string Place { get; internal set; }
            public string Type { get; internal set; }
            public DateTime? StartTime { get; internal set; }
            public bool IsTeams { get; internal set; }
            public SaClass[] Classes { get; internal set; } = [];
            public SaFunctionary[] Functionaries { get; internal set; } = [];
        }

        public class SaFunctionary
        {
            public string Name { get; internal set; }
            public string Role { get; internal set; }
            public string Country { get; internal set; }
            public string CountryCode { get; internal set; }
            public string Organization { get; internal set; }
            public string Region { get; internal set; }
        }

        public class SaClass
        {
            public string Name { get; internal set; }
            public string ExerciseName { get; internal set; }
            public string Tag1 { get; internal set; }
            public string Tag2 { get; internal set; }
            public Gender? Gender { get; internal set; }
            public int? AgeFrom { get; internal set; }
            public int? AgeTo { get; internal set; }
            public SaCompetitor[] Competitors { get; internal set; } = [];
            public SaTeam[] Teams { get; internal set; } = [];
        }

        /// <summary>
        /// Class points back to the owning SaClass. TeamEntry and TeamBib stay null unless a
        /// TeamEntry in the same Entry lists this PersonId.
        /// </summary>
        public class SaCompetitor
        {
            public string PersonId { get; internal set; }
            public string Firstname { get; internal set; }
            public string Lastname { get; internal set; }
            public DateTime? Birthdate { get; internal set; }
            public Gender Gender { get; internal set; }
            public string Club { get; internal set; }
            public string District { get; internal set; }
            public string Team { get; internal set; }
            public string Nation { get; internal set; }
            public string ChipNumber { get; internal set; }

            public bool HasLicense { get; internal set; } = false;
            public SaClass Class { get; internal set; }
            public SaTeam TeamEntry { get; internal set; }
            public int? TeamBib { get; internal set; }
        }

        public class SaTeam
        {
            public string Name { get; internal set; }
            public string Nation { get; internal set; }
            public int? TeamNo { get; internal set; }
        }
    }
}
