/*
 * Tests the rules entity setters and helpers apply without a database. Jump marks snap to fixed
 * steps, a team competitor's display bib depends on the competition type and the class group bib,
 * and HillInfo slot accessors use zero-based indexes.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;

namespace SelreLin.Tests.App.Data;

public class EntityRulesTests
{
    [Fact]
    public void JumpKeepsMarksInTheirSteps()
    {
        // Style marks round down to half points, cap at 20 (21 becomes 20) and floor at 0 (-1
        // becomes 0). Distance rounds down to half metres, speed to tenths and wind to hundredths.
        var jump = new Jump { StyleA = 17.7m, StyleB = 21m, FlightC = -1m, Distance = 126.9m, Speed = 91.27m, Wind = -1.234m };

        Assert.Equal([17.5m, 20m, 0m], new[] { jump.StyleA, jump.StyleB, jump.FlightC });
        Assert.Equal(126.5m, jump.Distance);
        Assert.Equal(91.2m, jump.Speed);
        Assert.Equal(-1.23m, jump.Wind);
    }

    [Fact]
    public void TeamCompetitorShowsTeamAndGroupBib()
    {
        var competition = new Competition("Team", CompetitionType.Team, CombinedFormat.Individual);
        var team = new JumpingTeam(competition, "NOR", bib: 3);
        var cls = new Class(competition, "Second", 2);
        var competitor = new Competitor(competition, null, false, cls: cls, jumpingTeam: team, bib: 7);

        // Team bib 3 and class group bib 2 give "3-2"; without a group bib only the team bib
        // shows; an individual competition shows the competitor's own bib 7.
        Assert.Equal("3-2", competitor.DisplayBib);
        cls.GroupBib = null;
        Assert.Equal("3", competitor.DisplayBib);
        competition.Type = CompetitionType.Individual;
        Assert.Equal("7", competitor.DisplayBib);
    }

    [Fact]
    public void HillInfoSlotsAreZeroBasedAndCopyLeavesHillAndCompetition()
    {
        var source = new HillInfo { NumJudges = 3 };
        // Index 0 is slot 1 and index 6 is slot 7; judges use letters, so index 4 is JudgeE.
        source.SetDesignation(0, "TD");
        source.SetPerson(6, "Ola");
        source.SetJury(6, true);
        source.SetJudge(4, "Kari");
        Assert.Equal(("TD", "Ola", true, "Kari"), (source.Designation1, source.Person7, source.Jury7, source.JudgeE));

        var hill = new Hill();
        var target = new HillInfo(new Competition(), hill, 5);
        // CopyFrom copies the slots and NumJudges, but the target keeps its own hill and
        // competition.
        target.CopyFrom(source);
        Assert.Equal(("TD", "Ola", true, "Kari", 3), (target.GetDesignation(0), target.GetPerson(6), target.GetJury(6), target.JudgeE, target.NumJudges));
        Assert.Same(hill, target.Hill);
        // Person slots only go up to index 6, so index 7 throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => target.GetPerson(7));
    }
}
