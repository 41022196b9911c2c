/*
 * Groups the valid laps of a class's combined competitors by lap position into LiveLapInfo
 * entries, ordered by that position. Competitors with a combined flag, and laps the compute
 * context marks invalid, are left out. Positions with no matching LapInfo in the class are
 * skipped.
 */
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveLapClass
{
    readonly Class _class;
    public List<LiveLapInfo> Laps { get; } = [];

    public LiveLapClass(ComputeContext compute, Class cls, bool isLive)
    {
        List<Competitor> competitors = [.. cls.CombinedCompetitors];

        _class = cls;
        IsLive = isLive;
        // HasStarting is true whenever combined start-finish is off. Otherwise at least one
        // competitor must have a combined start time.
        HasStarting = !compute.Competition.EnableCombinedStartFinish || competitors.Any(x => x.CombinedStartTime.HasValue);
        HasResults = competitors.Any(x => x.HasCompletedCrossCountry());

        var laps = competitors.Where(x => !x.HasCombinedFlag())
                .SelectMany(x => x.Laps).Where(x => compute[x].IsValid)
                .GroupBy(x => x.OrderIndex).OrderBy(x => x.Key);

        foreach (var lap in laps)
        {
            var lapInfo = cls.GetLapInfo(lap.Key);
            if (lapInfo is not null)
                Laps.Add(new LiveLapInfo(lapInfo, lap));
        }
    }

    public int ClassId => _class.Id;
    public string Name => _class.Name;
    /// <summary>
    /// With a hill the K point is appended, so a hill with K point 90 gives "Name K90".
    /// </summary>
    public string DisplayName => (_class.Hill is null ? Name : $"{Name} K{_class.Hill.KPoint}".Trim()) ?? "";
    public bool HasStarting { get; }
    public bool HasResults { get; }
    public bool IsLive { get; }
}
