/*
 * Converts competition, round, class, hill, competitor and jump data into the TV data types,
 * replacing null names and text with empty strings. Start-list and result-list entries read ranks
 * and points from a ComputeContext and the JumpComputed of the current jump. Previous-round values
 * come from the competitor's jump in the previous round, and GetPreviousRoundNoTrial excludes
 * trial rounds from that role. In team competitions, rank, points and gap fields carry the team
 * totals instead of the individual ones.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Servers.Types.Tv;

namespace SelreLin.App.Net;

public static class TvDataHelpers
{
	/// <summary>
	/// Returns null when the given round is a trial, when its predecessor is a trial, or when there
	/// is no predecessor. A trial round therefore never has, or acts as, a counted previous round.
	/// </summary>
	public static Round? GetPreviousRoundNoTrial(Round round)
	{
		if (round.Trial)
			return null;

		var prev = round.PreviousRound();

		if (prev?.Trial ?? false)
			return null;

		return prev;
	}

	/// <summary>
	/// Mirrors GetPreviousRoundNoTrial in the forward direction, with the same trial rule.
	/// </summary>
	public static Round? GetNextRoundNoTrial(Round round)
	{
		if (round.Trial)
			return null;

		var next = round.NextRound();

		if (next?.Trial ?? false)
			return null;

		return next;
	}

	public static EventType CreateEvent(Competition competition)
	{
		return new()
		{
			Name = competition.Name ?? "",
			Teams = competition.EnableTeams,
			NordicCombined = competition.Type == Core.Data.CompetitionType.Combined
		};
	}

	public static RoundType CreateTvRound(Round round)
	{
		return new()
		{
			Id = round.Id,
			Name = round.Name ?? "",
			Counted = !round.Trial,
		};
	}

	public static IdNameType CreateTvClass(Class cls)
	{
		return new()
		{
			Id = cls.Id,
			Name = cls.Name ?? ""
		};
	}

	public static IdNameType CreateTvClass(TeamClass teamClass)
	{
		return new()
		{
			Id = teamClass.Id,
			Name = teamClass.Name ?? ""
		};
	}

	public static IdNameType CreateTvHill(Hill hill)
	{
		return new()
		{
			Id = hill.Id,
			Name = hill.Name ?? ""
		};
	}

	/// <summary>
	/// GateFactor and GateDistanceFactor are mutually exclusive: competition.ActualDistanceGates
	/// chooses which one is sent, and the other is null.
	/// </summary>
	public static HillDataType CreateTvHillData(Competition competition, Hill hill)
	{
		return new()
		{
			Id = hill.Id,
			Name = hill.Name ?? "",
			KPoint = hill.KPoint,
			HillSize = hill.HillSize,
			JuryDistance = hill.JuryDistance,
			MeterValue = hill.MeterValue,
			GateFactor = competition.ActualDistanceGates ? null : hill.GateFactor,
			GateDistanceFactor = competition.ActualDistanceGates ? hill.GateDistanceFactor : null,
			HillRecord = hill.HillRecord,
			HeadFactor = hill.HeadFactor,
			TailFactor = hill.TailFactor,
		};
	}

	public static ClassAthletesType CreateTvClassAthletes(Class cls)
	{
		// Athletes are sorted by Bib before mapping, so the list order does not depend on the
		// order of the Competitors collection.
		var athletes = cls.Competitors.OrderBy(x => x.Bib).Select(CreateBaseAthlete).ToList();

		return new()
		{
			Id = cls.Id,
			Name = cls.Name ?? "",
			Athletes = athletes
		};
	}

	public static ClassAthletesType CreateTvClassAthletes(TeamClass cls)
	{
		var athletes = cls.Competitors.OrderBy(x => x.Bib).Select(CreateBaseAthlete).ToList();

		return new()
		{
			Id = cls.Id,
			Name = cls.Name ?? "",
			Athletes = athletes
		};
	}

	public static ListAthleteTypeBase CreateBaseAthlete(Competitor competitor)
	{
		return new()
		{
			Id = competitor.Id,
			Bib = competitor.DisplayBib ?? "",
			Firstname = competitor.DataCompetitor?.Firstname ?? "",
			Lastname = competitor.DataCompetitor?.Lastname ?? "",
			Club = competitor.DataCompetitor?.Club ?? "",
			Team = competitor.DataCompetitor?.Team ?? "",
			TeamName = GetConditionalTeamName(competitor),
		};
	}

	/// <summary>
	/// Builds the same base fields as CreateBaseAthlete, then adds the previous-round rank, points
	/// and distance. In team mode, rank and points are the team totals before this jump, taken from
	/// jumpComputed. Otherwise they come from the competitor's jump in prevRound.
	/// </summary>
	public static StartListAthleteType CreateStartListAthlete(ComputeContext compute, JumpComputed jumpComputed, Round prevRound)
	{
		var competitor = jumpComputed.Model.Competitor;
		var competitorComputed = compute[competitor];
		// If no jump matches prevRound, prevJump and prevJumpComputed stay null, so PrevRank and
		// PrevDistance are null.
		var prevJump = competitor.Jumps.FirstOrDefault(x => x.Round == prevRound);
		var prevJumpComputed = compute.GetNull(prevJump);
		var isCcStart = compute.Competition.CrossCountryStart;
		var isTeam = competitor.Competition.EnableTeams;

		return new()
		{
			Id = competitor.Id,
			Bib = competitor.DisplayBib ?? "",
			Firstname = competitor.DataCompetitor?.Firstname ?? "",
			Lastname = competitor.DataCompetitor?.Lastname ?? "",
			Club = competitor.DataCompetitor?.Club ?? "",
			Team = competitor.DataCompetitor?.Team ?? "",
			TeamName = GetConditionalTeamName(competitor),
			Status = FormatStatus(jumpComputed.Model),
			PrevRank = isTeam ? jumpComputed.TeamTotalRankBefore : prevJumpComputed?.TotalRank,
			PrevPoints = isTeam ? jumpComputed.TeamTotalPointsBefore : SelectPreviousPoints(prevJumpComputed, competitorComputed, isCcStart),
			PrevDistance = prevJump?.Distance,
		};
	}

	public static ResultListAthleteType CreateResultListAthlete(ComputeContext compute, JumpComputed jumpComputed, HillInfo hillInfo, bool requireWind)
	{
		// Derives the previous round from the jump's own round. A jump in a trial round, or one
		// right after a trial round, therefore gets no previous-round data.
		var prevRound = GetPreviousRoundNoTrial(jumpComputed.Model.Round);
		return CreateResultListAthlete(compute, jumpComputed, prevRound, hillInfo, requireWind);
	}

	/// <summary>
	/// Rank, Points and Behind require both a valid result and a finished jump. Gate points, wind
	/// points, distance and time difference require only a valid result. The (int?) cast on
	/// StartDiff truncates toward zero, so 12.7 s becomes 12.
	/// </summary>
	public static ResultListAthleteType CreateResultListAthlete(ComputeContext compute, JumpComputed jumpComputed, Round? prevRound, HillInfo? hillInfo, bool requireWind)
	{
		var competitor = jumpComputed.Model.Competitor;
		var competitorComputed = compute[competitor];
		var prevJump = competitor.Jumps.FirstOrDefault(x => x.Round == prevRound);
		var prevJumpComputed = compute.GetNull(prevJump);
		// requireWind is passed through to HasFinished, which decides whether a missing wind value
		// keeps the jump unfinished.
		var hasFinished = jumpComputed.Model.HasFinished(requireWind);
		var resultsValid = !jumpComputed.Model.HasFlag();
		var isCcStart = compute.Competition.CrossCountryStart;
		var isTeam = competitor.Competition.EnableTeams;

		return new()
		{
			Id = competitor.Id,
			Bib = competitor.DisplayBib ?? "",
			Firstname = competitor.DataCompetitor?.Firstname ?? "",
			Lastname = competitor.DataCompetitor?.Lastname ?? "",
			Club = competitor.DataCompetitor?.Club ?? "",
			Team = competitor.DataCompetitor?.Team ?? "",
			TeamName = GetConditionalTeamName(competitor),
			Status = FormatStatus(jumpComputed.Model),
			PrevRank = isTeam ? jumpComputed.TeamTotalRankBefore : prevJumpComputed?.TotalRank,
			PrevPoints = isTeam ? jumpComputed.TeamTotalPointsBefore : SelectPreviousPoints(prevJumpComputed, competitorComputed, isCcStart),
			PrevDistance = prevJump?.Distance,
			Rank = resultsValid && hasFinished ? (isTeam ? jumpComputed.TeamTotalRank : jumpComputed.TotalRank) : null,
			Points = resultsValid && hasFinished ? (isTeam ? jumpComputed.TeamTotalPoints : jumpComputed.TotalPoints) : null,
			PointsGate = resultsValid ? jumpComputed.PointsGate : null,
			PointsWind = resultsValid ? jumpComputed.PointsWind : null,
			Behind = resultsValid && hasFinished ? (isTeam ? jumpComputed.TeamTotalPointsBehind : jumpComputed.TotalPointsBehind) : null,
			Distance = resultsValid ? jumpComputed.Model.Distance : null,
			Style = GetStyle(jumpComputed.Model, hillInfo, hasFinished, resultsValid),
			TimeDiff = resultsValid ? (int?)jumpComputed.StartDiff?.TotalSeconds : null,
		};
	}

	/// <summary>
	/// With a cross-country start and no previous jump, the competitor's StartPoints stand in for
	/// the previous points, but a value of exactly 0 yields null instead. In every other case the
	/// result is the previous jump's TotalPoints, or null if there is no previous jump.
	/// </summary>
	private static decimal? SelectPreviousPoints(JumpComputed? prevJump, CompetitorComputed competitor, bool isCcStart)
	{
		if (isCcStart && prevJump == null)
		{
			if (competitor.StartPoints != 0)
				return competitor.StartPoints;

			return null;
		}

		return prevJump?.TotalPoints;
	}

	/// <summary>
	/// Always returns five entries, one per judge slot A to E. For invalid results every mark is
	/// null and every flag is true.
	/// </summary>
	private static StyleType[] GetStyle(Jump jump, HillInfo? hillInfo, bool hasFinished, bool resultsValid)
	{
		const int delta = 1;
		var lowestIndex = -1;
		var highestIndex = -1;

		if (!resultsValid)
		{
			return
			[
				new(null, true), new(null, true), new(null, true), new(null, true), new(null, true),
			];
		}

		// If hillInfo is null or the hill has a judge count other than 5, both indices stay -1, so
		// every flag equals true.
		if (hillInfo?.NumJudges == 5)
		{
			var styles = new decimal?[] { jump.StyleA, jump.StyleB, jump.StyleC, jump.StyleD, jump.StyleE };
			var min = styles.Min();
			var max = styles.Max();

			// Overwriting the lowest slot with max + 1 before searching for the highest keeps the
			// two indices distinct even when all marks are equal. For example, with 18, 18, 18,
			// 18, 18 the lowest is index 4 and the highest is index 3. With 18.0, 17.5, 18.5,
			// 17.5, 18.5 the lowest is index 3 and the highest is index 4, because LastIndexOf
			// picks the later tie.
			lowestIndex = Array.LastIndexOf(styles, min);
			styles[lowestIndex] = max + delta;
			highestIndex = Array.LastIndexOf(styles, max);
		}

		// A flag is false only for the lowest and highest slots, and only after the jump has
		// finished. Before that, all five flags are true.
		return
		[
			new(jump.StyleA, !hasFinished || lowestIndex != 0 && highestIndex != 0),
			new(jump.StyleB, !hasFinished || lowestIndex != 1 && highestIndex != 1),
			new(jump.StyleC, !hasFinished || lowestIndex != 2 && highestIndex != 2),
			new(jump.StyleD, !hasFinished || lowestIndex != 3 && highestIndex != 3),
			new(jump.StyleE, !hasFinished || lowestIndex != 4 && highestIndex != 4),
		];
	}

	/// <summary>
	/// Takes the before-jump totals from the team's own computed record. The overload below takes
	/// them from an individual jump's team fields instead.
	/// </summary>
	public static StartListTeamType CreateStartListTeam(TeamJumpComputed teamJumpComputed)
	{
		var bib = teamJumpComputed.Team.Bib;

		return new()
		{
			Id = teamJumpComputed.Team.Id,
			Bib = bib?.ToString() ?? "",
			Name = teamJumpComputed.Team.Name ?? "",
			PrevRank = teamJumpComputed.TotalRankBefore,
			PrevPoints = teamJumpComputed.TotalPointsBefore,
		};
	}

	public static StartListTeamType CreateStartListTeam(JumpComputed jumpComputed, JumpingTeam team)
	{
		var bib = team.Bib;

		return new()
		{
			Id = team.Id,
			Bib = bib?.ToString() ?? "",
			Name = team.Name ?? "",
			PrevRank = jumpComputed.TeamTotalRankBefore,
			PrevPoints = jumpComputed.TeamTotalPointsBefore,
		};
	}

	public static ResultListTeamType CreateResultListTeam(TeamJumpComputed teamJumpComputed)
	{
		var bib = teamJumpComputed.Team.Bib;
		// The start difference is truncated to whole seconds, just as it is for individual
		// athletes.
		var startDiff = teamJumpComputed.GetStartDiff();

		return new()
		{
			Id = teamJumpComputed.Team.Id,
			Bib = bib?.ToString() ?? "",
			Name = teamJumpComputed.Team.Name ?? "",
			PrevRank = teamJumpComputed.TotalRankBefore,
			PrevPoints = teamJumpComputed.TotalPointsBefore,
			Rank = teamJumpComputed.TotalRank,
			Points = teamJumpComputed.TotalPoints,
			Behind = teamJumpComputed.TotalPointsBehind,
			TimeDiff = (int?)startDiff?.TotalSeconds,
		};
	}

	/// <summary>
	/// Returns null when teams are disabled, so no team name is sent. When teams are enabled but
	/// the competitor has no team, it returns an empty string.
	/// </summary>
	private static string? GetConditionalTeamName(Competitor competitor)
	{
		if (!competitor.Competition.EnableTeams)
			return null;

		return competitor.JumpingTeam?.Name ?? "";
	}

	/// <summary>
	/// Only DNS, DNF, DSQ and NPS produce text. Every other status, including a normal jump, maps
	/// to an empty string.
	/// </summary>
	private static string FormatStatus(Jump jump)
	{
		return jump.Status switch
		{
			Core.Data.StatusFlag.DNS => "DNS",
			Core.Data.StatusFlag.DNF => "DNF",
			Core.Data.StatusFlag.DSQ => "DSQ",
			Core.Data.StatusFlag.NPS => "NPS",
			_ => "",
		};
	}
}
