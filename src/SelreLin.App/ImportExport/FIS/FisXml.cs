/*
 * Builds the FIS results document for one jumping class, team class or combined class and writes
 * it as indented UTF-8 XML. Build first recomputes all results over the non-trial rounds. It then
 * fills the header, hill data, judges and run times, and adds ranked and unranked entries in rank
 * order. Problems are collected as log messages rather than thrown. Export builds if nothing has
 * been built yet and throws FisXmlException when there are no results or an error message exists.
 */
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.ImportExport.FIS.Export;
using SelreLin.Core.Data;
using Competitor = SelreLin.App.Data.Entities.Competitor;
using FisCompetitor = SelreLin.App.ImportExport.FIS.Export.Competitor;
using FisCourse = SelreLin.App.ImportExport.FIS.Export.Course;
using FisJump = SelreLin.App.ImportExport.FIS.Export.Jump;
using Jump = SelreLin.App.Data.Entities.Jump;

namespace SelreLin.App.ImportExport.FIS;

/// <summary>The FIS results XML (Fisresults) of one class or team class, from the computed results.</summary>
public class FisXml
{
    public enum LogLevel { Info, Warning, Error }

    public record LogMessage(LogLevel Level, string Message);

    /// <summary>
    /// Thrown by Export; Messages holds all collected messages, warnings included.
    /// </summary>
    public class FisXmlException(IEnumerable<LogMessage> messages) : Exception("FIS XML")
    {
        public IEnumerable<LogMessage> Messages { get; } = messages;
    }

    private readonly ComputeContext _compute;
    private readonly FisXmlSettings _settings;
    private readonly Class? _class;
    private readonly TeamClass? _teamClass;
    private readonly List<LogMessage> _messages = [];
    /// <summary>
    /// The non-trial rounds in order; a jump's run number is its index here plus one.
    /// </summary>
    private List<Round> _rounds = [];
    private Fisresults? _results;

    public FisXml(ComputeContext compute, FisXmlSettings settings, Class cls) => (_compute, _settings, _class) = (compute, settings, cls);

    public FisXml(ComputeContext compute, FisXmlSettings settings, TeamClass teamClass) => (_compute, _settings, _teamClass) = (compute, settings, teamClass);

    public IEnumerable<LogMessage> Messages => _messages;

    public void Build()
    {
        // Clears earlier output, so Build can run again after the data has changed.
        _messages.Clear();
        _results = null;
        var competition = _compute.Competition;
        _rounds = competition.RoundsOrdered.Where(x => !x.Trial).ToList();
        // The compute context is given these rounds and fully recomputed before any rank or points
        // are read.
        _compute.SetResultRoundLast(_rounds);
        _compute.Recompute(ComputeMode.All);

        // A team class takes a hill from GetAnyHill; without any hill, Build stops with an error
        // and leaves no results.
        var hill = _class?.Hill ?? _teamClass?.GetAnyHill();
        if (hill == null)
        {
            Add(LogLevel.Error, $"{Name}: no hill");
            return;
        }

        var header = new Raceheader(_settings.Sector, _settings.Gender, _settings.Season, _settings.Codex, _settings.Nation, _settings.Discipline,
            _settings.Category, _settings.Type, competition.Name, competition.Place, new Date(competition.StartTime ?? DateTime.Today));
        var jpInfo = new Raceinfo_jp(_settings.Hill, _settings.Plastic, hill.HillSize ?? 0, hill.KPoint, hill.MeterValue, hill.GateFactor ?? 0,
            hill.HeadFactor ?? 0, hill.TailFactor ?? 0);
        SetSoftware(jpInfo);
        jpInfo.JuryList.AddRange(_settings.Jury);
        jpInfo.MemberList.AddRange(_settings.Members);
        var hillInfo = hill.GetHillInfo(competition);
        // Judges map to functions by slot: judge A is function 0 and judge E function 4. Empty
        // slots are skipped without shifting the others.
        string?[] judges = [hillInfo?.JudgeA, hillInfo?.JudgeB, hillInfo?.JudgeC, hillInfo?.JudgeD, hillInfo?.JudgeE];
        for (var i = 0; i < judges.Length; i++)
            if (!string.IsNullOrWhiteSpace(judges[i]))
            {
                var (first, last, nation) = SplitName(judges[i]!);
                jpInfo.JudgesList.Add(new Judges(last, first, nation, (FisJudgeFunction)i));
            }
        for (var i = 0; i < _rounds.Count; i++)
        {
            // A round without a start time is left out of the run info with a warning, but later
            // rounds keep their numbers.
            if (_rounds[i].StartTime is { } start)
                jpInfo.RuninfoList.Add(new Runinfo_jp(i + 1, TimeOnly.FromDateTime(start), _rounds[i].EndTime));
            else
                Add(LogLevel.Warning, $"{_rounds[i].Name}: no start time");
        }

        var ranked = 0;
        if (_teamClass != null)
        {
            var race = new Race_jp(jpInfo);
            ranked = BuildTeams(race);
            _results = new Fisresults(header, race);
        }
        else if (competition.Type == CompetitionType.Combined)
        {
            var ccInfo = new Raceinfo_cc();
            SetSoftware(ccInfo);
            // The cross-country run is written only when the class has both an actual start time
            // and an actual course; the distance falls back from the class to the course, then to
            // 0.
            if (_class!.ActualStartTime is { } ccStart && _class.ActualCourse is { } course)
                ccInfo.RuninfoList.Add(new Runinfo_cc(ccStart, null, new FisCourse(course.Name, (int)(_class.ActualDistance ?? course.Distance ?? 0),
                    (int?)course.HeightDiff, (int?)course.MaximumClimb, (int?)course.TotalClimb)));
            var race = new Race_nk(jpInfo, ccInfo);
            ranked = BuildCombined(race);
            _results = new Fisresults(header, race);
        }
        else
        {
            var race = new Race_jp(jpInfo);
            ranked = BuildJumping(race);
            _results = new Fisresults(header, race);
        }

        // No ranked entry counts as an error, so Export refuses the result.
        if (ranked == 0)
            Add(LogLevel.Error, $"{Name}: no ranked results");
    }

    public void Export(string path)
    {
        if (_results == null)
            Build();
        // Either case throws with the collected messages, including the no-hill case where
        // _results stays null.
        if (_results == null || _messages.Any(x => x.Level == LogLevel.Error))
            throw new FisXmlException(_messages.ToArray());

        // The jump subclasses are passed as extra types so that XmlSerializer can write them in
        // the lists of base jumps.
        var serializer = new XmlSerializer(typeof(Fisresults), [typeof(FisJump), typeof(TeamJump)]);
        // The inner using disposes the XmlWriter, flushing it, before the text is read.
        using var writer = new StringWriterWithEncoding(Encoding.UTF8);
        using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
            serializer.Serialize(xml, _results);
        File.WriteAllText(path, writer.ToString(), Encoding.UTF8);
    }

    private string Name => _class?.DisplayName ?? _teamClass?.Name ?? "";

    private void Add(LogLevel level, string message) => _messages.Add(new LogMessage(level, message));

    private int BuildJumping(Race_jp race)
    {
        var order = 0;
        // Sorted by rank with the unranked last, and by bib within a tie; the order counter counts
        // only ranked entries.
        foreach (var c in _class!.Competitors.Select(x => _compute[x]).OrderBy(x => x.SelectedRank ?? int.MaxValue).ThenBy(x => x.Model.Bib))
        {
            var detail = new Resultdetail_jp();
            detail.JumpList.AddRange(Jumps(c.Model));
            // A ranked entry needs both rank and points. Any other competitor is listed as not
            // classified only when one of its jumps in these rounds has a status flag, and is
            // otherwise left out.
            if (c.SelectedRank is { } rank && c.SelectedPoints is { } points)
                race.JP_classified.JP_rankedList.Add(new Ranked_jp(rank, ++order, c.Model.Bib ?? 0, new Result_jp(points), detail) { Competitor = ToFis(c.Model) });
            else if (Flag(c.Model) is { } status)
                race.JP_notclassified.JP_notrankedList.Add(new Ranked_jp(status, null, c.Model.Bib ?? 0, detail) { Competitor = ToFis(c.Model) });
        }
        return race.JP_classified.JP_rankedList.Count;
    }

    private int BuildTeams(Race_jp race)
    {
        var order = 0;
        foreach (var t in _teamClass!.Teams.Select(x => _compute[x]).OrderBy(x => x.SelectedRank ?? int.MaxValue).ThenBy(x => x.Model.Bib))
        {
            // A team without rank or points is left out entirely, with no not-classified entry.
            if (t.SelectedRank is not { } rank || t.SelectedPoints is not { } points)
                continue;
            var detail = new Resultdetail_jp();
            // One team jump per round in which the team has points.
            for (var i = 0; i < _rounds.Count; i++)
                if (_compute[t.Model, _rounds[i]] is { Points: { } p } tj)
                    detail.JumpList.Add(new TeamJump(i + 1, p, tj.Rank ?? 0));
            race.JP_classified.JP_rankedList.Add(new Ranked_jp(rank, ++order, t.Model.Bib ?? 0, new Result_jp(points), detail)
                { Team = new Team(t.Model.FISCode, t.Model.Name, t.Model.Nation) });
        }
        return race.JP_classified.JP_rankedList.Count;
    }

    private int BuildCombined(Race_nk race)
    {
        var order = 0;
        // Sorted by total-time rank, then by combined bib; the bib written falls back from the
        // combined bib to the jumping bib, then to 0.
        foreach (var c in _class!.CombinedCompetitors.Select(x => _compute[x]).OrderBy(x => x.CcTotalTimeRank ?? int.MaxValue).ThenBy(x => x.Model.CombinedBib))
        {
            var bib = c.Model.CombinedBib ?? c.Model.Bib ?? 0;
            // An unranked competitor takes the combined status first and the last jump status
            // second, and is left out when neither exists.
            if (c.CcTotalTimeRank is { } rank)
            {
                var detail = new Resultdetail_nk();
                detail.JumpList.AddRange(Jumps(c.Model));
                race.NK_classified.NK_rankedList.Add(new Ranked_nk(rank, c.PhotoFinish, ++order, bib,
                    new Result_nk(c.TotalTime, c.TotalTimeBehind, c.JumpingOnlyPoints, c.JumpingOnlyRank), detail) { Competitor = ToFis(c.Model) });
            }
            else if ((ToFis(c.Model.CombinedStatus) ?? Flag(c.Model)) is { } status)
                race.NK_notclassified.NK_notrankedList.Add(new Ranked_nk(status, bib) { Competitor = ToFis(c.Model) });
        }
        return race.NK_classified.NK_rankedList.Count;
    }

    private IEnumerable<JumpBase> Jumps(Competitor competitor)
    {
        for (var i = 0; i < _rounds.Count; i++)
        {
            var jump = competitor.Jumps.FirstOrDefault(x => x.Round == _rounds[i]);
            if (jump == null)
                continue;
            // A flagged jump is written as status only, and a jump without a distance or computed
            // points is skipped. The gate falls back from the jump's gate to the base or jury
            // gate, then to 0.
            if (ToFis(jump.Status) is { } status)
                yield return new JumpBase(i + 1, status);
            else if (jump.Distance is { } distance && _compute[jump] is { Points: { } points } j)
                yield return new FisJump(i + 1, distance, j.PointsDistance ?? 0, jump.Speed, jump.Gate ?? jump.BaseOrJuryGate ?? 0, j.PointsGate ?? 0,
                    jump.Wind ?? 0, j.PointsWind ?? 0, points, j.Rank ?? 0, Marks(jump));
        }
    }

    /// <summary>
    /// Marks are written only when all five style marks are present.
    /// </summary>
    private static Judgesmarks? Marks(Jump jump) =>
        jump is { StyleA: { } a, StyleB: { } b, StyleC: { } c, StyleD: { } d, StyleE: { } e } ? new Judgesmarks(a, b, c, d, e) : null;

    /// <summary>
    /// The status of the last flagged jump, in the competitor's jump order, among the exported
    /// rounds.
    /// </summary>
    private FisStatus? Flag(Competitor competitor) =>
        competitor.Jumps.Where(x => _rounds.Contains(x.Round)).Select(x => ToFis(x.Status)).LastOrDefault(x => x != null);

    /// <summary>
    /// Any status other than these four maps to null, meaning no status.
    /// </summary>
    private static FisStatus? ToFis(StatusFlag status) => status switch
    {
        StatusFlag.DNS => FisStatus.DNS,
        StatusFlag.DNF => FisStatus.DNF,
        StatusFlag.DSQ => FisStatus.DSQ,
        StatusFlag.NPS => FisStatus.NPS,
        _ => null,
    };

    private FisCompetitor ToFis(Competitor competitor)
    {
        var d = competitor.DataCompetitor;
        // A missing FIS code is only a warning; the entry is still written.
        if (d?.FISCode == null)
            Add(LogLevel.Warning, $"{d?.Fullname}: no FIS code");
        FisPersonGender? gender = d?.Gender switch { Gender.Male => FisPersonGender.M, Gender.Female => FisPersonGender.F, _ => null };
        // FIS names are preferred over the plain names; only the birth year is written.
        return new FisCompetitor(d?.FISCode, d?.FisLastname ?? d?.Lastname, d?.FisFirstname ?? d?.Firstname, gender, d?.Nation, d?.Birthdate?.Year, d?.Club);
    }

    private static void SetSoftware(RaceinfoBase info)
    {
        info.Softwarename = "K-Jump";
        info.Softwareversion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
    }

    /// <summary>
    /// Splits at commas, periods and semicolons. The first part is the name, whose last word
    /// becomes the last name, and the second part is the nation. Example: "A B C, NOR" gives first
    /// "A B", last "C" and nation "NOR"; a single word becomes the first name with an empty last
    /// name.
    /// </summary>
    private static (string First, string Last, string? Nation) SplitName(string text)
    {
        var parts = text.Split(',', '.', ';');
        var names = parts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var nation = parts.Length > 1 ? parts[1].Trim() : null;
        return names.Length < 2 ? (names.FirstOrDefault() ?? "", "", nation) : (string.Join(" ", names[..^1]), names[^1], nation);
    }
}
