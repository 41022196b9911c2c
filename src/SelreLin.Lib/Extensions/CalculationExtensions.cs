/*
 * Assigns derived standings to items: competition ranks, consecutive order numbers, points behind
 * the leader and time behind the earliest. Each variant sorts the items, walks them once, and
 * writes results through a setter delegate or through a property picked out by an expression, so
 * the items themselves are changed. The prioritized rankers group items by a priority key and
 * chain SetRankBy across the groups. Each group's returned next rank becomes the following group's
 * start.
 */
using System.Linq.Expressions;

namespace SelreLin.Lib.Extensions;

public static class CalculationExtensions
{
    /// <summary>
    /// Tied values share a rank and the ranks after a tie are skipped. For example, points 10, 8,
    /// 8, 5 ranked descending from 1 get 1, 2, 2, 4. The method returns startRank plus the number
    /// of ranked items (5 here), for use as the next start rank.
    /// </summary>
    public static int SetRankBy<T>(
        this IEnumerable<T> items,
        Func<T, IComparable?> rankBy,
        Action<T, int?> setRank,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false)
    {
        // Both directions put null keys after all values. Descending does so because the default
        // comparer treats null as the smallest key.
        items = descending ? items.OrderByDescending(rankBy) : items.OrderByNullLast(rankBy);

        IComparable? lastPoints = null;
        var rank = startRank - 1;
        var lastRank = startRank;

        foreach (var item in items)
        {
            var points = rankBy(item);
            // Unless rankNullPoints is set, null points get a null rank and use up no rank number.
            if (points == null && !rankNullPoints)
            {
                setRank(item, null);
                continue;
            }
            // A new rank starts only when the value differs from the previous ranked one. With
            // rankNullPoints, consecutive nulls share one rank through Equals. The first item gets
            // startRank either way, since lastRank starts there.
            if (points == null ? !Equals(points, lastPoints) : points.CompareTo(lastPoints) != 0)
                lastRank = rank + 1;
            setRank(item, lastRank);

            lastPoints = points;
            rank++;
        }
        return rank + 1;
    }

    public static int SetRankBy<T>(
        this IEnumerable<T> items,
        Func<T, IComparable?> rankBy,
        Expression<Func<T, int?>> rankMember,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false)
    {
        // Only a direct property access such as x => x.Rank is accepted, and anything else throws
        // InvalidOperationException. The rank is written by reflection.
        var body = rankMember.Body as MemberExpression;
        var prop = body?.Member as System.Reflection.PropertyInfo ?? throw new InvalidOperationException();

        return items.SetRankBy(rankBy, (item, rank) => prop.SetValue(item, rank), descending, startRank, rankNullPoints);
    }

    public static void SetRankByPrioritized<T>(
        this IEnumerable<T> items,
        Func<T, IComparable?> prioritizeBy,
        Func<T, IComparable?> rankBy,
        Action<T, int?> setRank,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false)
    {
        // Sorting by priority first, with nulls last, makes GroupBy yield groups in priority
        // order, because it keeps the order in which keys first appear. If three items are ranked
        // from 1 in the first group, the next group starts at 4.
        items = items.OrderByNullLast(prioritizeBy);

        var lastRank = startRank;
        foreach (var group in items.GroupBy(prioritizeBy))
            lastRank = group.SetRankBy(rankBy, setRank, descending, lastRank, rankNullPoints);
    }

    public static void SetRankByPrioritized<T>(
        this IEnumerable<T> items,
        Func<T, IComparable?> prioritizeBy,
        Func<T, IComparable?> rankBy,
        Expression<Func<T, int?>> rankMember,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false)
    {
        var body = rankMember.Body as MemberExpression;
        var prop = body?.Member as System.Reflection.PropertyInfo ?? throw new InvalidOperationException();

        items.SetRankByPrioritized(prioritizeBy, rankBy, (item, rank) => prop.SetValue(item, rank), descending, startRank, rankNullPoints);
    }

    /// <summary>
    /// rankBy sees each key-value pair, and the resulting rank replaces the value stored under that
    /// key.
    /// </summary>
    public static void SetRankBy<T>(
        this Dictionary<T, int?> dict,
        Func<KeyValuePair<T, int?>, IComparable?> rankBy,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false) where T : notnull
    {
        dict.SetRankBy(rankBy, (item, rank) => dict[item.Key] = rank, descending, startRank, rankNullPoints);
    }

    public static void SetRankByPrioritized<T>(
        this Dictionary<T, int?> dict,
        Func<KeyValuePair<T, int?>, IComparable?> prioritizeBy,
        Func<KeyValuePair<T, int?>, IComparable?> rankBy,
        bool descending,
        int startRank = 1,
        bool rankNullPoints = false) where T : notnull
    {
        dict.SetRankByPrioritized(prioritizeBy, rankBy, (item, rank) => dict[item.Key] = rank, descending, startRank, rankNullPoints);
    }

    /// <summary>
    /// Numbers items in their current enumeration order and returns the next unused number. Three
    /// items starting from 1 get 1, 2, 3, and 4 is returned.
    /// </summary>
    public static int SetOrder<T>(
        this IEnumerable<T> items,
        Expression<Func<T, int>> orderMember,
        int startOrder = 1)
    {
        var body = orderMember.Body as MemberExpression;
        var prop = body?.Member as System.Reflection.PropertyInfo ?? throw new InvalidOperationException();

        var lastOrder = startOrder;
        foreach (var item in items)
            prop.SetValue(item, lastOrder++);

        return lastOrder;
    }

    public static void SetPointsBehindBy<T>(
        this IEnumerable<T> items,
        Func<T, decimal?> pointsFunc,
        Expression<Func<T, decimal?>> pointsBehindMember)
    {
        var body = pointsBehindMember.Body as MemberExpression;
        var prop = body?.Member as System.Reflection.PropertyInfo ?? throw new InvalidOperationException();

        decimal? highestPoints = null;

        // Sorting descending puts the highest points first and null points last. The leader gets 0
        // and every other item gets its gap to the leader, so 50 and 42 give 0 and 8, while null
        // points give null.
        foreach (var item in items.OrderByDescending(pointsFunc))
        {
            var points = pointsFunc(item);
            if (points == null)
            {
                prop.SetValue(item, null);
                continue;
            }

            if (highestPoints == null)
            {
                highestPoints = points;
                prop.SetValue(item, 0.0m);
                continue;
            }

            var offset = highestPoints - points;
            prop.SetValue(item, offset);
        }
    }

    public static void SetTimeBehindBy<T>(
        this IEnumerable<T> items,
        Func<T, DateTime?> timeFunc,
        Expression<Func<T, TimeSpan?>> timeBehindMember)
    {
        // Turns each timestamp into its distance from DateTime.MinValue so the TimeSpan overload
        // can order them. Passing no first time makes the earliest item the reference.
        TimeSpan? TimeFunc(T item)
        {
            var time = timeFunc(item);
            var minValue = DateTime.MinValue;
            if (time == null) return null;
            return time.Value - minValue;
        }

        items.SetTimeBehindBy(TimeFunc, timeBehindMember, default);
    }

    public static void SetTimeBehindBy<T>(
        this IEnumerable<T> items,
        Func<T, TimeSpan?> timeFunc,
        Expression<Func<T, TimeSpan?>> timeBehindMember,
        TimeSpan? firstTime = null)
    {
        var body = timeBehindMember.Body as MemberExpression;
        var prop = body?.Member as System.Reflection.PropertyInfo ?? throw new InvalidOperationException();

        // Null times sort first and get null while firstTime is still unset, and the first
        // non-null time becomes the zero point. A caller-supplied firstTime turns every item into
        // an offset from it: a reference of 10:00 and an item at 10:05 give five minutes.
        foreach (var item in items.OrderBy(timeFunc))
        {
            var time = timeFunc(item);

            if (firstTime == null)
            {
                firstTime = time;
                prop.SetValue(item, time == null ? null : new TimeSpan());
                continue;
            }

            prop.SetValue(item, time - firstTime);
        }
    }
}
