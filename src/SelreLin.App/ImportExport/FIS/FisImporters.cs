/*
 * Reads FIS athlete and standings CSV exports with CsvHelper and merges them into the entity
 * layer's data competitors. Each importer queues the values that differ in a ConflictsResolver
 * group per competitor, then calls Resolve once at the end of Import, with an AutoContext from the
 * EntityLayer held for the whole run. FisAthletesImporter can update competitors only. When
 * constructed with createCompetition, it also builds a competition from the first row, with one
 * class named after the given gender, one competitor per row and three rounds, and then exposes
 * the new id. FisNamesImporter only touches competitors already known by FIS code, and it picks
 * the standings or athlete layout from the header row.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Localization;
using SelreLin.Localization.Properties;
using Competitor = SelreLin.App.Data.Entities.Competitor;

namespace SelreLin.App.ImportExport.FIS;

/// <summary>
/// Row of a standings export, matched to columns by the header names in the Name attributes. Its
/// single Competitorname column is later split into first and last name by FisNamesImporter.
/// </summary>
public class FisStandingsData
{
    [Name("Fiscode")] public int? Fiscode { get; set; }

    [Name("Competitorname")] public string? Competitorname { get; set; }

    [Name("Nationcode")] public string? Nationcode { get; set; }
}

/// <summary>
/// Row of an athlete list export. Birthdate and Racedate stay strings and are parsed later in
/// day.month.year form, so a bad date is skipped instead of failing the CSV read.
/// </summary>
public class FisCompetitionAthleteData
{
    [Name("Fiscode")] public int? Fiscode { get; set; }

    [Name("Lastname")] public string? Lastname { get; set; }

    [Name("Firstname")] public string? Firstname { get; set; }

    [Name("Nationcode")] public string? Nationcode { get; set; }

    [Name("Birthdate")] public string? Birthdate { get; set; }

    [Name("Disciplinecode")] public string? Disciplinecode { get; set; }


    [Name("Catcode")] public string? Catcode { get; set; }

    [Name("Racedate")] public string? Racedate { get; set; }

}


public class FisAthletesImporter : ICsvImporter
{
    private readonly EntityLayer _entityLayer;
    private readonly ConflictsResolver _conflictsResolver;
    private readonly Gender _gender;
    private readonly bool _createCompetition;

    public FisAthletesImporter(EntityLayer entityLayer, ConflictsResolver conflictsResolver, Gender gender, bool createCompetition)
    {
        _entityLayer = entityLayer;
        _conflictsResolver = conflictsResolver;
        _gender = gender;
        _createCompetition = createCompetition;
    }
      
    /// <summary>
    /// Set only when Import ran with createCompetition; otherwise it stays null.
    /// </summary>
    public int? ImportedCompetitionId { get; private set; }
    
    public void Import(CsvReader reader)
    {
        // Disposed when the method returns, which is after Resolve has run.
        using var _ = new AutoContext(_entityLayer);
        
        // GetRecords is lazy; ToArray reads every row before any entity is touched.
        var entries = reader
            .GetRecords<FisCompetitionAthleteData>()
            .ToArray();
        
        if (_createCompetition)
        {
            var competition = ImportCompetition(entries);
            ImportedCompetitionId = competition.Id;
        }
        else
        {
            foreach (var entry in entries)
            {
                ImportDataCompetitor(entry);
            }
        }
        
        // All groups queued by the rows are resolved together, once per import.
        _conflictsResolver.Resolve();
    }
    
    /// <summary>
    /// Finds or creates the competitor by name and FIS code, opens a conflict group labelled with
    /// its full name, and offers each imported value to AutoResolve against the current property.
    /// </summary>
    private DataCompetitor ImportDataCompetitor(FisCompetitionAthleteData entry)
    {
        // Only the lookup name is title-cased; FisLastname below still receives the raw value from
        // the file.
        var lastname = entry.Lastname?.ToTitleCase();
        
        // Missing names are passed as empty strings, while a missing FIS code is passed on as
        // null.
        var dataCompetitor = _entityLayer.FindOrAddDataCompetitor(entry.Firstname ?? "", lastname ?? "", entry.Fiscode);
        var group = _conflictsResolver.Add(dataCompetitor, dataCompetitor.Fullname);

        group.AutoResolve(
            R.FisCode.Get(),
            () => dataCompetitor.FISCode,
            entry.Fiscode
        );
        
        group.AutoResolve(
            R.Nation.Get(),
            () => dataCompetitor.Nation,
            entry.Nationcode
        );
        
        group.AutoResolve(
            R.Firstname.Get() + " (FIS)",
            () => dataCompetitor.FisFirstname,
            entry.Firstname
        );
        
        group.AutoResolve(
            R.Lastname.Get() + " (FIS)",
            () => dataCompetitor.FisLastname,
            entry.Lastname
        );

        // The birthdate is offered only when it matches exactly, e.g. "07.03.1999"; an empty or
        // differently formatted cell leaves the stored birthdate alone.
        if (DateTime.TryParseExact(
                entry.Birthdate,
                "dd.MM.yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsedBirthdate))
        {
            group.AutoResolve(
                R.Birthdate.Get(),
                () => dataCompetitor.Birthdate,
                parsedBirthdate,
                x => x?.ToShortDateString()
            );
        }
        
        // The gender comes from the constructor, not from the row, so every competitor in one file
        // gets the same proposal. The extra predicate flags Gender.None to AutoResolve.
        group.AutoResolve(
            R.Gender.Get(),
            () => dataCompetitor.Gender,
            _gender,
            x => x == Gender.None,
            x => x.GetDescription()
        );
        
        return dataCompetitor;
    }

    /// <summary>
    /// An empty file makes First throw InvalidOperationException before anything is added; the
    /// first row alone defines name, date and type.
    /// </summary>
    private Competition ImportCompetition(FisCompetitionAthleteData[] entries)
    {
        var first = entries.First();
        var competition = _entityLayer.AddCompetition(CreateCompetition(first));
        
        // Read after DetectCompetitionType has set the type; a Combined competition passes true to
        // every Competitor created below.
        var hasCombined = competition.Type == CompetitionType.Combined;
        
        
        var className = _gender switch
        {
            Gender.Male => R.Male.Get(),
            Gender.Female => R.Female.Get(),
            _ => R.Unknown.Get()
        };

        var @class = _entityLayer.AddClass(new Class(competition, null, null, null, className));
        
        foreach (var entry in entries)
        {
            var dataCompetitor = ImportDataCompetitor(entry);
            _entityLayer.AddCompetitor(new Competitor(competition, dataCompetitor, hasCombined, null, null, @class));
        }
        
        // Rounds are added in this order, and only the qualification round gets the true flag.
        _entityLayer.AddRound(new Round(competition, R.Qualification.Get(), true));
        _entityLayer.AddRound(new Round(competition, R.Competition.Get(), false));
        _entityLayer.AddRound(new Round(competition, R.Final.Get(), false));

        return competition;
    }

    private static Competition CreateCompetition(FisCompetitionAthleteData entry)
    {
        // Individual and Gundersen are defaults that DetectCompetitionType may override. The name
        // joins category and discipline, and Trim drops the gap when one is missing, e.g. Catcode
        // "WC" and no Disciplinecode gives "WC".
        var competition = new Competition("", CompetitionType.Individual, CombinedFormat.Gundersen)
        {
            Name = (entry.Catcode + " " + entry.Disciplinecode).Trim(),
        };
        
        if (DateTime.TryParseExact(
                entry.Racedate,
                "dd.MM.yyyy",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsedRacedate))
        {
            competition.StartTime = parsedRacedate;
        }
        
        DetectCompetitionType(entry, competition);

        return competition;
    }
    
    /// <summary>
    /// The discipline code is upper-cased and parsed as a FisDiscipline name; a missing or unknown
    /// code keeps the Individual default. Combined is checked before team, so a discipline that
    /// counts as both becomes Combined with a team format.
    /// </summary>
    private static void DetectCompetitionType(FisCompetitionAthleteData firstEntry, Competition competition)
    {
        if (!Enum.TryParse<FisDiscipline>(firstEntry.Disciplinecode?.ToUpper(), out var discipline))
        {
            return;
        }
        
        if (discipline.IsDisciplineCombined())
        {
            competition.Type = CompetitionType.Combined;
            competition.CombinedFormat = discipline switch
            {
                FisDiscipline.MS => CombinedFormat.MassStart,
                FisDiscipline.TE => CombinedFormat.Team,
                FisDiscipline.TSP => CombinedFormat.TeamSprint,
                _ => CombinedFormat.Gundersen
            };
        }
        else if (discipline.IsDisciplineTeam())
        {
            competition.Type = CompetitionType.Team;
        }
    }
}

/// <summary>
/// Updates the FIS-side names and nation of competitors that already exist; rows whose FIS code
/// matches nobody are ignored and no competitor is created.
/// </summary>
public class FisNamesImporter : ICsvImporter
{
    private readonly EntityLayer _entityLayer;
    private readonly ConflictsResolver _conflictsResolver;

    public FisNamesImporter(EntityLayer entityLayer, ConflictsResolver conflictsResolver)
    {
        _entityLayer = entityLayer;
        _conflictsResolver = conflictsResolver;
    }

    public void Import(CsvReader reader)
    {
        // The header is read before any records so its column names can choose the layout.
        reader.Read();
        reader.ReadHeader();
        
        using var _ = new AutoContext(_entityLayer);
        
        // Only standings exports have a Competitorname column; a missing header falls through to
        // the athlete layout.
        if (reader.HeaderRecord?.Contains("Competitorname") == true)
        {
            ImportStandings(reader);
        }
        else
        {
            ImportAthletes(reader);
        }
        
        _conflictsResolver.Resolve();
    }

    private void ImportStandings(CsvReader reader)
    {
        var entries = reader
            .GetRecords<FisStandingsData>()
            .ToArray();
        
        foreach (var entry in entries)
        {
            string? firstname = null;
            string? lastname = null;
            if (!string.IsNullOrEmpty(entry.Competitorname))
            {
                // Words containing any lower-case letter form the first name, and the rest form
                // the last name, with order kept, e.g. "Abc Def GHI" gives "Abc Def" and "GHI".
                var words = entry.Competitorname.Split(" ");
                firstname = string.Join(" ", words.Where(x => x.Any(char.IsLower)));
                lastname = string.Join(" ", words.Where(x => !x.Any(char.IsLower)));
            }
            HandleEntry(entry.Fiscode, firstname, lastname, entry.Nationcode);
        }
    }
    
    private void ImportAthletes(CsvReader reader)
    {
        var entries = reader
            .GetRecords<FisCompetitionAthleteData>()
            .ToArray();
        
        foreach (var entry in entries)
        {
            HandleEntry(entry.Fiscode, entry.Firstname, entry.Lastname, entry.Nationcode);
        }
    }

    private void HandleEntry(int? fisCode, string? firstname, string? lastname, string? nation)
    {
        // Matches the first competitor whose FISCode equals the row's code.
        var dataCompetitor = _entityLayer.DataCompetitors.FirstOrDefault(x => x.FISCode == fisCode);
        
        if (dataCompetitor is null)
        {
            return;
        }
        
        var group = _conflictsResolver.Add(dataCompetitor, dataCompetitor.Fullname);

        // Names go into the FIS-specific fields, not into the competitor's own first and last
        // name.
        group.AutoResolve(
            R.Firstname.Get(),
            () => dataCompetitor.FisFirstname,
            firstname
        );
        
        group.AutoResolve(
            R.Lastname.Get(),
            () => dataCompetitor.FisLastname,
            lastname
        );
        
        group.AutoResolve(
            R.Nation.Get(),
            () => dataCompetitor.Nation,
            nation
        );
    }
}
