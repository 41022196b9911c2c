using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.Core.Data;

namespace SelreLin.Tests.App.Computation;

/// <summary>A competition made through the EntityLayer in a temp SQLite file, computed by the program's ComputeContext.
/// The database path is a static setting, so the tests that open a database run in the collection "KModels database".</summary>
public sealed class CompetitionFixture : IDisposable
{
	/// <summary>
	/// One file per fixture, so no test sees another's data.
	/// </summary>
	private readonly string _path = Path.Combine(Path.GetTempPath(), $"kjump-{Guid.NewGuid():N}.sqlite");

	public CompetitionFixture(CompetitionType type, CombinedFormat format = CombinedFormat.Individual, int rounds = 2)
	{
		// Must be set before the EntityLayer is built. Pooling is off so no pooled connection
		// still holds the file when Dispose deletes it.
		KModels.DefaultConnectionString = $"Pooling=False;Data Source={_path}";
		Layer = new EntityLayer(false);
		// The jumping tests rely on these values: 90 m gives 60 points, 2 points a metre, 7 a
		// gate, 8 per m/s head wind, 9.68 per m/s tail wind.
		Hill = Layer.AddHill(new Hill("HS100", 90, 2.0m, 100, gateFactor: 7.0m) { HeadFactor = 8.0m, TailFactor = 9.68m });
		Competition = Layer.AddCompetition(new Competition("Test", type, format));
		Layer.LoadCompetitionData(Competition);
		for (var i = 1; i <= rounds; i++)
			Layer.AddRound(new Round(Competition, $"Round {i}"));
		Class = AddClass("Men");
		Compute = new ComputeContext(Competition);
	}

	/// <summary>A nordic combined competition of one round: 15 points a minute, the cross-country start at 10:00.</summary>
	public static CompetitionFixture Combined(CombinedFormat format = CombinedFormat.Gundersen)
	{
		var f = new CompetitionFixture(CompetitionType.Combined, format, rounds: 1);
		f.Class.CombinedPointFactor = 15m;
		f.Class.CombinedStartTime = new TimeOnly(10, 0);
		return f;
	}

	public EntityLayer Layer { get; }
	public Hill Hill { get; }
	public Competition Competition { get; }
	public Class Class { get; }
	public ComputeContext Compute { get; }
	public Round Round(int index) => Competition.RoundsOrdered.ElementAt(index);

	public Class AddClass(string name, int? groupBib = null) => Layer.AddClass(new Class(Competition, Hill, null, null, name, groupBib: groupBib));

	public Competitor AddAthlete(string name, int? bib, Class cls = null, JumpingTeam team = null, bool combined = false) =>
		Layer.AddCompetitor(new Competitor(Competition, Layer.AddDataCompetitor(new DataCompetitor(name, "Test", null)), combined, cls: cls ?? Class, jumpingTeam: team, bib: bib));

	/// <summary>Combined athletes with bibs 1, 2, ... and one jump each, then their start times from the points behind.</summary>
	public Competitor[] AddGundersenStarters(params (string Name, decimal Distance)[] athletes)
	{
		// Bibs follow argument order, starting at 1.
		var competitors = athletes.Select((x, i) => AddAthlete(x.Name, i + 1, combined: true)).ToArray();
		for (var i = 0; i < athletes.Length; i++)
			SetJump(competitors[i], 0, athletes[i].Distance);
		new StartTimeSetter(Compute).SetStartTimes();
		return competitors;
	}

	public static Jump SetJump(Competitor competitor, int round, decimal distance, decimal[] style = null, int? gate = null, decimal? wind = null)
	{
		// Throws unless the competitor has exactly one jump in that round.
		var jump = competitor.Jumps.Single(x => x.Round.OrderIndex == round);
		jump.Distance = distance;
		if (style != null)
			(jump.StyleA, jump.StyleB, jump.StyleC, jump.StyleD, jump.StyleE) = (style[0], style[1], style[2], style[3], style[4]);
		// Gate and wind are always overwritten, with null when not given.
		jump.Gate = gate;
		jump.Wind = wind;
		return jump;
	}

	public void Recompute() => Assert.True(Compute.Recompute());

	public void Dispose()
	{
		// Closed before the file is deleted.
		Layer.Dispose();
		File.Delete(_path);
		// Undoes setting changes made by a test, such as EnableWind.
		Settings.Default.Reload();
	}
}
