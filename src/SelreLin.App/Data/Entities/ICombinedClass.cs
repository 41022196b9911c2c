/*
 * Sorts classes by their own combined start time, then breaks ties by the latest combined start
 * time among each class's competitors; the interface exposes just those two values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Data.Entities;

public interface ICombinedClass
{
    public IEnumerable<Competitor> CombinedCompetitors { get; }
    public TimeOnly? CombinedStartTime { get; }
}

public static class CombinedClassExtensions
{
    public static IEnumerable<ICombinedClass> SortByStartTimes(this IEnumerable<ICombinedClass> classes) => classes
        .OrderByNullLast(x => x.CombinedStartTime)
        .ThenByNullLast(cls => cls.CombinedCompetitors.Max(x => x.CombinedStartTime));
}
