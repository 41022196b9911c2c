/*
 * Imports competitions read by the core importer into the entity layer. It either creates new
 * competitions with classes, hills, competitors, teams, functionaries and three rounds, or adds
 * competitors to an existing competition. All helpers work through the static _entityLayer, so
 * Import or ImportCompetitors must set it before any helper runs. Each competitor's field
 * differences are registered with the conflicts resolver. Resolve is called only after every
 * competitor has been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using static SelreLin.Core.ImportExport.SportsAdmin;
using SelreLin.Lib;
using SelreLin.Localization;
using SelreLin.Localization.Properties;
using Serilog;

namespace SelreLin.App.ImportExport;

public static class SportsAdmin
{
    /// <summary>
    /// Import assigns a new layer here and disposes it at the end of the call. ImportCompetitors
    /// assigns the caller's layer. The field keeps pointing at the last layer after either call
    /// returns.
    /// </summary>
    private static EntityLayer _entityLayer = null!;

    public static int[] Import(string path, ConflictsResolver conflictsResolver, Func<bool> promptSplitCallback)
    {
        var competitions = SelreLin.Core.ImportExport.SportsAdmin.Import(path);
        var ids = new List<int>();
        var splitCompetitions = false;
        
        // The split prompt is shown only when at least one team competition has more than one
        // class. Otherwise classes stay together.
        if (competitions.Any(competition => competition is { IsTeams: true, Classes.Length: > 1 }))
        {
            splitCompetitions = promptSplitCallback();
        }
        
        using (_entityLayer = new EntityLayer(false))
        {
            using (new AutoContext(_entityLayer))
            {
                // Competitions are processed in start-time order, so the returned ids follow that
                // order.
                foreach (var saCompetition in competitions.OrderBy(x => x.StartTime))
                {
                    if (splitCompetitions)
                    {
                        // Each class becomes its own competition named "<competition> - <class>",
                        // and one id is added per class.
                        foreach (var cls in saCompetition.Classes)
                        {
                            var competition = new Competition
                            {
                                Name = $"{saCompetition.Name} - {FormatClassName(saCompetition, cls)}",
                                StartTime = saCompetition.StartTime
                            };
                            CreateCompetition(saCompetition, [cls], competition, conflictsResolver);
                            ids.Add(competition.Id);
                        }
                    }
                    else
                    {
                        var competition = new Competition
                        {
                            Name = saCompetition.Name,
                            StartTime = saCompetition.StartTime
                        };
                        CreateCompetition(saCompetition, saCompetition.Classes, competition, conflictsResolver);
                        ids.Add(competition.Id);
                    }
                }
            }

            // Resolve runs before SaveChanges, so any changes it makes are part of the single
            // save.
            conflictsResolver.Resolve();
            _entityLayer.SaveChanges();
        }

        return ids.ToArray();
    }

    /// <summary>
    /// Returns the first competition whose start time equals startTime, or null when none matches.
    /// </summary>
    public static SaCompetition? ImportCompetition(string path, DateTime? startTime)
    {
        var saCompetitions = SelreLin.Core.ImportExport.SportsAdmin.Import(path);
        return saCompetitions
            .FirstOrDefault(saCompetition => saCompetition.StartTime == startTime);
    }

    /// <summary>
    /// Adds competitors to an existing competition through the caller's layer. When
    /// keepExistingCompetitors is false, every current competitor is removed in a separate bulk
    /// context and all imported ones are added fresh. When it is true, matching competitors are
    /// updated instead of added.
    /// </summary>
    public static void ImportCompetitors(
        SaCompetition saCompetition,
        IEnumerable<SaClass> saClasses,
        EntityLayer entityLayer,
        Competition competition,
        bool keepExistingCompetitors,
        bool importFunctionaries,
        ConflictsResolver conflictsResolver)
    {
        _entityLayer = entityLayer;
        using (var _ = new AutoContext(_entityLayer, bulk: true))
        {
            if (!keepExistingCompetitors)
            {
                _entityLayer.RemoveCompetitors(competition.Competitors.ToArray());
            }
        }

        using (var _ = new AutoContext(_entityLayer, bulk: true))
        {
            AddCompetitorsAndFunctionaries(saCompetition, saClasses, competition, keepExistingCompetitors, importFunctionaries, conflictsResolver);
            conflictsResolver.Resolve();
        }
    }

    private static void CreateCompetition(
        SaCompetition saCompetition,
        IEnumerable<SaClass> saClasses,
        Competition competition,
        ConflictsResolver conflictsResolver)
    {
        competition.Club = saCompetition.Club;
        competition.Place = saCompetition.Place;
        competition.Type = saCompetition.IsTeams ? CompetitionType.Team : CompetitionType.Individual;
        _entityLayer.AddCompetition(competition);

        // New competitions always add every competitor and import functionaries.
        AddCompetitorsAndFunctionaries(saCompetition, saClasses, competition, false, true, conflictsResolver);

        // Add rounds
        _entityLayer.AddRound(new Round(competition, R.T_Training.Get(), true));
        _entityLayer.AddRound(new Round(competition, R.T_Prequalification.Get(), false));
        _entityLayer.AddRound(new Round(competition, R.T_MainCompetition.Get(), false));

        // Runs after all classes and rounds exist, so every created class is included in the
        // ordering.
        _entityLayer.AutoOrderClasses(competition);
    }

    /// <summary>
    /// Returns null when nothing was stored; otherwise the list is rebuilt from the JSON written by
    /// SaveImportedFunctionaries.
    /// </summary>
    public static List<ParsedFunctionary>? LoadImportedFunctionaries(Competition competition)
    {
        if (string.IsNullOrEmpty(competition.ImportedFunctionaries))
        {
            return null;
        }
        return System.Text.Json.JsonSerializer.Deserialize<List<ParsedFunctionary>>(competition.ImportedFunctionaries);
    }

    private static void SaveImportedFunctionaries(SaCompetition saCompetition, Competition competition)
    {
        // With no functionaries, any list stored earlier is left unchanged rather than cleared.
        if (!saCompetition.Functionaries.Any())
        {
            return;
        }
        var list = saCompetition.Functionaries.Select(x => new ParsedFunctionary(x, saCompetition.Type));
        competition.ImportedFunctionaries = System.Text.Json.JsonSerializer.Serialize(list);
    }

    private static void AddCompetitorsAndFunctionaries(
        SaCompetition saCompetition,
        IEnumerable<SaClass> saClasses,
        Competition competition,
        bool keepExistingCompetitors,
        bool importFunctionaries,
        ConflictsResolver conflictsResolver)
    {
        foreach (var saClass in saClasses)
        {
            // addAllCompetitors is the inverse of keepExistingCompetitors.
            AddCompetitors(saCompetition, saClass, competition, !keepExistingCompetitors, importFunctionaries, conflictsResolver);
        }

        // The functionary list is stored once per competition, after all classes.
        if (importFunctionaries)
        {
            SaveImportedFunctionaries(saCompetition, competition);
        }
    }

    private static void AddCompetitors(
        SaCompetition saCompetition,
        SaClass saClass,
        Competition competition,
        bool addAllCompetitors,
        bool importFunctionaries,
        ConflictsResolver conflictsResolver)
    {
        var className = FormatClassName(saCompetition, saClass);
        // Team competitions group competitors by TeamBib in ascending order, with null first. Each
        // bib gets a class "<Team> <bib>" on the hill chosen by bib - 1. Example: Tag2 "66/106"
        // with bib 2 gives the hill segment "106". A null bib uses index 0 but gets no class, so
        // those competitors only join teams and no functionaries are assigned.
        if (saCompetition.IsTeams)
        {
            var teamClass = _entityLayer.FindOrAddTeamClass(competition, className, null);
            foreach (var gr in saClass.Competitors.GroupBy(x => x.TeamBib).OrderBy(x => x.Key))
            {
                var groupBib = gr.Key;
                var hillName = FormatHillName(saClass, (groupBib - 1) ?? 0);
                var hill = _entityLayer.FindOrAddHill(hillName);
                Class? cls = null;
                if (gr.Key != null)
                {
                    var combinedClassName = $"{R.T_Team.Get()} {groupBib}";
                    cls = _entityLayer.FindOrAddClass(competition, combinedClassName, hill, null, null);
                    if (cls != null)
                    {
                        cls.GroupBib = groupBib;
                    }
                }
                AddCompetitorsInner(gr, cls, teamClass, competition, addAllCompetitors, conflictsResolver);
                if (importFunctionaries)
                {
                    // Functionaries are written to the hill of every team group, so each group's
                    // hill gets the same judges.
                    AddFunctionaries(saCompetition, cls?.HillInfo);
                }
            }
        }
        else
        {
            // Individual classes use the first Tag2 segment for the hill name.
            var hillName = FormatHillName(saClass);
            var hill = _entityLayer.FindOrAddHill(hillName);
            var cls = _entityLayer.FindOrAddClass(competition, className, hill, null, null);
            AddCompetitorsInner(saClass.Competitors, cls, null, competition, addAllCompetitors, conflictsResolver);
            if (importFunctionaries)
            {
                AddFunctionaries(saCompetition, cls?.HillInfo);
            }
        }
    }

    /// <summary>
    /// Style judges go into slots A to E by letter, and a later judge with the same letter
    /// overwrites the earlier one. Other functionaries fill person and designation slots 0 to 6 in
    /// order. A warning is logged for each one beyond the seventh. The designation takes the raw
    /// role, not the parsed one.
    /// </summary>
    private static void AddFunctionaries(SaCompetition saCompetition, HillInfo? hillInfo)
    {
        if (hillInfo == null)
        {
            return;
        }
        var index = 0;
        foreach (var functionary in saCompetition.Functionaries)
        {
            var parsedFunctionary = new ParsedFunctionary(functionary, saCompetition.Type);
            if (parsedFunctionary.Style)
            {
                switch(parsedFunctionary.Role?.ToUpper())
                {
                case "A": hillInfo.JudgeA = parsedFunctionary.Name; break;
                case "B": hillInfo.JudgeB = parsedFunctionary.Name; break;
                case "C": hillInfo.JudgeC = parsedFunctionary.Name; break;
                case "D": hillInfo.JudgeD = parsedFunctionary.Name; break;
                case "E": hillInfo.JudgeE = parsedFunctionary.Name; break;
                }
            }
            else
            {
                if (index < 7)
                {
                    hillInfo.SetPerson(index, parsedFunctionary.Name);
                    hillInfo.SetDesignation(index, functionary.Role);
                    index++;
                }
                else
                {
                    Log.Warning("More than 7 functionaries not supported");
                }
            }
        }
    }

    private static void AddCompetitorsInner(
        IEnumerable<SaCompetitor> competitors,
        Class? cls,
        TeamClass? teamClass,
        Competition competition,
        bool addAllCompetitors,
        ConflictsResolver conflictsResolver)
    {
        foreach (var saCompetitor in competitors)
        {
            // Records with neither first nor last name are skipped. A missing part becomes an
            // empty string when the data competitor is looked up or added.
            if (saCompetitor.Firstname != null || saCompetitor.Lastname != null)
            {
                var competitor = _entityLayer.FindOrAddDataCompetitor(saCompetitor.Firstname ?? "", saCompetitor.Lastname ?? "", null);
                var group = conflictsResolver.Add(competitor, competitor.Fullname);
                group.AutoResolve<DateTime?>(R.DC_Birthdate.Get(), () => competitor.Birthdate, saCompetitor.Birthdate, x => x?.ToShortDateString());
                group.AutoResolve<string>(R.DC_Club.Get(), () => competitor.Club, saCompetitor.Club);
                group.AutoResolve<string>(R.DC_District.Get(), () => competitor.District, saCompetitor.District);
                group.AutoResolve<string>(R.DC_Team.Get(), () => competitor.Team, saCompetitor.Team);
                group.AutoResolve<string>(R.DC_Nation.Get(), () => competitor.Nation, saCompetitor.Nation);
                group.AutoResolve<string>(R.DC_CombinedTag.Get(), () => competitor.CombinedTag, saCompetitor.ChipNumber);
                group.AutoResolve<Gender>(R.DC_Gender.Get(), () => competitor.Gender, saCompetitor.Gender, x => x == Gender.None, x => x.GetDescription());
                // The team is found or added, and its nation and bib are updated, even when the
                // competitor already exists.
                var jumpingTeam = AddTeam(saCompetitor.TeamEntry, teamClass);
                if (addAllCompetitors)
                {
                    AddCompetitor(saCompetitor, competitor, cls, jumpingTeam, competition);
                }
                else
                {
                    // Sorting on Class == null puts competitors already in cls ahead of those
                    // without a class. A classless entry is therefore taken only when no entry in
                    // cls exists.
                    var existingCompetitor = competition.Competitors
                        .OrderBy(x => x.Class == null)
                        .FirstOrDefault(x => x.DataCompetitor == competitor && (x.Class == cls || x.Class == null));
                    if (existingCompetitor == null)
                    {
                        AddCompetitor(saCompetitor, competitor, cls, jumpingTeam, competition);
                    }
                    else
                    {
                        // The license is always overwritten. Class and team are filled in only
                        // when they are still empty.
                        existingCompetitor.HasLicense = saCompetitor.HasLicense;
                        existingCompetitor.Class ??= cls;
                        existingCompetitor.JumpingTeam ??= jumpingTeam;
                    }
                }
            }
        }
    }

    private static void AddCompetitor(SaCompetitor saCompetitor, DataCompetitor dataCompetitor, Class? cls,
        JumpingTeam? jumpingTeam, Competition competition)
    {
        var competitor = new Competitor(competition, dataCompetitor, false, null, null, cls, jumpingTeam)
        {
            HasLicense = saCompetitor.HasLicense,
        };
        _entityLayer.AddCompetitor(competitor);
    }

    private static JumpingTeam? AddTeam(SaTeam? saTeam, TeamClass? teamClass)
    {
        // Returns null when there is no team entry or no team class, which is always the case for
        // individual competitions.
        if (saTeam == null || teamClass == null)
        {
            return null;
        }
        var team = _entityLayer.FindOrAddJumpingTeam(teamClass.Competition, saTeam.Name, false, teamClass);
        if (team == null)
        {
            return null;
        }
        // Each team member processed writes these values again, so the last member's entry wins.
        team.Nation = saTeam.Nation;
        team.Bib = saTeam.TeamNo;
        return team;
    }

    private static string? FormatHillName(SaClass saClass, int hillIndex = 0)
    {
        // Returns null only when both tags are empty. An empty Tag2 splits to a single empty
        // segment, so the name is just Tag1.
        if (string.IsNullOrEmpty(saClass.Tag1) && string.IsNullOrEmpty(saClass.Tag2))
        {
            return null;
        }

        var arr = (saClass.Tag2 ?? "").Split("/");
        // An index past the end, or a negative one from bib 0, falls back to the last segment.
        // Example: Tag1 "HS" with Tag2 "66/106" and index 3 gives "HS 106".
        var tag2 = arr.ElementAtOrDefault(hillIndex) ?? arr.Last();

        return $"{saClass.Tag1} {tag2}".Trim();
    }

    /// <summary>
    /// Team classes use the trimmed exercise name. Individual classes prefix a gender word chosen
    /// by AgeTo below 18, for example a youth word for male with AgeTo 16. Gender values outside
    /// the three cases give only the class name.
    /// </summary>
    public static string FormatClassName(SaCompetition saCompetition, SaClass saClass)
    {
        if (saCompetition.IsTeams)
        {
            return saClass.ExerciseName?.Trim() ?? "";
        }
        else
        {
            var isYouth = saClass.AgeTo < 18;
            var gender = saClass.Gender switch
            {
                Gender.Male => isYouth ? R.JR_Boys.Get() : R.JR_Men.Get(),
                Gender.Female => isYouth ? R.JR_Girls.Get() : R.JR_Women.Get(),
                Gender.None => R.JR_Mixed.Get(),
                _ => null,
            };
            return $"{gender} {saClass.Name}".Trim();
        }
    }
}
