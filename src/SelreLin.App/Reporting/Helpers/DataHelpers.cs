using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Components;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Helpers;

/// <summary>
/// Provides helper methods for formatting and grouping data for reporting.
/// </summary>
internal static class DataHelpers
{
    /// <summary>
    /// Generates a display title from a string, <see cref="MasterClass"/> or <see cref="Class"/> object.
    /// </summary>
    /// <param name="value">The object to convert.</param>
    /// <returns>The display title as a string, or null if the object is not supported.</returns>
    public static string? ConvertToTitle(this object? value)
    {
        // Any other type, including null, yields null, so callers must handle a missing title.
        return value switch
        {
            string text => text,
            MasterClass masterClass => masterClass.Name,
            Class cls => cls.DisplayName,
            _ => null
        };
    }

    /// <summary>
    /// Generates a display title for a class and heat.
    /// </summary>
    /// <param name="cls">The class entity.</param>
    /// <param name="heat">The heat index.</param>
    /// <returns>The formatted class and heat as a string.</returns>
    public static string ConvertToTitle(Class cls, int heat)
    {
        // A single-argument call binds to the object overload, which returns the class
        // DisplayName. For example, heat 2 gives "DisplayName - 2".
        return $"{ConvertToTitle(cls)} - {heat}";
    }

    /// <summary>
    /// Formats the start and end time for a round, delegating to <see cref="SelreLin.Core.Reporting.ReportHelpers.FormatStartEndTime(DateTime?, DateTime?)"/>.
    /// </summary>
    /// <param name="round">The round entity.</param>
    /// <returns>The formatted start/end time string, or null if no valid start time.</returns>
    public static string? FormatRoundStartEndTime(Round round)
    {
        // A round without its own start time shows the competition start time instead.
        DateTime? startTime = round.StartTime ?? round.Competition.StartTime;
        return SelreLin.Core.Reporting.ReportHelpers.FormatStartEndTime(startTime, round.EndTime);
    }

    /// <summary>
    /// Formats the photo finish rank for a competitor, appending an asterisk if appropriate.
    /// </summary>
    /// <param name="competitor">The computed competitor entity.</param>
    /// <param name="rank">The rank to format.</param>
    /// <returns>The formatted rank string, or null if not applicable.</returns>
    public static string? FormatPhotoFinishRank(CompetitorComputed competitor, int? rank)
    {
        // A null rank stays null. Without a photo finish the rank prints as is. With a photo
        // finish the rank stays hidden until PhotoFinishReady, then shows as "3*".
        return rank == null || !competitor.PhotoFinish ? rank?.ToString() : !competitor.PhotoFinishReady ? null : $"{rank}*";
    }

    /// <summary>
    /// Skipping an empty component keeps a blank item out of the column.
    /// </summary>
    public static void AddFlagsComponent(this ColumnDescriptorWrapper column, FlagsComponent flagsComponent)
    {
        if (flagsComponent.Empty())
        {
            return;
        }

        column.Item().Component(flagsComponent);
    }

    /// <summary>
    /// Groups competitors by hill info and provides a column for rendering.
    /// </summary>
    /// <param name="combined">Whether this is a combined competition.</param>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    private static void HillGroupingColumn(bool combined, IEnumerable<CompetitorComputed> competitors, IContainer container, Action<ColumnDescriptorWrapper, IGrouping<HillInfo?, CompetitorComputed>> handler)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // The sort runs inside the render callback. GroupBy keeps first-occurrence order, so
            // hills appear in the order of their first competitor in this sort.
            competitors = combined
                ? competitors.OrderBy(x => x.CcOrder)
                : competitors.OrderBy(x => x.SelectedOrder);

            // The null-forgiving operator only silences the compiler. Competitors without a class
            // still form a null-keyed group, which is handled below.
            foreach (IGrouping<HillInfo?, CompetitorComputed> hillCompetitors in competitors.GroupBy(x => x.Model.Class?.HillInfo!))
            {
                // Every hill group starts on a new page, including the null-keyed group.
                column.PageBreak();
                HillInfo? hillInfo = hillCompetitors.Key;

                if (hillInfo != null)
                {
                    column.Item().Component(new DetailsComponent(hillInfo));
                }

                handler(column, hillCompetitors);
            }
        });
    }

    /// <summary>
    /// Groups competitors by their CC class and provides a column for rendering.
    /// </summary>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void CcClassGroupingColumn(IEnumerable<CompetitorComputed> competitors, IContainer container, Action<ColumnDescriptorWrapper, Class?, IEnumerable<CompetitorComputed>> handler)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // Class groups follow the first SelectedOrder of their members, because GroupBy
            // preserves encounter order.
            competitors = competitors.OrderBy(x => x.SelectedOrder);

            foreach (IGrouping<Class?, CompetitorComputed> classCompetitors in competitors.GroupBy(x => x.Model.CcClass))
            {
                Class? @class = classCompetitors.Key;

                // Competitors without a CcClass are left out entirely, with no page break.
                if (@class == null)
                {
                    continue;
                }

                column.PageBreak();

                // A class spanning several hills gets one details block per distinct hill.
                foreach (HillInfo hillInfo in classCompetitors.Select(x => x.Model.Class?.HillInfo).DistinctNotNull())
                {
                    column.Item().Component(new DetailsComponent(hillInfo));
                }

                handler(column, @class, classCompetitors);
            }
        });
    }

    /// <summary>
    /// Groups competitors by hill info, then by class, and provides a column for rendering.
    /// </summary>
    /// <param name="combined">Whether this is a combined competition.</param>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void HillClassGroupingColumn(bool combined, IEnumerable<CompetitorComputed> competitors, IContainer container, Action<ColumnDescriptorWrapper, Class, IEnumerable<CompetitorComputed>> handler)
    {
        HillGroupingColumn(combined, competitors, container, (column, hillCompetitors) =>
        {
            // Competitors without a class still form a null key here, so they are filtered out
            // below.
            foreach (IGrouping<Class?, CompetitorComputed> classCompetitors in hillCompetitors.GroupBy(x => x.Model.Class!))
            {
                if (classCompetitors.Key == null)
                {
                    continue;
                }

                handler(column, classCompetitors.Key, classCompetitors);
            }
        });
    }

    /// <summary>
    /// Groups competitors by team class and provides a column for rendering.
    /// </summary>
    /// <param name="combined">Whether this is a combined competition.</param>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void TeamClassGroupingColumn(bool combined, IEnumerable<CompetitorComputed> competitors, IContainer container, Action<ColumnDescriptorWrapper, TeamClass, IEnumerable<CompetitorComputed>> handler)
    {
        // Combined ordering uses CcOrder and individual ordering uses SelectedOrder, matching
        // HillGroupingColumn.
        competitors = combined
            ? competitors.OrderBy(x => x.CcOrder)
            : competitors.OrderBy(x => x.SelectedOrder);

        TableHelpers.StandardColumn(container, column =>
        {
            // Competitors without a team are excluded. A team whose TeamClass is null still forms
            // a group.
            foreach (IGrouping<TeamClass?, CompetitorComputed> teamClassCompetitors in competitors.Where(x => x.Model.JumpingTeam != null).GroupBy(x => x.Model.JumpingTeam?.TeamClass))
            {
                TeamClass? key = teamClassCompetitors.Key;
                // The page break and hill details are emitted even for a null team class. Only the
                // handler call is skipped.
                column.PageBreak();

                foreach (HillInfo hillInfo in teamClassCompetitors.Select(x => x.Model.Class?.HillInfo).DistinctNotNull().WhereNotNull())
                {
                    // In combined mode the course, laps, point factor and distance come from the
                    // team class. Each value is null when the key is null.
                    column.Item().Component(combined
                        ? new DetailsComponent(hillInfo, new CourseInfo(key?.Course, key?.CombinedLaps, key?.CombinedPointFactor, key?.ActualDistance, hillInfo))
                        : new DetailsComponent(hillInfo));
                }

                if (teamClassCompetitors.Key != null)
                {
                    handler(column, teamClassCompetitors.Key, teamClassCompetitors);
                }
            }
        });
    }

    /// <summary>
    /// Groups laps by class and provides a column for rendering.
    /// </summary>
    /// <param name="laps">The group of laps.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void LapClassGroupingColumn(this IEnumerable<LapComputed> laps, IContainer container, Action<ColumnDescriptorWrapper, Class, IEnumerable<LapComputed>> handler)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            // Invalid laps are dropped. Class groups sort by actual start time, and a null start
            // time sorts first.
            foreach (IGrouping<Class?, LapComputed> classLaps in laps
                .Where(x => x.IsValid)
                .GroupBy(x => x.Model.Competitor.CcClass)
                .OrderBy(x => x.Key?.ActualStartTime))
            {
                // Laps without a CcClass are skipped, without a page break.
                if (classLaps.Key != null)
                {
                    column.PageBreak();
                    handler(column, classLaps.Key, classLaps);
                }
            }
        });
    }

    /// <summary>
    /// Groups laps by class and heat group, and provides a column for rendering.
    /// </summary>
    /// <param name="laps">The group of laps.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void LapClassHeatGroupingColumn(IEnumerable<LapComputed> laps, IContainer container, Action<ColumnDescriptorWrapper, Class, int, IEnumerable<LapComputed>> handler)
    {
        LapClassGroupingColumn(laps, container, (column, cls, classLaps) =>
        {
            // Heats print in ascending order. The null heat group sorts first and is skipped.
            foreach (IGrouping<int?, LapComputed> heatLaps in classLaps.GroupBy(x => x.Model.HeatGroup).OrderBy(x => x.Key))
            {
                if (heatLaps.Key.HasValue)
                {
                    handler(column, cls, heatLaps.Key.Value, heatLaps);
                }
            }
        });
    }

    /// <summary>
    /// Groups combined competitors by gate and provides a column for rendering.
    /// </summary>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the grouped column.</param>
    public static void CcLaneGroupingColumn(IEnumerable<CompetitorComputed> competitors, IContainer container, Action<ColumnDescriptorWrapper, int, IEnumerable<CompetitorComputed>> handler)
    {
        // Only combined competitors are kept, ordered by CcOrder before grouping by gate.
        competitors = competitors.Where(x => x.Model.IsCombinedCompetitor).OrderBy(x => x.CcOrder);

        TableHelpers.StandardColumn(container, column =>
        {
            // Gates print in ascending order. Competitors without a gate are not shown.
            foreach (IGrouping<int?, CompetitorComputed> laneCompetitors in competitors.GroupBy(x => x.Model.CombinedGate).OrderBy(x => x.Key))
            {
                if (laneCompetitors.Key.HasValue)
                {
                    column.PageBreak();
                    handler(column, laneCompetitors.Key!.Value, laneCompetitors);
                }
            }
        });
    }

    /// <summary>
    /// Groups competitors by starting class and course, and selects the column rendering.
    /// </summary>
    /// <param name="compute">The computation context.</param>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the column.</param>
    public static void CcStartingClassCourseColumn(ComputeContext compute, IEnumerable<Competitor> competitors, IContainer container, Action<ColumnDescriptorWrapper, object?, IEnumerable<CompetitorComputed>> handler)
    {
        IEnumerable<ComputeHelpers.CcClassDescriptor> groups = compute.Helpers.GroupCcStarting(compute[competitors]);

        CcGenericWrapper(groups, container, handler);
    }

    /// <summary>
    /// Groups competitors by ranking class and course, and selects the column rendering.
    /// </summary>
    /// <param name="compute">The computation context.</param>
    /// <param name="competitors">The group of competitors.</param>
    /// <param name="container">The container to render the column in.</param>
    /// <param name="handler">Handler for rendering the column.</param>
    public static void CcRankingClassCourseColumn(ComputeContext compute, IEnumerable<Competitor> competitors, IContainer container, Action<ColumnDescriptorWrapper, object?, IEnumerable<CompetitorComputed>> handler)
    {
        IEnumerable<ComputeHelpers.CcClassDescriptor> groups = compute.Helpers.GroupCcRanking(compute[competitors]);

        CcGenericWrapper(groups, container, handler);
    }

    /// <summary>
    /// Callers pass handlers that take IEnumerable. Delegate contravariance lets them receive the
    /// materialized List.
    /// </summary>
    private static void CcGenericWrapper(IEnumerable<ComputeHelpers.CcClassDescriptor> groups, IContainer container, Action<ColumnDescriptorWrapper, object?, List<CompetitorComputed>> handler)
    {
        TableHelpers.StandardColumn(container, column =>
        {
            CourseInfo? lastCourseInfo = null;

            foreach (ComputeHelpers.CcClassDescriptor group in groups)
            {
                // The list is materialized once for the handler. Empty groups get no page break
                // and no header.
                List<CompetitorComputed> competitors = group.Competitors.ToList();

                if (competitors.Count == 0)
                {
                    continue;
                }

                // A MasterClass or string key always starts a new page. Other keys only break when
                // the course changes.
                if (group.Key is MasterClass or string)
                {
                    column.PageBreak();
                }

                // This hill info is used for classes with no HillInfo of their own. It is null if
                // no competitor in the group has one.
                HillInfo fallbackHillInfo = group.Competitors.Select(x => x.Model.Class?.HillInfo).FirstOrDefault(x => x != null)!;

                // Classes whose CourseInfo values compare equal collapse into one entry, so shared
                // courses print one details block.
                List<CourseInfo> courses = group.Competitors.Select(x => x.Model.CcClass).DistinctNotNull().Select(c => new CourseInfo(c.ActualCourse, c.ActualLaps, c.ActualPointFactor, c.ActualDistance, c.HillInfo ?? fallbackHillInfo!)).Distinct().ToList();
                // Several different courses give null. That forces a break and prints every course
                // header.
                CourseInfo? course = courses.Count == 1 ? courses.First() : null;

                // Consecutive groups with the same single course share a page and one header. For
                // example, two classes on the same course print a header only once.
                if (course == null || course != lastCourseInfo)
                {
                    column.PageBreak();

                    foreach (CourseInfo ci in courses)
                    {
                        // Courses with no hill info at all are skipped silently.
                        if (ci.HillInfo != null)
                        {
                            column.Item().Component(new DetailsComponent(ci.HillInfo, ci));
                        }
                    }
                }

                // This is stored even when null, so the next single-course group always prints its
                // header.
                lastCourseInfo = course;
                handler(column, group.Key, competitors);
            }
        });
    }
}
