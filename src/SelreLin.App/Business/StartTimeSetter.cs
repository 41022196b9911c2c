/*
 * Assigns combined and lap start times after forcing a full recompute, so that ordering, validity
 * and start differences reflect current data. SetStartTimes writes CombinedStartTime. For team
 * competitions only one member per team gets a time; otherwise each class group is handled in bib
 * order. SetLapStartTimes writes Lap.StartTime and spaces heat groups by the lap's start interval.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Business;

public class StartTimeSetter(ComputeContext compute) {
    private readonly ComputeContext _compute = compute;

    private Competition Competition => _compute.Competition;

    public void SetStartTimes() {
        Recompute();

        if (_compute.Competition.EnableCombinedTeams) {
            foreach (var teams in Competition.JumpingTeams.GroupBy(x => x.TeamClass)) {
                SetTeamStartTimes(teams);
            }

            return;
        }

        foreach (var cls in _compute.Helpers.GroupCcStarting(_compute)) {
            var order = 0;

            // order counts from 0 in ascending CombinedBib and also increments for competitors
            // that are later skipped, so it is a position rather than a count of assigned starts.
            foreach (var c in cls.Competitors.OrderBy(x => x.Model.CombinedBib)) {
                SetCompetitorStartTime(c, order++);
            }
        }
    }

    public void SetLapStartTimes(ICollection<Class> classes, int lapIndex) {
        Recompute();

        foreach (var cls in classes) {
            var lapInfo = cls.GetLapInfo(lapIndex);

            if (lapInfo == null) {
                continue;
            }

            // First throws if any competitor in the class has no lap with this OrderIndex.
            var laps = _compute[cls.AllCcCompetitors.Select(x => x.Laps.First(l => l.OrderIndex == lapIndex))].ToList();

            var i = 0;

            // GroupBy keeps the order in which heat groups first appear, so the i-th group starts
            // i intervals after the lap start. With a 30 s interval the third group starts at +60
            // s. A null interval puts every group at the start time.
            foreach (var heatGroup in Orderer.OrderLapsCommon(_compute, laps).GroupBy(x => x.Model.HeatGroup)) {
                var add = TimeSpan.FromSeconds((lapInfo.StartInterval ?? 0) * i);

                var target = lapInfo.StartTime?.Add(add);

                i++;

                foreach (var l in heatGroup) {
                    l.Model.StartTime = l.IsValid ? target : null;
                }
            }
        }
    }

    private void Recompute() {
        _compute.Recompute(ComputeMode.All);
    }

    private void SetCompetitorStartTime(CompetitorComputed competitorComputed, int order) {
        var c = competitorComputed.Model;

        var cls = c.CcClass;

        if (cls == null) {
            return;
        }

        if (c.CombinedStatus.IsDns()) {
            c.CombinedStartTime = null;

            return;
        }

        if (!cls.ActualRanked || Competition.CombinedFormat == CombinedFormat.Unranked) {
            c.CombinedStartTime = c.ClassStartTime;

            return;
        }

        if (Competition.EnableLaps) {
            // In the prepend-scores format, integer division puts two competitors in each slot.
            // With a 30 s interval, orders 0 and 1 start at +0 s and order 3 starts at +30 s.
            var factor = Competition.CombinedFormat == CombinedFormat.SingleJumpPrependScores ? 2 : 1;

            var interval = Competition.PrologueInterval ?? 0;

            var add = TimeSpan.FromSeconds(order / factor * interval);

            c.CombinedStartTime = c.ClassStartTime?.Add(add);

            return;
        }

        if (c.ClassStartTime != null) {
            var waveBased = GetWaveStartTime(competitorComputed.ComputedMasterStartDiff,
                                             c.ClassWaveTime1,
                                             c.ClassWaveTime2);

            c.CombinedStartTime = c.ClassStartTime?.AddNull(waveBased);
        }
    }

    private void SetTeamStartTimes(IEnumerable<JumpingTeam> teams) {
        foreach (var team in teams) {
            // Only the member with the lowest CombinedGroupBib gets a start time; the other
            // members are left unchanged.
            var firstCompetitor = team.Competitors.MinBy(x => x.CombinedGroupBib);

            if (firstCompetitor == null) {
                continue;
            }

            var cls = team.TeamClass;

            var waveBased = GetWaveStartTime(_compute[team].ComputedStartDiff,
                                             cls?.CombinedWaveTime1,
                                             cls?.CombinedWaveTime2);

            firstCompetitor.CombinedStartTime = cls?.CombinedStartTime?.AddNull(waveBased);
        }
    }

    /// <summary>
    /// Clamps a start difference to the waves. The waves are first swapped so that the earlier, or
    /// only non-null, one is waveStart1. With waves at 2:00 and 4:00, a difference of 1:30 stays as
    /// it is, 3:00 becomes 2:00 and 5:00 becomes 4:00. Comparisons with a null wave are false, so
    /// with no waves the difference passes through unchanged.
    /// </summary>
    private static TimeSpan? GetWaveStartTime(TimeSpan? startDiff, TimeSpan? waveStart1, TimeSpan? waveStart2) {
        if ((waveStart1 is null && waveStart2 is not null) || waveStart2 < waveStart1) {
            (waveStart2, waveStart1) = (waveStart1, waveStart2);
        }

        if (startDiff > waveStart1) {
            return startDiff >= waveStart2 ? waveStart2 : waveStart1;
        }

        return startDiff;
    }
}
