/*
 * Hands out ascending bib numbers from a start value, skipping numbers marked missing for the same
 * combined flag, and records which data competitor received which bib.
 */
using SelreLin.App.Data.Entities;

namespace SelreLin.App.Business;

public class BibNumberIterator(int startBib, bool combined, IEnumerable<MissingBib> missingBibs = null)
{
	private readonly HashSet<int> _missing = (missingBibs ?? []).Where(x => x.Combined == combined).Select(x => x.Number).ToHashSet();

	public int CurrentBib { get; private set; } = startBib;
	public Dictionary<DataCompetitor, int> CompetitorBibMap { get; } = [];

	public int Next()
	{
		// Example: at 5 with 6 missing, successive calls return 5, then 7.
		while (_missing.Contains(CurrentBib))
			CurrentBib++;
		return CurrentBib++;
	}

	public int Next(Competitor competitor)
	{
		var bib = Next();
		if (competitor.DataCompetitor != null)
			CompetitorBibMap[competitor.DataCompetitor] = bib;
		return bib;
	}

	public void Skip(int count)
	{
		for (var i = 0; i < count; i++)
			Next();
	}
}
