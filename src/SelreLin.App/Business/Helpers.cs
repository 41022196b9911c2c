using SelreLin.App.Data.Entities;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using System.Text.RegularExpressions;

namespace SelreLin.App.Business;

/// <summary>
/// Find-or-add helpers. Names are trimmed first, and a null or blank name returns null without
/// adding anything. When something already exists, the other arguments are ignored and the existing
/// item is returned unchanged.
/// </summary>
public static class Helpers {
    /// <summary>
    /// Finds all hills with specified name or adds a new one if none exist.
    /// </summary>
    public static Hill? FindOrAddHill(this EntityLayer entityLayer, string name, int kpoint, decimal metervalue, int? hillsize) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        // Matching goes through Equivalent, and the first match wins.
        var h = entityLayer.Hills.FirstOrDefault(x => x.Equivalent(name));

        h ??= entityLayer.AddHill(new Hill(name, kpoint, metervalue, hillsize));

        return h;
    }

    public static Hill? FindOrAddHill(this EntityLayer entityLayer, string name) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        // The first run of digits becomes both the K point and the hill size, so "HS 134" gives
        // 134. With no digits, or a number too large for int, TryParse fails and 0 is used.
        int.TryParse(Regex.Match(name, "\\d+").Value, out var hillsize);

        return entityLayer.FindOrAddHill(name, hillsize, DataHelpers.GetMeterValue(hillsize), hillsize);
    }

    /// <summary>
    /// Finds all courses with specified name or adds a new one if none exist.
    /// </summary>
    public static Course? FindOrAddCourse(this EntityLayer entityLayer,
                                          string name,
                                          decimal? distance,
                                          decimal? heightDiff,
                                          decimal? maximumClimb,
                                          decimal? totalClimb) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        return entityLayer.Courses.FirstOrDefault(x => x.Equivalent(name)) ?? entityLayer.AddCourse(new Course(name, distance, heightDiff, maximumClimb, totalClimb));
    }

    /// <summary>
    /// Finds all data competitors with specified firstname, lastname and FIS code or adds a new one if none exist.
    /// </summary>
    public static DataCompetitor? FindOrAddDataCompetitor(this EntityLayer entityLayer,
                                                          string? firstname,
                                                          string? lastname,
                                                          int? fisCode,
                                                          string? ewoxxCode = null) {
        // There is no null check here, so a competitor with every field null is still searched for
        // and created. ewoxxCode is used only for matching and is not stored on a new competitor.
        var dc = entityLayer.DataCompetitors.FirstOrDefault(x => x.Equivalent(fisCode, firstname, lastname, ewoxxCode));

        dc ??= entityLayer.AddDataCompetitor(new DataCompetitor(firstname, lastname, fisCode));

        return dc;
    }

    /// <summary>
    /// Finds class with specified name and hill size or adds a new one if none exist.
    /// Competition and class definition are mandatory.
    /// </summary>
    public static Class? FindOrAddClass(this EntityLayer entityLayer, Competition competition, string name, Hill? hill, MasterClass? masterClass, Course? course) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        // The master class is swapped for this competition's equivalent one. If it has none, the
        // class gets no master class.
        masterClass = masterClass == null ? null : competition.MasterClasses.FirstOrDefault(x => x.Equivalent(masterClass));

        // Classes are matched by name and hill only, so a different master class or course still
        // returns the existing class.
        var c = competition.Classes.FirstOrDefault(x => x.Equivalent(name, hill));

        c ??= entityLayer.AddClass(new Class(competition, hill, masterClass, course, name, true));

        return c;
    }

    /// <summary>
    /// Finds round with specified name or adds a new one if none exist.
    /// Competition and round name are mandatory.
    /// </summary>
    public static Round? FindOrAddRound(this EntityLayer entityLayer, Competition competition, string name, bool trial, DateTime? startTime) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        var r = competition.Rounds.FirstOrDefault(x => x.Equivalent(name));

        r ??= entityLayer.AddRound(new Round(competition, name, trial, startTime));

        return r;
    }

    /// <summary>
    /// Finds team class with specified name or adds a new one if none exist.
    /// Competition and team class name are mandatory.
    /// </summary>
    public static TeamClass? FindOrAddTeamClass(this EntityLayer entityLayer, Competition competition, string name, TimeOnly? combinedStartTime) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        var tc = competition.TeamClasses.FirstOrDefault(x => x.Equivalent(name));

        tc ??= entityLayer.AddTeamClass(new TeamClass(competition, name, combinedStartTime));

        return tc;
    }

    public static LapInfo FindOrAddLapInfo(this EntityLayer entityLayer, Class cls, int orderIndex) {
        var l = cls.LapsInfo.FirstOrDefault(x => x.Equivalent(cls, orderIndex));

        // AddLapInfo resets OrderIndex to -1 and refreshes the order, so the new entry's final
        // index comes from that refresh.
        l ??= entityLayer.AddLapInfo(new(cls, orderIndex));

        return l;
    }

    /// <summary>
    /// Finds jumping team with specified name or adds a new one if none exist.
    /// Competition and team name are mandatory.
    /// </summary>
    public static JumpingTeam? FindOrAddJumpingTeam(this EntityLayer entityLayer,
                                                    Competition competition,
                                                    string name,
                                                    bool unofficial,
                                                    TeamClass? teamClass) {
        name = name?.Trim();

        teamClass = teamClass == null ? null : competition.TeamClasses.FirstOrDefault(x => x.Equivalent(teamClass));

        if (name.IsNullOrEmpty()) {
            return null;
        }

        // Teams are matched on name, unofficial and team class, so the same name under a different
        // team class creates another team.
        var jt = competition.JumpingTeams.FirstOrDefault(x => x.Equivalent(name, unofficial, teamClass));

        jt ??= entityLayer.AddJumpingTeam(new JumpingTeam(competition, name, unofficial, null, teamClass));

        return jt;
    }

    /// <summary>
    /// Finds master class with specified name or adds a new one if none exist.
    /// Competition and master class name are mandatory.
    /// </summary>
    public static MasterClass? FindOrAddMasterClass(this EntityLayer entityLayer,
                                                    Competition competition,
                                                    string name,
                                                    Course? course,
                                                    decimal? distance,
                                                    decimal? pointFactor,
                                                    TimeOnly? startTime,
                                                    int? wave1,
                                                    int? wave2) {
        name = name?.Trim();

        if (name.IsNullOrEmpty()) {
            return null;
        }

        var mc = competition.MasterClasses.FirstOrDefault(x => x.Equivalent(name));

        mc ??= entityLayer.AddMasterClass(new MasterClass(competition, name, course, distance, pointFactor, startTime, wave1, wave2));

        return mc;
    }

    /// <summary>
    /// Finds competitor with specified data competitor or adds a new one if none exist.
    /// </summary>
    public static Competitor? FindOrAddCompetitor(this EntityLayer entityLayer,
                                                  Competition competition,
                                                  DataCompetitor? dataCompetitor,
                                                  bool combined,
                                                  string? combinedTag,
                                                  string? combinedTagSecondary,
                                                  Class? cls,
                                                  JumpingTeam? jumpingTeam) {
        // A null dataCompetitor never matches, so it always creates a new competitor.
        var c = dataCompetitor == null
                    ? null
                    : competition.Competitors.FirstOrDefault(x => x.DataCompetitor == dataCompetitor);

        if (c == null) {
            return entityLayer.AddCompetitor(new(competition,
                                                 dataCompetitor,
                                                 combined,
                                                 combinedTag,
                                                 combinedTagSecondary,
                                                 cls,
                                                 jumpingTeam,
                                                 null,
                                                 false,
                                                 false));
        }

        SetUnsetValues(c, combined, cls, jumpingTeam);

        return c;
    }

    /// <summary>
    /// Known competitors may not have been autoupdated yet.
    /// </summary>
    private static void SetUnsetValues(Competitor competitor, bool combined, Class? cls, JumpingTeam? jumpingTeam) {
        // Combined is always overwritten, even with false. Class and JumpingTeam are only filled
        // in when they are unset, and the combined tags are not updated.
        competitor.Combined = combined;

        competitor.Class ??= cls;

        competitor.JumpingTeam ??= jumpingTeam;
    }
}
