/*
 * Assigns running orders and gate numbers for a competition held in a shared ComputeContext, whose
 * indexer maps model objects to their computed wrappers. Most methods sort with the null-last
 * ordering helpers and let SetOrder write consecutive numbers into one property. OrderJumps and
 * OrderGroupJumps set ClassOrder per class round, and the global jump numbering then reads
 * ClassOrder, so it has to run after them. Gates are dealt out round-robin by CcOrder or lap
 * Order, which OrderCc and OrderLaps produce. Team mode takes separate paths throughout.
 */
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Computation;

public class Orderer
{
    private readonly ComputeContext _context;

    private Competition Competition => _context.Competition;
    private Round? SelectedOrderRound => _context.SelectedOrderRound;

    public Orderer(ComputeContext context)
    {
        _context = context;
    }

    public void OrderCc()
    {
        if (Competition.EnableTeams)
            UpdateTeamCc();
        else
            UpdateCc();
    }

    /// <summary>
    /// Without a selected order round, competitors are numbered from 1 by bib, or in team mode by
    /// group bib then team bib. Otherwise each competitor copies the global Order of its jump in
    /// that round.
    /// </summary>
    public void OrderSelected()
    {
        if (SelectedOrderRound is null)
        {
            var computedCompetitors = _context[Competition.Competitors];
            if (Competition.EnableTeams)
                computedCompetitors.OrderBy(x => x.Model.GroupBib)
                    .ThenBy(x => x.Model.JumpingTeam?.Bib)
                    .SetOrder(x => x.SelectedOrder, 1);
            else
                computedCompetitors.OrderBy(x => x.Model.Bib)
                    .SetOrder(x => x.SelectedOrder, 1);
        }
        else
        {
            foreach (JumpComputed jumpComputed in _context[SelectedOrderRound.Jumps])
                _context[jumpComputed.Model.Competitor].SelectedOrder = jumpComputed.Order;
        }

        // A team takes the position of its lowest-numbered member. A team with no members gets a
        // null Min and is placed last.
        if (Competition.EnableTeams)
            _context[Competition.JumpingTeams].OrderByNullLast(x => x.Model.Competitors.Min(c => (int?)_context[c].SelectedOrder)).SetOrder(x => x.SelectedOrder, 1);
    }

    public void OrderJumps(ClassRound classRound, IEnumerable<JumpComputed> jumps)
    {
        // When UseEwoxx is off, every key is null, so this step leaves the order unchanged and the
        // later keys decide it.
        var orderedJumps = jumps.OrderByNullLast(x => Competition.UseEwoxx ? x.Model.OverrideOrder : null);

        if (classRound.ActualOrderRanked)
            orderedJumps.ThenBy(x => x.TotalPointsBefore).ThenBy(x => x.Model.Competitor.Bib).SetOrder(x => x.ClassOrder, 1);
        else
            orderedJumps.ThenBy(x => x.Model.Competitor.Bib).SetOrder(x => x.ClassOrder, 1);
    }

    public void OrderGroupJumps(ClassRound classRound, IEnumerable<JumpComputed> individualJumps, Dictionary<JumpingTeam, decimal?> currentPointsMap)
    {
        var orderedJumps = individualJumps.OrderByNullLast(x => Competition.UseEwoxx ? x.Model.OverrideOrder : null);

        if (classRound.ActualOrderRanked)
            orderedJumps = orderedJumps.ThenBy(x => x.Model.Competitor.JumpingTeam?.Unofficial == false).ThenBy(x => currentPointsMap[x.Model.Competitor.JumpingTeam!]);

        // Group bib and team bib break the remaining ties, or decide the whole order in an
        // unranked round.
        orderedJumps.ThenBy(x => x.Model.Competitor.GroupBib).ThenBy(x => x.Model.Competitor.JumpingTeam?.Bib).SetOrder(x => x.ClassOrder, 1);
    }

    public void UpdateGlobalJumpOrders()
    {
        foreach (var round in Competition.Rounds)
        {
            // The counter restarts for each round and runs on across its class rounds in their
            // Order. If the first class holds 3 jumps, the next class starts at 4.
            var order = 1;
            foreach (var classRound in round.ClassRounds.OrderBy(x => x.Order))
                foreach (var jump in _context[classRound.Jumps].OrderBy(x => x.ClassOrder))
                    jump.Order = order++;
        }
    }

    public void UpdateGlobalTeamJumpOrders()
    {
        foreach (var round in Competition.Rounds)
        {
            var order = 1;
            foreach (var classRound in round.ClassRounds.OrderBy(x => x.Order))
            {
                // Competitors are sorted by team bib before grouping, so each team-class group
                // keeps that order.
                foreach (var classCompetitors in classRound.Class.Competitors.OrderBy(x => x.JumpingTeam?.Bib).GroupBy(x => x.JumpingTeam?.TeamClass))
                {
                    // First throws unless every competitor has a jump in this class round's round.
                    var jumps = classCompetitors.Select(x => x.Jumps.First(j => j.Round == classRound.Round));
                    foreach (var jump in _context[jumps].OrderBy(x => x.ClassOrder))
                        jump.Order = order++;
                }
            }
        }
    }

    public void OrderLaps()
    {
        // Numbering restarts for each lap OrderIndex. Qualified laps are numbered first, and the
        // laps that did not qualify follow on the same counter.
        foreach (var grouping in Competition.Competitors.SelectMany(x => x.Laps).GroupBy(x => x.OrderIndex))
        {
            var laps = _context[grouping];
            var qualified = laps.Where(x => x.Qualified).ToList();
            var notQualified = laps.Except(qualified);

            var order = 1;
            // Grouping after sorting by CcOrder puts the class with the lowest CcOrder first.
            // Inside each heat, bib fixes the final order.
            foreach (var lapsByClass in qualified.OrderBy(x => _context[x.Model.Competitor].CcOrder)
                                                 .GroupBy(x => x.Model.Competitor.CcClass))
            {
                foreach (var lapsByHeat in OrderLapsCommon(_context, lapsByClass.OrderByNullLast(x => Competition.EnableLapTimingStartFinish ? x.Model.StartTime : null).ToList()).GroupBy(x => x.Model.HeatGroup))
                {
                    foreach (var lap in lapsByHeat.OrderBy(x => x.Model.Bib))
                        lap.Order = order++;
                }
            }

            foreach (var lap in notQualified)
                lap.Order = order++;
        }
    }

    /// <summary>
    /// Heat group, then bib, then the cross-country total time rank. Nulls go last at each level.
    /// </summary>
    public static IOrderedEnumerable<LapComputed> OrderLapsCommon(ComputeContext compute, List<LapComputed> laps) =>
        laps.OrderByNullLast(x => x.Model.HeatGroup)
            .ThenByNullLast(x => x.Model.Bib)
            .ThenByNullLast(x => compute[x.Model.Competitor].CcTotalTimeRank);

    private void UpdateCc()
    {
        var offset = 1;

        // Inside each starting class, competitors sort by combined start time (only when enabled),
        // then combined bib, then higher CcPoints first. SetOrder's return value becomes the start
        // for the next class.
        foreach (var startingClass in _context.Helpers.SortByStartTimes(_context.Helpers.GroupCcStarting(_context)))
        {
            offset = startingClass.Competitors
                                  .OrderByNullLast(x => Competition.EnableCombinedStartFinish ? x.Model.CombinedStartTime : null)
                                  .ThenByNullLast(x => x.Model.CombinedBib)
                                  .ThenByDescending(x => x.CcPoints)
                                  .SetOrder(x => x.CcOrder, offset);

            // The ranking order restarts at 1 per starting class. It sorts by status rank first
            // and uses CcOrder to break ties.
            startingClass.Competitors
                         .OrderBy(x => x.Model.CombinedStatus.ToRankingOrder())
                         .ThenBy(x => x.CcOrder)
                         .SetOrder(x => x.CcRankingOrder, 1);
        }

        // Competitors without a CcClass are numbered after all the starting classes, continuing
        // from the last offset.
        _context[Competition.Competitors.Where(x => x.CcClass is null)].SetOrder(x => x.CcOrder, offset);
    }

    private void UpdateTeamCc()
    {
        var computedCompetitors = _context[Competition.Competitors];

        computedCompetitors.OrderByNullLast(x => x.Model.CombinedGroupBib)
                 .ThenByNullLast(x => x.Model.CombinedStartTime)
                 .ThenByNullLast(x => x.Model.JumpingTeam?.CombinedBib)
                 .ThenByNullLast(x => x.Model.JumpingTeam?.Bib)
                 .ThenByDescending(x => _context.GetNull(x.Model.JumpingTeam)?.SelectedPoints)
                 .SetOrder(x => x.CcOrder, 1);

        computedCompetitors.SetDefault(x => x.CcRankingOrder); // So we don't show ranking order

        // Each team gets the position of its earliest member, and teams with no members go last.
        _context[Competition.JumpingTeams].OrderByNullLast(x => x.Model.Competitors.Min(c => (int?)_context[c].CcOrder))
            .SetOrder(x => x.CcOrder, 1);  // No ranking by team
    }

    public void UpdateCcGates()
    {
        if (Competition.EnableCombinedTeams)
        {
            var jumpingTeams = Competition.JumpingTeams;
            var allCompetitors = _context[jumpingTeams.SelectMany(x => x.Competitors)];
            // Only one member per team gets a gate: the one with the smallest CombinedGroupBib.
            // Empty teams yield null and are filtered out.
            var teamStarters = jumpingTeams.Select(x => _context[x.Competitors].MinBy(c => c.Model.CombinedGroupBib)).WhereNotNull().ToList();

            foreach (var startingTeamClass in teamStarters.GroupBy(x => x.Model.JumpingTeam?.TeamClass))
                SetCcGates(startingTeamClass, Competition.CombinedGates);

            // Every other team member has its gate reset to the default.
            allCompetitors.Except(teamStarters).Select(x => x.Model).SetDefault(x => x.CombinedGate);
        }
        else
        {
            foreach (var startingClass in _context.Helpers.GroupCcStarting(_context))
                SetCcGates(startingClass.Competitors, Competition.CombinedGates);
        }
    }

    public void UpdateLapGates(int lapIndex)
    {
        foreach (var @class in Competition.Classes)
        {
            var laps = @class.Competitors.Select(x => x.Laps.FirstOrDefault(l => l.OrderIndex == lapIndex)).WhereNotNull();
            // The Boenisch format always uses two gates per class, whatever CombinedGates is set
            // to.
            if (Competition.CombinedFormat == CombinedFormat.Boenisch)
                SetLapGates(laps, 2);
            else
                SetLapGates(laps, Competition.CombinedGates);
        }
    }

    private void SetCcGates(IEnumerable<CompetitorComputed> competitors, int numGates)
    {
        // Clamping to at least 1 keeps the modulo below from dividing by zero.
        numGates = Math.Max(1, numGates);

        var index = 0;
        foreach (var competitor in competitors.OrderBy(x => x.CcOrder))
        {
            // With 3 gates, starters in CcOrder get gates 1, 2, 3, 1. A competitor with no start
            // time or a DNS gets null and does not advance the index.
            if (competitor.Model.CombinedStartTime is null || competitor.Model.CombinedStatus.IsDns())
                competitor.Model.CombinedGate = null;
            else
                competitor.Model.CombinedGate = index++ % numGates + 1;
        }
    }

    private void SetLapGates(IEnumerable<Lap> laps, int numGates)
    {
        numGates = Math.Max(1, numGates);

        var index = 0;
        // This relies on lap Order already being set by OrderLaps. Invalid laps get no gate and do
        // not advance the index.
        foreach (var lap in _context[laps].OrderBy(x => x.Order))
        {
            if (!lap.IsValidLap)
                lap.Model.Gate = null;
            else
                lap.Model.Gate = index++ % numGates + 1;
        }
    }
}
