/*
 * Computes competition results for combined jumping and cross-country: per-round jump points,
 * ranks, qualification, gates and points to beat, team totals, cross-country times, photo-finish
 * groups, start points and lap heats. The public Entry methods choose the steps each competition
 * format needs and run them in a fixed order, so values a later step reads (start points, CC point
 * totals, total time ranks, lap ranks) have already been written by an earlier one. Every result
 * is written onto computed objects taken from the shared ComputeContext, and the Orderer re-sorts
 * them after changes. Configure should be called first, because per-class jumping, start point and
 * cross-country steps only visit the configured classes.
 */
using System.Collections.Immutable;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Computation;

/// <summary>
/// Holds no results beyond the configured class set; every derived value is stored on context
/// objects, so each call recomputes from the models.
/// </summary>
public class Computer
{
	/// <summary>
	/// Maximum gap in milliseconds allowed for two neighbouring finishers to share a photo-finish
	/// group, applied to both finish time and total time.
	/// </summary>
	private const int PhotoFinishThreshold = 100;

	private readonly ComputeContext _context;
	/// <summary>
	/// Empty until Configure runs, so the class-based steps do nothing before then.
	/// </summary>
	private ImmutableHashSet<Class> _currentClasses;
	private readonly Orderer _orderer;

	private CompetitionOptions Options => CompetitionOptions.Instance;
	private Competition Competition => _context.Competition;
	private Round? SelectedResultRound => _context.SelectedResultRound;
	private bool SelectedResultUseCc => _context.SelectedResultModeCc;

	public Computer(ComputeContext context, Orderer orderer)
	{
		_context = context;
		_orderer = orderer;
		_currentClasses = ImmutableHashSet<Class>.Empty;
	}

	public void Configure(IEnumerable<Class> classes)
	{
		// Replaces the whole set on each call; duplicate classes in the input collapse into one
		// entry.
		_currentClasses = classes.ToImmutableHashSet();
	}

	public void UpdateToBeat()
	{
		// Calls the parameterless UpdateToBeat on every computed jump of every round, with no
		// class or team grouping.
		foreach (var round in Competition.Rounds)
		{
			foreach (var jump in _context[round.Jumps])
			{
				jump.UpdateToBeat();
			}
		}
	}

	#region Non-Team Modes

	public void EntryComputeJumping()
	{
		ComputeJumping();
	}

	public void EntryComputeTeamJumping()
	{
		ComputeTeamJumping();
	}

	public void EntryComputeGundersen(ComputeMode mode)
	{
		// Update manual points first if necessary
		if (mode.ShouldRecompute(ComputeMode.Jumping))
		{
			// Jumping is recomputed without its selected-results refresh because
			// ComputeJumpCcPoints must first write the CC point totals that the refresh may copy;
			// the refresh runs right after it instead.
			ComputeJumping(false);
			ComputeJumpCcPoints();
			UpdateSelectedResultsJumping();
			UpdateCompetitorsCcPoints();
		}

		// Cross-country times and ranks are recomputed on every call, whatever the mode.
		ComputeCc();
	}

	public void EntryComputeCompact(ComputeMode mode)
	{
		// Compact uses exactly the Gundersen sequence.
		EntryComputeGundersen(mode);
	}

	public void EntryComputeMassStart(ComputeMode mode)
	{
		// Update manual points first if necessary
		if (mode.ShouldRecompute(ComputeMode.CrossCountry))
		{
			// CC runs before start points are updated, and both run before jumping, because
			// ComputeJumping seeds each ranked class's totals with the competitors' start points
			// when the competition has a cross-country start.
			ComputeCc();
			UpdateStartPoints();
		}

		// Update individual
		ComputeJumping();
	}

	public void EntryComputeSuperSprint(ComputeMode mode)
	{
		// Update manual points first if necessary
		if (mode.ShouldRecompute(ComputeMode.CrossCountry))
		{
			ComputeCc();
			ComputeSuperSprint();
			UpdateStartPoints();
		}

		// Update individual
		ComputeJumping();
	}

	public void EntryComputeKombiSprint(ComputeMode mode)
	{
		// Update manual points first if necessary
		if (mode.ShouldRecompute(ComputeMode.CrossCountry))
		{
			ComputeCc();
			// Kombi times are derived after the regular CC computation and before start points are
			// updated.
			ComputeKombiSprint();
			UpdateStartPoints();
		}

		// Update individual
		ComputeJumping();
	}

	#endregion

	#region Team Modes

	public void EntryComputeTeamSprint(ComputeMode mode)
	{
		// Update manual points first if necessary
		if (mode.ShouldRecompute(ComputeMode.Jumping))
		{
			ComputeTeamJumping();
		}

		ComputeCc();
		// Runs after ComputeCc on every call and resets the start points of every competitor
		// before computing team times.
		ComputeTeamCc();
	}

	#endregion

	#region Shared Entry

	public void EntryUpdateSelectedResults()
	{
		UpdateSelectedResultsJumping();
		// Team selected results are only refreshed when teams are enabled.
		if (Competition.EnableTeams) UpdateSelectedResultsTeamJumping();
	}

	public void EntrySetHeatGroups(int lapIndex)
	{
		// Update ordering first
		_orderer.OrderCc();
		// Passing the lap index makes only that lap's heat groups be written; other laps only get
		// their qualification recomputed.
		ComputeCc(lapIndex);
	}

	#endregion

	#region Update Selected Results

	private void UpdateSelectedResultsJumping()
	{
		var computedCompetitors = _context[Competition.Competitors];

		// A null selected round means the total view: the selected fields are cleared instead of
		// being copied from a round.
		if (SelectedResultRound == null)
		{
			// Total
			computedCompetitors
				.SetDefault(x => x.SelectedRank)
				.SetDefault(x => x.SelectedPoints)
				.SetDefault(x => x.SelectedPointsBehind)
				.SetDefault(x => x.JumpingOnlyPoints)
				.SetDefault(x => x.JumpingOnlyRank);
			return;
		}

		// Round
		foreach (var item in computedCompetitors)
		{
			// Each competitor must have a jump in the selected round, since First throws
			// otherwise. SelectedResultModeCc switches rank, points and points behind to the
			// cross-country point totals; jumping-only values are copied in both modes.
			var lastJump = _context[item.Model.Jumps].First(x => x.Model.Round == SelectedResultRound);
			item.SelectedRank = SelectedResultUseCc ? lastJump.CcTotalPointsRank : lastJump.TotalRank;
			item.SelectedPoints = SelectedResultUseCc ? lastJump.CcTotalPoints : lastJump.TotalPoints;
			item.SelectedPointsBehind = SelectedResultUseCc ? lastJump.CcTotalPointsBehind : lastJump.TotalPointsBehind;
			item.JumpingOnlyPoints = lastJump.JumpingOnlyTotalPoints;
			item.JumpingOnlyRank = lastJump.JumpingOnlyTotalRank;
		}
	}

	private void UpdateSelectedResultsTeamJumping()
	{
		var computedTeams = _context[Competition.JumpingTeams];

		if (SelectedResultRound == null)
		{
			computedTeams
				.SetDefault(x => x.SelectedRank)
				.SetDefault(x => x.SelectedPoints)
				.SetDefault(x => x.SelectedPointsBehind);
			return;
		}

		foreach (var team in computedTeams)
		{
			// Reads the team's computed result for the selected round; its total rank, points and
			// points behind become the team's selected values.
			var computedRoundTeam = _context[team.Model, SelectedResultRound];
			team.SelectedRank = computedRoundTeam.TotalRank;
			team.SelectedPoints = computedRoundTeam.TotalPoints;
			team.SelectedPointsBehind = computedRoundTeam.TotalPointsBehind;
		}
	}

	#endregion

	#region Jumping

	/// <summary>
	/// Compute jumping for all classes for round, jump and total.
	/// </summary>
	private void ComputeJumping(bool updateSelectedResults = true)
	{
		// Each configured class is computed on its own; competitors without a class then get
		// not-qualified, will-not-qualify and no-rank results.
		foreach (var cls in _currentClasses)
		{
			ComputeJumping(cls);
		}

		var noClassCompetitors = Competition.Competitors.Where(x => x.Class is null);
		ResetJumps(noClassCompetitors);

		if (updateSelectedResults)
		{
			UpdateSelectedResultsJumping();
		}

		// Orders are refreshed only after every class and the selected results have been written.
		_orderer.UpdateGlobalJumpOrders();
		_orderer.OrderSelected();
	}

	/// <summary>
	/// Compute jumping for the specified class for round, jump and total.
	/// </summary>
	private void ComputeJumping(Class cls)
	{
		// Two running totals per competitor: one for trial rounds and one for scoring rounds, so
		// trial points never enter the real totals. Both start at null, meaning no points yet.
		var totalPoints = MakeEmptyPoints(cls.Competitors);
		var trialTotalPoints = MakeEmptyPoints(cls.Competitors);
		var qualifiedMap = new Dictionary<Competitor, bool>();

		// Normalize start points
		if (Competition.CrossCountryStart && cls.ActualRanked)
		{
			// Start points become the initial totals, so later jump points are added on top of
			// them.
			ApplyStartPoints(totalPoints);
		}

		// Holds the totals map of the previous round, because qualification is judged on standings
		// before the round; for the first round it is null and the round's own initial totals are
		// used.
		Dictionary<Competitor, decimal?>? prevRound = null;
		foreach (var round in Competition.RoundsOrdered)
		{
			// Every class needs a ClassRound for every round; First throws otherwise.
			var classRound = cls.ClassRounds.First(x => x.Round == round);
			var computedJumps = _context[round.Jumps.Where(x => x.Competitor.Class == cls)];
			var roundTotalPoints = round.Trial ? trialTotalPoints : totalPoints;

			var qualificationMap = prevRound ?? roundTotalPoints;
			// A class without competitors has an empty map, and then every jump is qualified.
			var qualifyAll = qualificationMap.Keys.Count == 0;
			UpdateQualified(classRound, computedJumps, qualificationMap, qualifiedMap, qualifyAll);

			// Reset scores
			if (round.Trial)
				ResetPoints(trialTotalPoints);

			// The trial totals are cleared only after qualification has read them, so a trial
			// round can qualify on earlier trial standings but scores from zero. TotalPointsBefore
			// is captured before this round's points are added.
			UpdateJumpPointsBefore(computedJumps, roundTotalPoints);
			_orderer.OrderJumps(classRound, computedJumps);
			ComputeJumpPoints(computedJumps, roundTotalPoints);
			ComputeJumpRanks(cls, computedJumps);

			// Update rules and alerts
			ComputeToBeat(computedJumps);
			// Will-qualify reads totals that already include this round, and pending gates walk
			// the jump order set above.
			UpdateWillQualify(classRound, computedJumps, roundTotalPoints);
			UpdatePendingGates(classRound, computedJumps);

			// The next round judges qualification on this map; consecutive trial rounds share the
			// same dictionary.
			prevRound = roundTotalPoints;
		}
	}

	/// <summary>
	/// Update points for all jumps for the group.
	/// </summary>
	private void ComputeJumpPoints(IEnumerable<JumpComputed> jumps, Dictionary<Competitor, decimal?> pointsMap)
	{
		foreach (var jump in jumps)
		{
			var competitor = jump.Model.Competitor;

			// Update main point
			if (Options.EnableJumpingPointsOverride && Competition.CrossCountryFinish && jump.Model.Competitor.JumpingPointsOverride != null)
			{
				// With the jumping points override active, UpdatePoints is called with false and
				// the points are then replaced: the override counts only in the last ordered round
				// and earlier rounds contribute nothing, so the total becomes the initial total
				// plus the override.
				jump.UpdatePoints(false);
				jump.Points = jump.Model.Round == Competition.RoundsOrdered.LastOrDefault() ? competitor.JumpingPointsOverride : null;
			}
			else
			{
				jump.UpdatePoints(true);
			}

			// Increment total
			if (jump.Points != null)
				pointsMap[competitor] = (pointsMap[competitor] ?? 0) + jump.Points;

			// Null points leave the total unchanged. Example: start points 12 and jump points
			// 110.5 give TotalPoints 122.5 and JumpingOnlyTotalPoints 110.5, because the
			// competitor's start points are subtracted back out.
			jump.TotalPoints = pointsMap[competitor];
			jump.JumpingOnlyTotalPoints = jump.TotalPoints - (_context[competitor].StartPoints ?? 0);
		}
	}

	/// <summary>
	/// Rank jumps in the class round.
	/// </summary>
	private void ComputeJumpRanks(Class cls, List<JumpComputed> jumps)
	{
		// Unranked classes get every rank field and the total points behind cleared instead of
		// computed.
		if (cls.ActualRanked)
		{
			jumps.SetRankBy(
				x => x.Points,
				x => x.Rank,
				asc: true);

			jumps.SetRankBy(
				x => x.PointsDistance,
				x => x.RankDistance,
				asc: true);

			jumps.SetRankBy(
				x => x.PointsStyle,
				x => x.RankStyle,
				asc: true);

			jumps.SetRankBy(
				x => x.TotalPoints,
				x => x.TotalRank,
				asc: true);

			jumps.SetPointsBehindBy(
				x => x.TotalPoints,
				x => x.TotalPointsBehind);

			jumps.SetRankBy(
				x => x.JumpingOnlyTotalPoints,
				x => x.JumpingOnlyTotalRank,
				asc: true);
		}
		else
		{
			jumps.SetDefault(x => x.Rank);
			jumps.SetDefault(x => x.RankDistance);
			jumps.SetDefault(x => x.RankStyle);
			jumps.SetDefault(x => x.TotalRank);
			jumps.SetDefault(x => x.TotalPointsBehind);
			jumps.SetDefault(x => x.JumpingOnlyTotalRank);
		}
	}

	/// <summary>
	/// Update rules for qualification, according to round setting and the
	/// qualification state of the totals of competitors in the group prior
	/// to the round.
	/// </summary>
	private void UpdateQualified(ClassRound classRound, IEnumerable<JumpComputed> jumps, Dictionary<Competitor, decimal?> totalPoints, Dictionary<Competitor, bool> qualifiedMap, bool qualifyAll)
	{
		if (qualifyAll || !classRound.EnableJumpingQualification)
		{
			// Qualify all if round qualification is not enabled
			foreach (var jump in jumps)
			{
				qualifiedMap[jump.Model.Competitor] = true;
				jump.Qualified = true;
			}
		}
		else
		{
			// Standings before the round are ranked into a separate map keyed by competitor, so
			// every jump's competitor must be a key of totalPoints.
			var number = classRound.QualifiedNumber;

			// Get the qualified number
			var rankings = totalPoints.ToDictionary(x => x.Key, _ => (int?)null);
			rankings.SetRankBy(x => totalPoints[x.Key], asc: true, qualified: true);

			foreach (var jump in jumps)
			{
				var competitor = jump.Model.Competitor;
				bool qualified;
				// Precedence: an override on the jump always qualifies; otherwise a competitor
				// already marked not qualified earlier stays out; otherwise a null QualifiedNumber
				// qualifies everyone and a number N qualifies ranks 1 to N. Example: with N = 30,
				// rank 30 qualifies, rank 31 does not, and a null rank compares false and does not
				// qualify.
				qualified = jump.Model.OverrideQualified
					            ? true
					            : qualifiedMap.ContainsKey(competitor) && !qualifiedMap[competitor]
						            ? false
						            : number == null || rankings[competitor] <= number;
				// Stored in qualifiedMap so a non-qualification carries into later rounds of this
				// class.
				qualifiedMap[competitor] = qualified;
				jump.Qualified = qualified;
			}
		}
	}

	/// <summary>
	/// Update the jump computed objects in the group to indicate if
	/// the competitor will next qualify or not according to the
	/// standings of the rounds prior to the qualification.
	/// </summary>
	private void UpdateWillQualify(ClassRound classRound, List<JumpComputed> jumps, Dictionary<Competitor, decimal?> totalPoints)
	{
		// Only a following round with qualification enabled gets a prediction; otherwise both
		// flags are cleared.
		var nextRound = classRound.NextClassRound();
		if (nextRound?.EnableJumpingQualification != true)
		{
			ResetWillQualify(jumps);
			return;
		}

		// Get the qualified number
		int? qualifiedNumber = nextRound.QualifiedNumber - jumps.Count(x => x.Qualified && !x.Model.HasJumped());

		// Get the rankings
		var rankings = totalPoints.ToDictionary(x => x.Key, _ => (int?)null);
		// The places counted are the next round's QualifiedNumber minus the qualified jumps not
		// yet made, which are treated as already holding places. Example: 30 places with 4
		// qualified competitors still to jump leaves 26, so current ranks 1 to 26 show as
		// qualifying. A null QualifiedNumber gives null and disables the display.
		rankings.SetRankBy(x => totalPoints[x.Key], asc: true, qualified: true);

		foreach (var jump in jumps)
		{
			var competitor = jump.Model.Competitor;
			var overrideQualified = jump.Model.NextJump?.OverrideQualified ?? false;

			// A competitor without points gets no prediction, unless the next jump is overridden
			// to qualified, which always predicts qualification.
			if (totalPoints[competitor] == null && !overrideQualified)
			{
				// No points, and not overridden to qualified
				jump.WillQualify = null;
			}
			else
			{
				jump.WillQualify = overrideQualified || qualifiedNumber == null || rankings[competitor] <= qualifiedNumber;
			}

			jump.WillQualifyEnabled = qualifiedNumber != null;
		}
	}

	private void ResetWillQualify(IEnumerable<JumpComputed> jumps)
	{
		foreach (var jump in jumps)
		{
			jump.WillQualify = null;
			jump.WillQualifyEnabled = false;
		}
	}

	/// <summary>
	/// Computing distance and style to beat for all jumps in the group.
	/// </summary>
	private void ComputeToBeat(List<JumpComputed> jumps)
	{
		// The parameter is replaced by a sorted copy, so the caller's list keeps its jump order.
		// Descending order puts null totals last, so first and second are the two best totals, or
		// null when fewer exist.
		jumps = jumps.OrderByDescending(x => x.TotalPoints).ToList();
		var first = jumps.ElementAtOrDefault(0)?.TotalPoints;
		var second = jumps.ElementAtOrDefault(1)?.TotalPoints;
		foreach (var jump in jumps)
		{
			jump.UpdateToBeat(first, second);
		}
	}

	#endregion

	#region Team Jumping

	private void ComputeTeamJumping()
	{
		foreach (var teamClass in Competition.TeamClasses)
		{
			ComputeTeamJumping(teamClass);
		}

		// In team mode a competitor is also reset when its team, or that team's team class, is
		// missing.
		var noClassCompetitors = Competition.Competitors.Where(x => x.Class is null || x.JumpingTeam?.TeamClass is null);
		ResetJumps(noClassCompetitors);

		UpdateSelectedResultsJumping();
		// Unlike individual jumping, selected results are always refreshed here.
		UpdateSelectedResultsTeamJumping();

		_orderer.UpdateGlobalTeamJumpOrders();
		_orderer.OrderSelected();
	}

	/// <summary>
	/// Compute team jumping for the specified class for round, jump and total.
	/// Team points are calculated as the sum of all points before for the
	/// individual in the group.
	/// </summary>
	private void ComputeTeamJumping(TeamClass teamClass)
	{
		// Team management
		var teams = teamClass.Teams;
		// Uses every class of the competition, not the configured set.
		var classes = Competition.Classes;
		var teamCompetitors = teams.SelectMany(x => x.Competitors).ToList();

		// Utilities
		var totalPoints = MakeEmptyPoints(teamCompetitors);
		// Trial and scoring rounds keep separate individual totals, team totals and team ranks, as
		// in individual jumping.
		var trialTotalPoints = MakeEmptyPoints(teamCompetitors);
		var totalTeamPoints = MakeEmptyPoints(teams);
		var trialTotalTeamPoints = MakeEmptyPoints(teams);
		var totalTeamRanks = MakeEmptyRanks(teams);
		var trialTotalTeamRanks = MakeEmptyRanks(teams);
		var qualifiedMap = new Dictionary<JumpingTeam, bool>();

		Dictionary<JumpingTeam, decimal?>? prevRound = null;
		foreach (var round in Competition.RoundsOrdered)
		{
			var computedTeamJumps = _context[teams, round];
			var computedIndividualJumps = _context[round.Jumps.Where(x => x.Competitor.JumpingTeam?.TeamClass == teamClass)];
			var roundTotalPoints = round.Trial ? trialTotalPoints : totalPoints;
			var roundTotalTeamPoints = round.Trial ? trialTotalTeamPoints : totalTeamPoints;
			var roundTotalTeamRanks = round.Trial ? trialTotalTeamRanks : totalTeamRanks;

			// Update qualified
			var qualificationMap = prevRound ?? roundTotalTeamPoints;
			// Every team qualifies when there are no team competitors or the competition type is
			// Combined.
			var qualifyAll = roundTotalPoints.Keys.Count == 0 || Competition.Type == CompetitionType.Combined;
			UpdateQualifiedTeams(round, computedIndividualJumps, computedTeamJumps, qualificationMap, qualifiedMap, qualifyAll);

			// Reset scores
			if (round.Trial)
			{
				ResetPoints(trialTotalPoints);
				ResetPoints(trialTotalTeamPoints);
				ResetRanks(trialTotalTeamRanks);
			}

			// Update team jumps before
			UpdateTeamJumpPointsBefore(computedTeamJumps, roundTotalTeamPoints, roundTotalTeamRanks);

			// Process each class in order
			foreach (var group in classes.OrderBy(x => x.GroupBib))
			{
				// Classes are taken in GroupBib order, so team totals build up group by group;
				// each group's jumps are ordered against the team totals as they stand after the
				// earlier groups of this round.
				var classRound = group.ClassRounds.First(x => x.Round == round);
				var computedIndividualGroupJumps = computedIndividualJumps.Where(x => x.Model.Competitor.Class == group).ToList();

				// Update jumps before
				UpdateJumpPointsBefore(computedIndividualGroupJumps, roundTotalPoints);

				// Update team jumps before
				UpdateTeamGroupJumpsBefore(computedIndividualGroupJumps, roundTotalTeamPoints, roundTotalTeamRanks);

				// Sort
				_orderer.OrderGroupJumps(classRound, computedIndividualGroupJumps, roundTotalTeamPoints);

				// Compute individuals
				ComputeJumpPoints(computedIndividualGroupJumps, roundTotalPoints);

				// Add team points
				ComputeTeamJumpPoints(computedIndividualGroupJumps, computedTeamJumps, roundTotalTeamPoints);

				// Reorder team
				ComputeTeamJumpRanks(computedIndividualGroupJumps, computedTeamJumps, roundTotalTeamRanks);

				// Update rules and alerts
				ComputeTeamsToBeat(computedIndividualGroupJumps, computedTeamJumps);
				// Will-qualify predictions are not made in team mode.
				ResetWillQualify(computedIndividualGroupJumps);
				UpdatePendingGates(classRound, computedIndividualGroupJumps);
			}

			// Rank all
			ComputeTeamIndividualJumps(computedIndividualJumps);

			// Next round's team qualification reads these team totals.
			prevRound = roundTotalTeamPoints;
		}
	}

	/// <summary>
	/// Compute the points for the team based on the points of the individual
	/// competitiors in the group.
	/// </summary>
	private void ComputeTeamJumpPoints(List<JumpComputed> groupIndividualJumps, List<TeamJumpComputed> computedTeamJumps, Dictionary<JumpingTeam, decimal?> pointsMap)
	{
		// Update team points
		foreach (var groupedTeamJumps in computedTeamJumps.GroupBy(x => x.Team))
		{
			var team = groupedTeamJumps.Key;
			// LINQ Sum over nullable decimals skips nulls and gives 0 when none has a value, so a
			// team gets 0, not null, for a group without scored jumps, and its total becomes
			// non-null from then on.
			var points = groupIndividualJumps
				.Where(x => x.Model.Competitor.JumpingTeam == team)
				.Sum(x => x.Points);

			foreach (var item in groupedTeamJumps)
			{
				item.Points = points;
				if (item.Points != null)
					pointsMap[item.Team] = (pointsMap[item.Team] ?? 0) + item.Points;
				item.TotalPoints = pointsMap[item.Team];
			}
		}

		// Update individual team points
		foreach (var individual in groupIndividualJumps)
		{
			var team = individual.Model.Competitor.JumpingTeam;
			// Each individual carries its team's running total so points behind can be compared
			// across teams within the group.
			individual.TeamTotalPoints = team is not null ? pointsMap[team] : null;
		}

		// Rank team behind
		groupIndividualJumps.SetPointsBehindBy(x => x.TeamTotalPoints, x => x.TeamTotalPointsBehind);
	}

	/// <summary>
	/// Compute the ranks for the team based on the points of the jumps of
	/// the individual competitors in the group.
	/// </summary>
	private void ComputeTeamJumpRanks(IEnumerable<JumpComputed> groupIndividualJumps, List<TeamJumpComputed> teamJumps, Dictionary<JumpingTeam, int?> ranksMap)
	{
		// Both rankings pass Unofficial as the priority key of the prioritized ranking, for group
		// points and for running totals.
		teamJumps.SetRankByPrioritized(x => x.Team.Unofficial, x => x.Points, x => x.Rank, asc: true);
		teamJumps.SetRankByPrioritized(x => x.Team.Unofficial, x => x.TotalPoints, x => x.TotalRank, asc: true);

		// Points behind
		teamJumps.SetPointsBehindBy(x => x.Points, x => x.PointsBehind);
		teamJumps.SetPointsBehindBy(x => x.TotalPoints, x => x.TotalPointsBehind);

		// Update ranks map
		foreach (var item in teamJumps)
		{
			// The ranks map keeps the latest team total rank, which the next group or round reads
			// as the rank before.
			ranksMap[item.Team] = item.TotalRank;
		}

		// Update individual team ranks
		foreach (var individual in groupIndividualJumps)
		{
			var team = individual.Model.Competitor.JumpingTeam;
			if (team is not null)
				individual.TeamTotalRank = ranksMap[team];
		}
	}

	/// <summary>
	/// Calculate the ranks of all the individual jumps.
	/// </summary>
	private void ComputeTeamIndividualJumps(List<JumpComputed> allIndividualJumps)
	{
		// Individual ranks span all groups of the team class for this round; individual total
		// ranks, points behind and jumping-only ranks are cleared in team mode.
		allIndividualJumps.SetRankBy(x => x.Points, x => x.Rank, asc: true);
		allIndividualJumps.SetRankBy(x => x.PointsDistance, x => x.RankDistance, asc: true);
		allIndividualJumps.SetRankBy(x => x.PointsStyle, x => x.RankStyle, asc: true);

		allIndividualJumps.SetDefault(x => x.TotalRank);
		allIndividualJumps.SetDefault(x => x.TotalPointsBehind);
		allIndividualJumps.SetDefault(x => x.JumpingOnlyTotalRank);
	}

	/// <summary>
	/// Update rules for qualification, according to round setting and the
	/// qualification state of the totals of competitors in the group prior
	/// to the round.
	/// </summary>
	private void UpdateQualifiedTeams(Round round, List<JumpComputed> individualJumps, List<TeamJumpComputed> teamJumps, Dictionary<JumpingTeam, decimal?> pointsMap, Dictionary<JumpingTeam, bool> qualifiedMap, bool qualifyAll)
	{
		if (qualifyAll)
		{
			// Qualify all
			foreach (var jump in teamJumps)
			{
				qualifiedMap[jump.Team] = true;
				jump.Qualified = true;
			}
		}
		else
		{
			var number = round.QualifiedNumber;

			// Get the qualified number
			var rankings = pointsMap.ToDictionary(x => x.Key, _ => (int?)null);
			rankings.SetRankByPrioritized(x => x.Key.Unofficial, x => pointsMap[x.Key], asc: true, qualified: true);

			foreach (var jump in teamJumps)
			{
				var team = jump.Team;
				bool qualified;
				// A team already out stays out; otherwise a null QualifiedNumber qualifies all,
				// and a number N qualifies teams ranked up to N on totals before the round, with
				// Unofficial as priority. There is no per-jump override here.
				qualified = !qualifiedMap.ContainsKey(team) || qualifiedMap[team]
					            ? number == null || rankings[team] <= number
					            : false;
				qualifiedMap[team] = qualified;
				jump.Qualified = qualified;
			}
		}

		// Update individual jumps
		foreach (var team in teamJumps)
		{
			// Each member's jump copies its team's qualification, so every team must be in
			// qualifiedMap, which both branches above ensure.
			var jumps = individualJumps.Where(x => x.Model.Competitor.JumpingTeam == team.Team);
			foreach (var jump in jumps)
			{
				jump.Qualified = qualifiedMap[team.Team];
			}
		}
	}

	/// <summary>
	/// Computing distance and style to beat for all jumps in the team group.
	/// </summary>
	private void ComputeTeamsToBeat(List<JumpComputed> jumps, IEnumerable<TeamJumpComputed> computedTeamJumps)
	{
		// Get all team totals sorted by total points
		computedTeamJumps = computedTeamJumps.OrderByDescending(x => x.TotalPoints).ToList();
		// Best and second-best team totals of the round; each individual jump gets them together
		// with its own team's total.
		var first = computedTeamJumps.ElementAtOrDefault(0)?.TotalPoints;
		var second = computedTeamJumps.ElementAtOrDefault(1)?.TotalPoints;

		// Group jumps by teams
		foreach (var teamJumps in jumps.GroupBy(x => x.Model.Competitor.JumpingTeam))
		{
			// Process by team
			var team = computedTeamJumps.First(x => x.Team == teamJumps.Key);
			foreach (var jump in teamJumps)
			{
				jump.UpdateTeamsToBeat(first, second, team.TotalPoints);
			}
		}
	}

	private void UpdateTeamJumpPointsBefore(IEnumerable<TeamJumpComputed> teamJumps, Dictionary<JumpingTeam, decimal?> pointsMap, Dictionary<JumpingTeam, int?> ranksMap)
	{
		foreach (var teamJump in teamJumps)
		{
			// Copies the standings from the maps before any group of this round has added points.
			teamJump.TotalRankBefore = ranksMap[teamJump.Team];
			teamJump.TotalPointsBefore = pointsMap[teamJump.Team];
		}
	}

	private void UpdateTeamGroupJumpsBefore(IEnumerable<JumpComputed> groupIndividualJumps, Dictionary<JumpingTeam, decimal?> pointsMap, Dictionary<JumpingTeam, int?> ranksMap)
	{
		foreach (var jump in groupIndividualJumps)
		{
			var team = jump.Model.Competitor.JumpingTeam;
			// Individuals without a team get null before-values.
			jump.TeamTotalRankBefore = team is not null ? ranksMap[team] : null;
			jump.TeamTotalPointsBefore = team is not null ? pointsMap[team] : null;
		}
	}

	#endregion

	#region Computed Results

	/// <summary>
	/// Marks every jump of the given competitors as not qualified and not going to qualify, and
	/// clears its rank.
	/// </summary>
	private void ResetJumps(IEnumerable<Competitor> competitors)
	{
		foreach (var competitor in competitors)
		{
			var computedJumps = _context[competitor.Jumps];

			computedJumps.SetValue(x => x.Qualified, false);
			computedJumps.SetValue(x => x.WillQualify, false);
			computedJumps.SetValue(x => x.Rank, null);
		}
	}

	private void UpdateJumpPointsBefore(IEnumerable<JumpComputed> jumps, Dictionary<Competitor, decimal?> pointsMap)
	{
		foreach (var item in jumps)
		{
			item.TotalPointsBefore = pointsMap[item.Model.Competitor];
		}
	}

	/// <summary>
	/// Without a base gate all gate fields are cleared; otherwise the gate is carried along the
	/// qualified jumps in start order, starting from the base gate.
	/// </summary>
	private void UpdatePendingGates(ClassRound classRound, List<JumpComputed> jumps)
	{
		// Ignore if base gate is not set
		if (classRound.BaseGate == null)
		{
			// Reset all
			jumps.SetDefault(x => x.PendingGate);
			jumps.SetDefault(x => x.GateOrPending);
			jumps.SetDefault(x => x.JuryGateOrPending);
			return;
		}

		var useCoach = Competition.ActualCoachRequest;
		var gate = classRound.BaseGate;
		foreach (var jump in jumps.Where(x => x.Qualified).OrderBy(x => x.Order))
		{
			gate = UpdateJumpGates(gate, jump, useCoach);
		}
	}

	/// <summary>
	/// Returns the gate the next jump starts from. Without coach requests the carried gate becomes
	/// the jump's set Gate, or stays unchanged if none is set. With coach requests a set jury gate
	/// replaces the carried gate before use and the jump's own Gate does not carry. Example without
	/// coach: base 10, jump A with Gate 9, jump B without: A pending 10 and GateOrPending 9; B
	/// pending 9.
	/// </summary>
	public static int? UpdateJumpGates(int? gate, JumpComputed jump, bool useCoachRequest)
	{
		if (useCoachRequest)
		{
			gate = jump.Model.JuryGate ?? gate;
		}

		jump.PendingGate = gate;
		jump.GateOrPending = jump.Model.Gate ?? gate;
		jump.JuryGateOrPending = jump.Model.JuryGate ?? gate;

		if (!useCoachRequest)
		{
			gate = jump.GateOrPending;
		}

		return gate;
	}

	#endregion

	#region Cross Country

	private void ComputeCc(int? setHeatsIndex = null)
	{
		// Always re-order first or else merge will not work
		_orderer.OrderCc();

		// A competitor counts when either its jumping class or its cross-country class is
		// configured.
		var validCompetitors = Competition.Competitors
			.Where(x => (x.Class is not null && _currentClasses.Contains(x.Class))
			            || (x.CcClass is not null && _currentClasses.Contains(x.CcClass)));
		var computed = _context[validCompetitors];

		// Each ranking group is computed alone. Order matters: photo-finish times are adjusted
		// before ranks are set, photo-finish ranks then replace the total time ranks, first heats
		// read those ranks, and the latest rank reads the lap ranks.
		foreach (var descriptor in _context.Helpers.GroupCcRanking(computed))
		{
			var competitors = descriptor.Competitors.ToList();
			foreach (var competitor in competitors)
			{
				competitor.UpdateCc();
			}

			DetectPhotoFinish(competitors, descriptor.Ranked);
			AdjustPhotoFinishTimes(competitors);
			ComputeCcRanks(competitors, descriptor.Ranked);
			ComputePhotoFinishRanks(competitors);

			ComputeLaps(competitors.Select(x => x.Model), descriptor.Ranked, setHeatsIndex);
			ComputeCcLatest(competitors, descriptor.Ranked);
		}
	}

	private void DetectPhotoFinish(List<CompetitorComputed> competitors, bool ranked)
	{
		// Photo finish is skipped for unranked groups, team competitions or when the option is
		// off; groups are then cleared.
		if (!ranked || Competition.EnableTeams || !Options.EnablePhotoFinish)
		{
			competitors.SetDefault(x => x.PhotoFinishGroup);
			return;
		}

		// Only competitors with a finish time and without the combined flag are compared.
		var withCombinedTime = competitors
			.Where(x => !x.Model.HasCombinedFlag() && x.Model.CombinedFinishTime != null)
			.ToList();
		var withoutCombinedTime = competitors.Except(withCombinedTime).ToList();
		var counter = 1;
		CompetitorComputed? prev = null;
		// Neighbours in finish order are compared pairwise, so groups chain: A, B and C 80 ms
		// apart each share one group although A and C are 160 ms apart. Both finish and total time
		// must be within PhotoFinishThreshold. Group numbers start at 1, and a finisher close to
		// neither neighbour keeps null.
		foreach (var computed in withCombinedTime.OrderBy(x => x.Model.CombinedFinishTime))
		{
			if (prev is null)
			{
				computed.PhotoFinishGroup = null;
				prev = computed;
			}
			else
			{
				var timeDiff = computed.Model.CombinedFinishTime - prev.Model.CombinedFinishTime;
				var totalTimeDiff = computed.TotalTime - prev.TotalTime;

				if ((timeDiff?.TotalMilliseconds).Abs() <= PhotoFinishThreshold && (totalTimeDiff?.TotalMilliseconds).Abs() <= PhotoFinishThreshold)
				{
					// Photo finish detected
					var group = prev.PhotoFinishGroup ?? counter++;
					prev.PhotoFinishGroup ??= group;
					computed.PhotoFinishGroup = prev.PhotoFinishGroup;
				}
				else
				{
					// No photo finish group
					computed.PhotoFinishGroup = null;
				}

				prev = computed;
			}
		}

		// Default for the rest
		withoutCombinedTime.SetDefault(x => x.PhotoFinishGroup);
	}

	private void AdjustPhotoFinishTimes(List<CompetitorComputed> competitors)
	{
		if (Competition.EnableTeams || !Options.EnablePhotoFinish)
			return;

		// For each competitor sharing the same finish time, set them to
		// the earliest time in that group
		var photoFinishGroups = competitors.Where(x => x.PhotoFinish).GroupBy(x => x.PhotoFinishGroup);
		foreach (var photoFinishGroup in photoFinishGroups)
		{
			TimeOnly? minTime = null;
			var groupings = photoFinishGroup
				.GroupBy(x => x.Model.PhotoFinishOrder)
				.OrderByNullLast(x => x.Key);
			foreach (var sharedOrderGroup in groupings)
			{
				if (sharedOrderGroup.Key is null)
					continue;

				var newTime = sharedOrderGroup.Min(x => x.Model.CombinedFinishTime);
				if (newTime is null)
					continue;

				if (minTime is not null)
				{
					if (newTime < minTime)
						newTime = minTime;
				}

				foreach (var computedCompetitor in sharedOrderGroup)
				{
					computedCompetitor.AdjustCcTimes(newTime.Value);
				}

				minTime = newTime;
			}
		}
	}

	private void ComputePhotoFinishRanks(List<CompetitorComputed> validCompetitors)
	{
		if (Competition.EnableTeams || !Options.EnablePhotoFinish)
		{
			return;
		}
		var groups = validCompetitors.Where(x => x.PhotoFinish).GroupBy(x => x.PhotoFinishGroup);
		foreach (var group in groups)
		{
			// The group's best total time rank is the starting rank from which members are
			// re-ranked by PhotoFinishOrder; a group without any rank is left as it is.
			var minRank = group.Select(x => x.CcTotalTimeRank).Min();
			if (minRank != null)
				group.SetRankBy(x => x.Model.PhotoFinishOrder, x => x.CcTotalTimeRank, asc: false, start: minRank.Value, qualified: true);
		}
	}

	private void ComputeCcRanks(List<CompetitorComputed> competitors, bool ranked)
	{
		if (ranked)
		{
			// Filter by rankable
			var rankable = competitors
				.Where(x => !x.Model.HasCombinedFlag() && x.TotalTime != null)
				.ToList();
			var notRankable = competitors
				.Except(rankable)
				.ToList();

			// Set times behind
			rankable.SetTimeBehindBy(x => x.TotalTime, x => x.TotalTimeBehind);

			// Set ranks
			rankable.SetRankBy(x => x.RunTime, x => x.CcTimeRank, start: 1, asc: false);
			rankable.SetRankBy(x => x.TotalTime, x => x.CcTotalTimeRank, start: 1, asc: false);

			// Defaults
			notRankable.SetDefault(x => x.TotalTimeBehind);
			notRankable.SetDefault(x => x.CcTimeRank);
			notRankable.SetDefault(x => x.CcTotalTimeRank);
		}
		else
		{
			// Defaults
			competitors.SetDefault(x => x.TotalTimeBehind);
			competitors.SetDefault(x => x.CcTimeRank);
			competitors.SetDefault(x => x.CcTotalTimeRank);
		}
	}

	private void UpdateStartPoints()
	{
		foreach (var cls in _currentClasses)
		{
			UpdateStartPoints(cls, _context[cls.CombinedCompetitors]);
		}
	}

	private void UpdateStartPoints(Class cls, List<CompetitorComputed> competitors)
	{
		if (Competition.CrossCountryStart)
		{
			// Update ranks
			foreach (var competitor in competitors)
			{
				competitor.UpdateStartPoints();
			}

			// With a cross-country start, start points are always recalculated, but the start rank
			// is set only for ranked classes, ranked on the negated ConditionalTimeBehind.
			if (cls.ActualRanked)
			{
				competitors.SetRankBy(x => -x.ConditionalTimeBehind, x => x.CcStartRank, asc: true);
			}
			else
			{
				competitors.SetDefault(x => x.CcStartRank);
			}
		}
		else
		{
			ResetStartPoints(competitors);
		}
	}

	private void ResetStartPoints(List<CompetitorComputed> competitors)
	{
		foreach (var competitor in competitors)
		{
			competitor.ResetStartPoints();
		}

		// Defaults
		competitors.SetDefault(x => x.CcStartRank);
	}

	private void ApplyStartPoints(Dictionary<Competitor, decimal?> pointsMap)
	{
		// Overwrites each total with the competitor's start points; keys are copied first so
		// entries are not written while the key collection is being enumerated.
		foreach (var key in pointsMap.Keys.ToList())
		{
			pointsMap[key] = _context[key].StartPoints;
		}
	}

	#endregion

	#region Special Mode: Super Sprint and Kombi Sprint

	private void ComputeSuperSprint()
	{
	}

	private void ComputeKombiSprint()
	{
		// Calc times first
		foreach (var competitor in Competition.CombinedCompetitors)
		{
			// Kombi times are computed for all combined competitors before any time behind,
			// because time behind compares each competitor with the rest of its CcClass group;
			// competitors without a CcClass form one group.
			_context[competitor].UpdateKombiSprint();
		}

		foreach (var group in Competition.CombinedCompetitors.GroupBy(x => x.CcClass))
		{
			// Compute time behind
			var computedCompetitors = _context[group];
			computedCompetitors.SetTimeBehindBy(x => x.KombiTime, x => x.KombiTimeBehind);
		}
	}

	private void ComputeJumpCcPoints()
	{
		// Runs only when the competition finishes with cross-country.
		if (!Competition.CrossCountryFinish)
			return;

		var competitors = _context[Competition.Competitors];
		var totalPoints = MakeEmptyPoints(Competition.Competitors);
		// Totals carry across rounds per competitor. Combined competitors add jump points and any
		// nonzero gate points in rounds that are not combined trials; other jumps keep the value
		// they already have, which starts as null. Every jump still receives the running total.
		foreach (var round in Competition.RoundsOrdered)
		{
			var computedJumps = _context[round.Jumps];
			foreach (var item in computedJumps)
			{
				if (item.Model.Competitor.IsCombinedCompetitor && !round.CombinedTrial)
				{
					// Add points
					var jumpPoints = totalPoints[item.Model.Competitor];
					if (item.Points != null) jumpPoints = (jumpPoints ?? 0) + item.Points;
					var gatePoints = item.GetAdditionalCcGatePoints();
					if (gatePoints != null && gatePoints != 0)
						jumpPoints = (jumpPoints ?? 0) + gatePoints;
					// Example: a previous total of 200, jump points 105 and gate points 3 give
					// 308.
					totalPoints[item.Model.Competitor] = jumpPoints;
				}

				item.CcTotalPoints = totalPoints[item.Model.Competitor];
			}

			// Ranks and points behind are set within each ranking group; each competitor in a
			// group must have a jump in this round, since First throws otherwise.
			foreach (var descriptor in _context.Helpers.GroupCcRanking(competitors))
			{
				var computedRoundJumps = _context[descriptor.Competitors.Select(x =>
					x.Model.Jumps.First(j => j.Round == round))];

				// Ranking
				computedRoundJumps.SetPointsBehindBy(x => x.CcTotalPoints, x => x.CcTotalPointsBehind);

				if (descriptor.Ranked)
				{
					// Ranked
					computedRoundJumps.SetRankBy(x => x.CcTotalPoints, x => x.CcTotalPointsRank, asc: true);
				}
				else
				{
					// Not ranked
					computedRoundJumps.SetDefault(x => x.CcTotalPointsRank);
				}
			}

			// Points behind within each starting group are stored separately as master points
			// behind.
			foreach (var descriptor in _context.Helpers.GroupCcStarting(competitors))
			{
				var computedRoundJumps = _context[descriptor.Competitors.Select(x =>
					x.Model.Jumps.First(j => j.Round == round))];

				// Ranking
				computedRoundJumps.SetPointsBehindBy(x => x.CcTotalPoints, x => x.CcTotalMasterPointsBehind);
			}

			// Start diff
			foreach (var item in computedJumps)
			{
				// The start difference is derived per jump from the competitor, using that jump's
				// points behind and rank.
				item.StartDiff = _context[item.Model.Competitor].GetStartDiff(item.CcTotalPointsBehind, item.CcTotalPointsRank);
			}
		}
	}

	private void UpdateCompetitorsCcPoints()
	{
		// Competitor-level CC points mirror the jump of the last ordered round; they become null
		// when no computed jump is found.
		var lastRound = Competition.RoundsOrdered.LastOrDefault();
		foreach (var computed in _context[Competition.CombinedCompetitors])
		{
			var computedJump = _context.GetNull(computed.Model.Jumps.FirstOrDefault(x => x.Round == lastRound));
			computed.CcPointsRank = computedJump?.CcTotalPointsRank;
			computed.CcPoints = computedJump?.CcTotalPoints;
			computed.CcPointsBehind = computedJump?.CcTotalPointsBehind;
			computed.CcMasterPointsBehind = computedJump?.CcTotalMasterPointsBehind;
		}
	}

	private void ComputeCcLatest(List<CompetitorComputed> competitors, bool ranked)
	{
		// With laps, the latest rank is the total time rank. Otherwise finishers are ranked by
		// total time rank, and the value returned by SetRankBy, kept as nextRank, is the starting
		// rank for non-finishers, who are ranked with their furthest ranked lap (negated
		// OrderIndex) as priority and then that lap's rank.
		if (ranked)
		{
			if (Competition.EnableLaps)
			{
				// By laps
				foreach (var competitor in competitors)
				{
					competitor.CcLatestRank = competitor.CcTotalTimeRank;
				}
			}
			else
			{
				// By total time
				var finished = competitors.Where(x => x.CcTotalTimeRank != null).ToList();
				var notFinished = competitors.Except(finished).ToList();
				var lastLaps = notFinished.ToDictionary(x => x, x => _context[x.Model.Laps].Where(l => l.Rank != null).MaxBy(l => l.Model.OrderIndex));
				var nextRank = finished.SetRankBy(x => x.CcTotalTimeRank, x => x.CcLatestRank);
				notFinished.SetRankByPrioritized(x => -lastLaps[x]?.Model.OrderIndex, x => lastLaps[x]?.Rank, x => x.CcLatestRank, start: nextRank);
			}
		}
		else
		{
			competitors.SetDefault(x => x.CcLatestRank);
		}
	}

	#endregion

	#region Team Cc

	private void ComputeTeamCc()
	{
		var competitors = _context[Competition.Competitors];
		// Start points and start ranks of all competitors are reset before team times are
		// computed.
		ResetStartPoints(competitors);

		var groups = Competition.JumpingTeams.GroupBy(x => x.TeamClass);
		foreach (var groupedTeams in groups)
		{
			var computedTeams = _context[groupedTeams];
			UpdateTeamCcTimes(computedTeams);
			ComputeTeamCcRanks(computedTeams);
		}

		foreach (var cls in _currentClasses)
		{
			ComputeTeamLaps(cls);
		}
	}

	private void UpdateTeamCcTimes(IEnumerable<TeamComputed> teams)
	{
		foreach (var computed in teams)
		{
			// Members in CombinedGroupBib order: the first supplies gate and start time, the last
			// the finish time; a team without members gets nulls.
			var sortedCompetitors = computed.Model.Competitors.OrderBy(x => x.CombinedGroupBib).ToList();
			var firstCompetitor = sortedCompetitors.FirstOrDefault();
			var lastCompetitor = sortedCompetitors.LastOrDefault();
			computed.CcGate = firstCompetitor?.CombinedGate;
			computed.StartTime = firstCompetitor?.CombinedStartTime;
			computed.FinishTime = lastCompetitor?.CombinedFinishTime;
			computed.UpdateCc();
		}
	}

	private void ComputeTeamCcRanks(List<TeamComputed> teams)
	{
		// Ranks use times as ticks with Unofficial as the priority key; time behind comes from
		// total time.
		teams.SetRankByPrioritized(x => x.Model.Unofficial, x => x.TotalTime?.Ticks, x => x.CcRank);
		teams.SetRankByPrioritized(x => x.Model.Unofficial, x => x.RunTime?.Ticks, x => x.CcTimeRank);
		teams.SetTimeBehindBy(x => x.TotalTime, x => x.TimeBehind);
	}

	#endregion

	#region Laps

	private void ComputeLaps(IEnumerable<Competitor> allCompetitors, bool ranked, int? setHeatsIndex)
	{
		var combinedCompetitors = allCompetitors.Where(x => x.IsCombinedCompetitor).ToList();

		var computedLaps = _context[combinedCompetitors.SelectMany(x => x.Laps)];
		// Lap definitions come from the distinct CC classes of combined competitors, sorted by
		// OrderIndex so lap n-1 is ranked before the heats of lap n read its ranks.
		var lapsInfo = combinedCompetitors.Select(x => x.CcClass).DistinctNotNull().SelectMany(x => x.LapsInfo).OrderBy(x => x.OrderIndex).ToList();

		if (Competition.EnableLaps)
		{
			foreach (var lapInfo in lapsInfo)
			{
				UpdateHeats(lapInfo, setHeatsIndex);
				UpdateLapTimes(computedLaps.Where(x => x.Model.OrderIndex == lapInfo.OrderIndex).ToList(), ranked);
			}
		}
		else
		{
			// Without laps enabled, heats are not assigned and each lap index is timed once across
			// classes.
			foreach (var lapOrder in lapsInfo.Select(x => x.OrderIndex).Distinct())
			{
				UpdateLapTimes(computedLaps.Where(x => x.Model.OrderIndex == lapOrder).ToList(), ranked);
			}
		}

		foreach (var lap in computedLaps)
		{
			// Process competitors who have not completed this lap
			if (lapsInfo.All(x => x.Class != lap.Model.Competitor.CcClass || x.OrderIndex != lap.Model.OrderIndex))
			{
				lap.Rank = null;
				lap.TimeBehind = null;
				lap.Qualified = false;
				lap.Model.HeatGroup = null;
			}
		}

		if (Competition.EnableLaps)
		{
			// Next-lap qualification and lap order are only refreshed with laps enabled.
			UpdateLapsQualifiedNext(computedLaps);
			_orderer.OrderLaps();
		}
	}

	private void ComputeTeamLaps(Class cls)
	{
		// Team laps are ranked within each team class, using the jumping class's ranked flag.
		var groups = _context[cls.CombinedCompetitors.SelectMany(x => x.Laps)].GroupBy(x => x.Model.Competitor.JumpingTeam?.TeamClass);
		foreach (var group in groups)
		{
			UpdateLapTimes(group.ToList(), cls.ActualRanked);
		}
	}

	private void UpdateLapTimes(List<LapComputed> laps, bool ranked)
	{
		foreach (var lap in laps)
		{
			lap.UpdateTimes(_context[lap.Model.Competitor]);
		}

		if (ranked)
		{
			// Rank computed times
			foreach (var groupOrderLaps in laps.GroupBy(x => x.Model.OrderIndex))
			{
				if (Competition.EnableLaps)
				{
					if (Competition.EnableLapTiming)
					{
						// Calculate rank
						var validLaps = groupOrderLaps.Where(x => x.IsValid).ToList();
						foreach (var heatGroup in validLaps.GroupBy(x => x.Model.HeatGroup))
						{
							heatGroup.SetRankBy(x => x.RunTime, x => x.Rank);
							heatGroup.SetTimeBehindBy(x => x.RunTime, x => x.TimeBehind);
						}

						foreach (var invalidLap in groupOrderLaps.Except(validLaps))
						{
							invalidLap.Rank = null;
							invalidLap.TimeBehind = null;
						}
					}
					else
					{
						// Calculate rank by manual
						foreach (var lap in groupOrderLaps)
						{
							lap.Rank = lap.Model.CustomRank;
							lap.TimeBehind = null;
						}
					}
				}
				else
				{
					groupOrderLaps.SetRankBy(x => x.ConditionalTotalTime, x => x.Rank);
					groupOrderLaps.SetTimeBehindBy(x => x.ConditionalTotalTime, x => x.TimeBehind);
				}
			}
		}
		else
		{
			// Defaults
			laps.SetDefault(x => x.Rank);
			laps.SetDefault(x => x.TimeBehind);
		}
	}

	private void UpdateHeats(LapInfo lapInfo, int? setHeatsIndex)
	{
		var lapCount = lapInfo.Class.LapsInfo.Count;
		var lapIndex = lapInfo.OrderIndex;
		// Heat groups are written only when this lap is the requested index; lap 0 seeds first
		// heats from the current lap, later laps promote from the previous lap's results.
		var setHeats = setHeatsIndex == lapIndex;
		if (lapIndex == 0)
		{
			var laps = lapInfo.Class.AllCcCompetitors
				.Select(x => x.Laps.FirstOrDefault(l => l.OrderIndex == lapIndex))
				.WhereNotNull()
				.ToList();

			// First lap
			UpdateFirstHeats(lapInfo, laps, lapCount, setHeats);
		}
		else
		{
			var laps = lapInfo.Class.AllCcCompetitors
				.Select(x => x.Laps.FirstOrDefault(l => l.OrderIndex == lapIndex - 1))
				.WhereNotNull()
				.ToList();

			// Next lap
			UpdateNextHeats(lapInfo, laps, setHeats);
		}
	}

	#region First Heats

	private void UpdateFirstHeats(LapInfo lapInfo, List<Lap> laps, int lapCount, bool setHeats)
	{
		// Super sprint style formats use heats of two with a seeding matrix from
		// GenerateHeatRanks; kombi sprint takes matrix, heat size and qualified count from the
		// options; any other format assigns no heats.
		var ssFormat = Competition.CombinedFormat is CombinedFormat.SuperSprint or CombinedFormat.SingleJumpPrependScores or CombinedFormat.Boenisch;
		var kombiFormat = Competition.CombinedFormat == CombinedFormat.KombiSprint;

		int heatSize;
		int qualifiedCount;
		int[] matrix;

		if (ssFormat)
		{
			heatSize = 2;
			matrix = GenerateHeatRanks(lapCount);
			qualifiedCount = matrix.Length;
		}
		else if (kombiFormat)
		{
			var mode = lapInfo.Class.KombiMode;
			matrix = Options.KombiMatrix.GetMatrix(mode, lapCount, out heatSize, out qualifiedCount);
		}
		else
		{
			return;
		}

		// Qualifiers are competitors with a total time rank, best rank first and bib as tie-break,
		// cut to qualifiedCount.
		var qualified = laps
			.Where(x => _context[x.Competitor].CcTotalTimeRank is not null)
			.OrderByNullLast(x => _context[x.Competitor].CcTotalTimeRank)
			.ThenByNullLast(x => x.Competitor.CombinedBib)
			.Take(qualifiedCount)
			.ToList();

		// matrix[i] is a 1-based seed and its position decides the heat, i / heatSize + 1. Example
		// with two laps: matrix [2, 3, 1, 4] and heat size 2 put seeds 2 and 3 in heat 1 and seeds
		// 1 and 4 in heat 2. A seed with no qualifier is skipped.
		for (var i = 0; i < matrix.Length; i++)
		{
			var idx = matrix[i] - 1;
			var lap = qualified.ElementAtOrDefault(idx);
			if (lap is null) continue;
			_context[lap].Qualified = true;
			if (setHeats)
				lap.HeatGroup = i / heatSize + 1;
		}

		foreach (var lap in _context[laps.Except(qualified)])
		{
			// Non-qualifiers stay qualified only if they already had a heat group; this reads the
			// group before it is cleared.
			lap.Qualified = lap.Model.HeatGroup != null;
			if (setHeats)
				lap.Model.HeatGroup = null;
		}
	}

	#endregion

	#region Next Heats

	private void UpdateNextHeats(LapInfo lapInfo, List<Lap> laps, bool setHeats)
	{
		if (!laps.Any())
			return;

		var kombi = Competition.CombinedFormat == CombinedFormat.KombiSprint;
		// Previous-lap results are grouped by heat and ranked with nulls last; position 1, and
		// also position 2 in kombi sprint, advance when their lap is valid, ranked and in a heat.
		foreach (var heat in laps.GroupBy(x => x.HeatGroup))
		{
			// Order by rank, qualified for final should always have a rank...
			var computedHeats = _context[heat].OrderByNullLast(x => x.Rank).ToList();
			for (int i = 0; i < computedHeats.Count; i++)
			{
				var computedHeat = computedHeats[i];
				var position = i + 1;

				// Try find the next heat lap of finale competitors, would be null if DNS or physically not participated
				var computedNextHeatLap = _context.GetNull(computedHeat.Model.Competitor.Laps.FirstOrDefault(x => x.OrderIndex == computedHeat.Model.OrderIndex + 1));
				// Competitors with no lap at the next index are skipped.
				if (computedNextHeatLap is null) continue;

				if (computedHeat is { IsValid: true, Rank: not null, Model.HeatGroup: not null } && (position == 1 || (position == 2 && kombi)))
				{
					// Update race 3 qualification and heat group
					computedNextHeatLap.Qualified = true;
					if (setHeats)
					{
						var kombiMode = lapInfo.Class.KombiMode;
						if (kombi)
						{
							// Kombi: heats 1 to 3 feed group 1 and heats 4 to 6 feed group 2, but
							// from heat 3 the runner-up, or every advancer when the semi heat size
							// is 4, moves to group 2. Example: heat 3 position 2 gives group 1 + 1
							// = 2.
							var groupIndex = computedHeat.Model.HeatGroup!.Value - 1;
							var group = groupIndex / 3 + 1;
							if (computedHeat.Model.HeatGroup == 3)
							{
								if (position == 2 || kombiMode.GetSemiHeatSize() == 4)
								{
									group += 1;
								}
							}

							computedNextHeatLap.Model.HeatGroup = group;
						}
						else
						{
							// Winners of heats 1 and 2 meet in group 1, of heats 3 and 4 in group
							// 2, and so on.
							computedNextHeatLap.Model.HeatGroup = (computedHeat.Model.HeatGroup!.Value - 1) / 2 + 1;
						}
					}
				}
				else
				{
					// Update race 3 unqualification and remove heat group
					computedNextHeatLap.Qualified = computedNextHeatLap.Model.HeatGroup is not null;
					// The qualification above reads the next lap's heat group before it is cleared
					// here.
					if (setHeats)
					{
						computedNextHeatLap.Model.HeatGroup = null;
					}
				}
			}
		}
	}

	#endregion

	private void UpdateLapsQualifiedNext(IEnumerable<LapComputed> laps)
	{
		foreach (var lap in laps)
		{
			lap.UpdateQualifiedNext();
		}
	}

	#endregion

	#region Helpers

	private static Dictionary<Competitor, decimal?> MakeEmptyPoints(IEnumerable<Competitor> competitors)
	{
		return competitors.ToDictionary(x => x, _ => (decimal?)null);
	}

	private static Dictionary<JumpingTeam, decimal?> MakeEmptyPoints(IEnumerable<JumpingTeam> teams)
	{
		return teams.ToDictionary(x => x, _ => (decimal?)null);
	}

	private static Dictionary<JumpingTeam, int?> MakeEmptyRanks(IEnumerable<JumpingTeam> teams)
	{
		return teams.ToDictionary(x => x, _ => (int?)null);
	}

	/// <summary>
	/// Sets every value to null without removing keys, so later lookups still find each entry.
	/// </summary>
	private static void ResetPoints(Dictionary<Competitor, decimal?> points)
	{
		foreach (var key in points.Keys.ToList())
		{
			points[key] = null;
		}
	}

	private static void ResetPoints(Dictionary<JumpingTeam, decimal?> points)
	{
		foreach (var key in points.Keys.ToList())
		{
			points[key] = null;
		}
	}

	private static void ResetRanks(Dictionary<JumpingTeam, int?> ranks)
	{
		foreach (var key in ranks.Keys.ToList())
		{
			ranks[key] = null;
		}
	}

	/// <summary>
	/// Builds the seeding order for lapCount knockout laps recursively, returning 2^lapCount seeds.
	/// At level currentLap a pair holds rank1 and 2^currentLap + 1 - rank1. Example: lapCount 2
	/// gives [2, 3] followed by [1, 4], so [2, 3, 1, 4]; zero laps give an empty array.
	/// </summary>
	public static int[] GenerateHeatRanks(int lapCount, int rank1 = 1, int currentLap = 1)
	{
		// Rank is 1-based
		if (lapCount == 0)
		{
			// Zero
			return [];
		}

		var rank2 = ((1 << currentLap) + 1) - rank1;
		if (lapCount == 1)
		{
			// Final step
			return [rank1, rank2];
		}

		var next2 = GenerateHeatRanks(lapCount - 1, rank1, currentLap + 1);
		return GenerateHeatRanks(lapCount - 1, rank2, currentLap + 1).Concat(next2).ToArray();
	}

	#endregion
}
