#region

using System.Collections;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;

#endregion

namespace SelreLin.App.Computation;

/// <summary>
/// Computation helper methods that filter various competitor and jump sets based
/// on competitor states. Some sort the results.
/// </summary>
public class ComputeHelpers(ComputeContext context)
{
	#region Variables + Properties 

	private readonly ComputeContext _context = context;

	private Competition Competition => _context.Competition;

	#endregion

	#region Valid Collections 

	public IEnumerable<Competitor> ValidCompetitors()
	{
		return ValidCompetitors(null, null, Competition.Competitors);
	}

	public IEnumerable<Competitor> ValidCompetitors(Round round)
	{
		return ValidCompetitors(null, round, Competition.Competitors);
	}

	public IEnumerable<Competitor> ValidCompetitors(ClassRound classRound)
	{
		return ValidCompetitors(classRound.Class, classRound.Round);
	}

	public IEnumerable<Competitor> ValidCompetitors(Class cls, Round round)
	{
		return ValidCompetitors(cls, round, cls.Competitors);
	}

	public IEnumerable<Competitor> ValidCompetitors(Round round, IEnumerable<Competitor> competitors)
	{
		return ValidCompetitors(null, round, competitors);
	}

	private IEnumerable<Competitor> ValidCompetitors(Class? cls, Round? round, IEnumerable<Competitor> competitors)
	{
		return competitors
			   .Where(x =>
				{
					return CompetitorValid(x, cls);
				})
			   .Where(x =>
				{
					// With no round, qualification is not checked. Otherwise, a competitor with no
					// jump in the round counts as not qualified.
					return
						round == null ||
						(_context.GetNull(x.Jumps
											   .FirstOrDefault(j => j.Round == round))?.Qualified ?? false);
				});
	}

	public IEnumerable<Jump> ValidJumps(Round round)
	{
		return ValidJumps(null, round, null);
	}

	public IEnumerable<Jump> ValidJumps(Class cls, Round round)
	{
		return ValidJumps(cls, round, cls.Competitors);
	}

	public IEnumerable<Jump> ValidJumps(Round round, IEnumerable<Competitor> competitors)
	{
		return ValidJumps(null, round, competitors);
	}

	private IEnumerable<Jump> ValidJumps(Class? cls, Round? round, IEnumerable<Competitor>? competitors)
	{
		// When no competitors are given, the round must be non-null and its own jumps are used.
		// When competitors are given, First throws if any of them has no jump for the round.
		var jumps = competitors != null ? competitors.Select(x =>
		{
			return x.Jumps.First(j =>
			{
				return j.Round == round;
			});
		}) : round!.Jumps;

		return jumps
			   .Where(x => _context[x].Qualified)
			   .Where(x =>
				{
					return CompetitorValid(x.Competitor, cls);
				});
	}

	/// <summary>
	/// If the competitor passed isn't null and matches the class being filtered to (if filtering
	/// to a class is even needed), it is passed through along with validation that if teams are
	/// enabled the competitor is assigned to one.
	/// </summary>
	/// <param name="competitor">The competitor to check.</param>
	/// <param name="filterClass">
	/// The class to filter to or <see langword="null" /> if just
	/// nullability checks are needed.
	/// </param>
	private bool CompetitorValid(Competitor competitor, Class? filterClass)
	{
		// A competitor without a class is always excluded, even with no class filter. With teams
		// enabled, competitors not assigned to a team are excluded too.
		return
			competitor.Class != null &&
			(filterClass == null ||
			 competitor.Class == filterClass) &&
			(competitor.JumpingTeam != null ||
			 !Competition.EnableTeams);
	}

	#endregion

	#region Jump Order 

	public Jump? GetNextJump(Jump current, bool matchClass)
	{
		return GetNextJump(current.Round, current.Competitor, matchClass);
	}

	public Jump? GetNextJump(Round round, Competitor current, bool matchClass)
	{
		// Only qualified jumps of classed competitors are ordered here, by their computed Order.
		return GetNextJump(ValidJumps(round)
						  .OrderBy(x => _context[x].Order), current, matchClass);
	}

	public Jump? GetPreviousJump(Round round, Competitor current, bool matchClass)
	{
		return GetPreviousJump(ValidJumps(round)
							  .OrderBy(x => _context[x].Order), current, matchClass);
	}

	public Jump? GetPreviousJump(
		IEnumerable<Jump> jumpsOrdered,
		Competitor current,
		bool matchClass)
	{
		// Searching "next" in the reversed order gives the previous jump. Reverse buffers the
		// whole sequence first.
		return GetNextJump(jumpsOrdered.Reverse(), current, matchClass);
	}

	public IEnumerable<Jump> GetNextJumps(
		IEnumerable<Jump> jumpsOrdered,
		Competitor current,
		int count,
		int skip = 1)
	{
		// The skip count is applied before flagged jumps are filtered out. With the default of 1,
		// only the current jump is dropped. With skip = 2, the jump right after it is also
		// dropped, even if it is flagged.
		return jumpsOrdered
			   .SkipWhile(x => x.Competitor != current && current != null)
			   .Skip(skip)
			   .Where(x => !x.HasFlag())
			   .Take(count);
	}

	/// <summary>
	/// Gets the next <see cref="Jump" /> in an ordered enumerable collection of jumps
	/// after an existing <see cref="Competitor" /> that doesn't have a flag.
	/// </summary>
	/// <param name="jumpsOrdered">The ordered collection of jumps to filter.</param>
	/// <param name="current">The <see cref="Competitor" /> to get the next jump of.</param>
	/// <param name="matchClass">
	/// True if the next jump needs to match the class of the current competitor,
	/// false if just the next jump is wanted regardless of its class.
	/// </param>
	public Jump? GetNextJump(
		IEnumerable<Jump> jumpsOrdered,
		Competitor current,
		bool matchClass)
	{
		// Jumps up to the current competitor are skipped, then the current one itself. If the
		// competitor is not in the sequence, everything is skipped and null is returned. Flagged
		// jumps are passed over, so the result is the first unflagged jump after the current one.
		var jump = jumpsOrdered
				  .SkipWhile(x => x.Competitor != current && current != null)
				  .Skip(1)
				  .FirstOrDefault(x => !x.HasFlag());

		// The search stops at the first unflagged jump. If that jump is in another class, null is
		// returned rather than looking further, so matching by class never crosses a class
		// boundary.
		if (matchClass &&
			current != null &&
			jump?.Competitor.Class != current.Class)
		{
			return null;
		}

		return jump;
	}

	#endregion

	#region Competitor Collection 

	/// <summary>
	/// Gets the <see cref="Competitor" /> from their bib, depending on if teams are enabled
	/// it'll filter based on the whole <paramref name="bib" /> from the team, otherwise it'll
	/// do a multi-digit number match on the competitors in the competition. If the
	/// <paramref name="bib" /> is invalid or has no match, <see langword="null" />
	/// is returned
	/// </summary>
	public Competitor? GetCompetitor(object? bib, Round round)
	{
		if (bib == null)
		{
			return null;
		}

		if (Competition.EnableTeams)
		{
			return GetTeamCompetitor(bib.ToString() ?? "", round);
		}

		var bibNum = ParseBib(bib);
		if (bibNum != null)
		{
			// Only competitors qualified in this round are searched. If bibs are duplicated, the
			// first match wins.
			return ValidCompetitors(round)
				  .FirstOrDefault(x => x.Bib == bibNum);
		}

		return null;
	}

	/// <summary>
	/// Gets the <see cref="Competitor" /> from a team string in the format
	/// team-bib < separator > group-bib, if either bib fails to parse <see langword="null" /> will be
	/// returned.
	/// </summary>
	private Competitor? GetTeamCompetitor(string bib, Round round)
	{
		// Exactly two pieces are required. For example, "12-3" and "12 3" both give team 12 and
		// group 3, but "12 - 3" splits into more pieces and returns null.
		var pieces = bib.Trim().Split('-', ' ');
		if (pieces.Length != 2)
		{
			return null;
		}

		var teamBib  = ParseBib(pieces[0]);
		var groupBib = ParseBib(pieces[1]);

		if (teamBib == null || groupBib == null)
		{
			return null;
		}

		return ValidCompetitors(round)
			  .FirstOrDefault(x =>
			   {
				   return x.GroupBib == groupBib
						  && ((x.JumpingTeam == null &&
							   teamBib == null) ||
							  x.JumpingTeam?.Bib == teamBib);
			   });
	}

	/// <summary>
	/// Gets the <see cref="Competitor" /> from their bib, depending on if teams are enabled
	/// it'll filter based on the whole <paramref name="bib" /> from the team, otherwise it'll
	/// do a multi-digit number match on the competitors in the competition for the <b>Combined
	/// </b>
	/// space. If the <paramref name="bib" /> is invalid or has no match, <see langword="null" />
	/// is returned
	/// </summary>
	public Competitor? GetCombinedCompetitor(object? bib)
	{
		if (bib == null)
		{
			return null;
		}

		if (Competition.EnableTeams)
		{
			return GetCombinedTeamCompetitor(bib.ToString() ?? "");
		}

		var bibNum = ParseBib(bib);
		if (bibNum == null)
		{
			return null;
		}

		// Combined lookups ignore rounds and only consider combined competitors, matching on
		// CombinedBib.
		return ValidCompetitors()
			  .Where(x => x.IsCombinedCompetitor)
			  .FirstOrDefault(x => x.CombinedBib == bibNum);
	}

	public Competitor? GetCompetitorByTag(string tag)
	{
		if (string.IsNullOrEmpty(tag))
		{
			return null;
		}

		return ValidCompetitors()
			  .Where(x => x.IsCombinedCompetitor)
			  .FirstOrDefault(x =>
			   {
				   return
					   x.ActualCombinedTag == tag ||
					   (x.CombinedTagSecondary == tag &&
						x.Competition.EnableSecondaryTags);
			   });
	}

	/// <summary>
	/// Gets the <see cref="Competitor" /> from either the passed in bib which will check the
	/// <b>Combined</b> space, or their tag as assigned in the chronometry software. If neither
	/// are passed the <see cref="Competitor" /> returned will be null,
	/// </summary>
	public Competitor? GetCombinedCompetitor(object? bib, string tag)
	{
		// The bib has priority, and the tag is only tried when the bib lookup gives null.
		return GetCombinedCompetitor(bib) ?? GetCompetitorByTag(tag);
	}

	/// <summary>
	/// Gets the <see cref="Lap" /> given a bib and tag like <see cref="GetCombinedCompetitor" />,
	/// but uses an order index to match based on the index in the lap array. Similar to
	/// <see cref="GetCombinedCompetitor" /> either bib or tag must be passed, whichever.
	/// </summary>
	public Lap? GetCombinedLap(object? bib, string tag, int lapIndex)
	{
		int? bibNum = null;
		// The bib is parsed here directly rather than through ParseBib. The tag is only used when
		// the bib does not parse. A parsed bib that matches no lap returns null without trying the
		// tag.
		if (int.TryParse(bib?.ToString(), out var iBib))
		{
			bibNum = iBib;
		}

		if (bibNum != null)
		{
			// This searches the laps of every competitor with no validity filter. When several
			// laps share the bib and index, the one ranked highest by its computed IsValid is
			// taken.
			return Competition.Competitors
							  .SelectMany(x => x.Laps)
							  .Where(x =>
							   {
								   return
									   x.OrderIndex == lapIndex &&
									   x.Bib == bibNum;
							   })
							  .MaxBy(x => _context[x].IsValid);
		}

		var competitor = GetCompetitorByTag(tag);
		return competitor?.Laps.FirstOrDefault(x => x.OrderIndex == lapIndex);
	}

	/// <summary>
	/// Gets the <see cref="Competitor" /> from a team string in the format
	/// team-bib < separator > group-bib, if either bib fails to parse <see langword="null" /> will be
	/// returned. The search is conducted over <see cref="ValidCompetitors()" />.
	/// </summary>
	private Competitor? GetCombinedTeamCompetitor(string bib)
	{
		var pieces = bib.Trim().Split('-', ' ');
		if (pieces.Length != 2)
		{
			return null;
		}

		var teamBib  = ParseBib(pieces[0]);
		var groupBib = ParseBib(pieces[1]);

		if (teamBib == null || groupBib == null)
		{
			return null;
		}

		return ValidCompetitors()
			  .Where(x => x.IsCombinedCompetitor)
			  .FirstOrDefault(x =>
			   {
				   return x.CombinedGroupBib == groupBib
						  && ((x.JumpingTeam == null &&
							   teamBib == null) ||
							  x.JumpingTeam?.CombinedBib == teamBib);
			   });
	}

	/// <summary>
	/// Attempts to parse a (potential) bib into a valid int
	/// </summary>
	private static int? ParseBib(object? bib)
	{
		switch (bib)
		{
			case int int1:
				return int1;

			default:
				// Callers must pass a non-null bib, since ToString is called on it. int.TryParse
				// accepts surrounding whitespace, so " 12 " parses as 12.
				if (int.TryParse(bib.ToString(), out var iBib))
				{
					return iBib;
				}

				break;
		}

		return null;
	}

	#endregion

	#region Class Sorting Utils 

	/// <summary>
	/// Groups a collection of <see cref="CompetitorComputed" /> into a
	/// <see cref="IEnumerable{T}" /> of <see cref="CcStartingClassDescriptor" /> based off
	/// the class.
	/// </summary>
	/// <param name="context">Context to provide data from</param>
	public IEnumerable<CcStartingClassDescriptor> GroupCcStarting(ComputeContext context)
	{
		return GroupCcStarting(context[context.Competition.Competitors]);
	}

	/// <summary>
	/// Groups a collection of <see cref="CompetitorComputed" /> into a
	/// <see cref="IEnumerable{T}" /> of <see cref="CcStartingClassDescriptor" /> based off
	/// the class.
	/// </summary>
	/// <param name="competitors">List of competitors to filter from</param>
	public IEnumerable<CcStartingClassDescriptor> GroupCcStarting(
		IEnumerable<CompetitorComputed> competitors)
	{
		// The list is materialised once so that both passes share one sort. GroupBy keeps source
		// order, so each group stays in CcOrder.
		competitors = competitors
					 .OrderBy(x => x.CcOrder)
					 .ToList();

		// Classes without a master class are yielded first, each as its own group. Competitors
		// with no CcClass fall into a null key and are dropped.
		foreach (var cls in competitors.Where(x => x.Model.CcClass?.MasterClass == null)
									   .GroupBy(x => x.Model.CcClass))
		{
			if (cls.Key != null)
			{
				yield return new CcStartingClassDescriptor(cls.Key, cls);
			}
		}

		// All classes under one master class are merged into a single group keyed by the master
		// class.
		foreach (var masterCls in competitors.Where(x => x.Model.CcClass?.MasterClass != null)
											 .GroupBy(x => x.Model.CcClass?.MasterClass))
		{
			if (masterCls.Key != null)
			{
				yield return new CcStartingClassDescriptor(masterCls.Key, masterCls);
			}
		}
	}

	/// <summary>
	/// Groups a collection of <see cref="CompetitorComputed" /> into a
	/// <see cref="IEnumerable{T}" /> of <see cref="CcRankingClassDescriptor" /> based off
	/// the class.
	/// </summary>
	/// <param name="context">Context to provide data from</param>
	public IEnumerable<CcRankingClassDescriptor> GroupCcRanking(ComputeContext context)
	{
		return GroupCcRanking(context[context.Competition.Competitors]);
	}

	/// <summary>
	/// Groups a collection of <see cref="CompetitorComputed" /> into a
	/// <see cref="IEnumerable{T}" /> of <see cref="CcRankingClassDescriptor" /> based off
	/// the class.
	/// </summary>
	/// <param name="competitors">List of competitors to filter from</param>
	public IEnumerable<CcRankingClassDescriptor> GroupCcRanking(
		IEnumerable<CompetitorComputed> competitors)
	{
		// Sorting before grouping keeps CcOrder within each group. Groups appear in the order of
		// their first competitor.
		foreach (var cls in competitors.OrderBy(x => x.CcOrder)
									   .GroupBy(x => x.Model.CcClass))
		{
			if (cls.Key != null)
			{
				yield return new CcRankingClassDescriptor(cls.Key, cls);
			}
		}
	}

	/// <summary>
	/// Sorts a collection of computed classes by their start times, then by the latest
	/// combined start time of their competitors.
	/// </summary>
	/// <param name="classes">List of classes to sort.</param>
	public IEnumerable<T> SortByStartTimes<T>(IEnumerable<T> classes) where T : CcClassDescriptor
	{
		// Classes without a start time go last. Ties are broken by the latest combined start time
		// among their competitors, again with nulls last.
		return classes.OrderByNullLast(x => x.StartTime)
					  .ThenByNullLast(cls => cls.Competitors.Max(x => x.Model.CombinedStartTime));
	}

	/// <summary>
	/// A base class descriptor that hold's a key and list of comptitors, with two sub classes
	/// that are <see cref="CcStartingClassDescriptor" /> that represents a collection
	/// of competitors for a unique start time, whereas
	/// <see cref="CcRankingClassDescriptor" /> represents a class which can be ranked.
	/// </summary>
	public abstract record CcClassDescriptor(object Key, IEnumerable<CompetitorComputed> Competitors)
	{
		public abstract TimeOnly? StartTime { get; }
	}

	/// <summary>
	/// Represents a collection of competitors and their combined time under the key space
	/// for a unique start time<br />
	/// Uses the actual start time of a class, or the start time of a master class.
	/// </summary>
	public record CcStartingClassDescriptor(object Key, IEnumerable<CompetitorComputed> Competitors)
		: CcClassDescriptor(Key, Competitors)
	{
		public Class? AsClass
		{
			get
			{
				return Key as Class;
			}
		}

		public MasterClass? AsMasterClass
		{
			get
			{
				return Key as MasterClass;
			}
		}

		/// <summary>
		/// Keys that are neither a Class nor a MasterClass have no start time, so they sort last.
		/// </summary>
		public override TimeOnly? StartTime => Key switch
											   {
												   Class cls        => cls.ActualStartTime,
												   MasterClass mCls => mCls.StartTime,
												   _                => null
											   };
	}

	/// <summary>
	/// Represents a class, ranked or non-ranked within the competitors list
	/// </summary>
	public record CcRankingClassDescriptor(Class Class, IEnumerable<CompetitorComputed> Competitors)
		: CcClassDescriptor(Class, Competitors)
	{
		public bool Ranked => Class.ActualRanked;

		public override TimeOnly? StartTime => Class.ActualStartTime;

		public new Class Class { get; init; } = Class;
	}

	#endregion
}
