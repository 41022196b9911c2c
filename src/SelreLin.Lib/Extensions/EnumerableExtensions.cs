/*
 * General sequence helpers: duplicate checks, bulk add and remove, null filtering, null-last and
 * random ordering, an in-place sort for observable collections, and reflection-based assignment of
 * one property across many items.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reflection;

namespace SelreLin.Lib.Extensions;

public static class EnumerableExtensions
{
    public static bool ContainsDuplicates<T>(this IEnumerable<T> enumerable)
    {
        HashSet<T> set = new();
        // Any stops at the first element the set already holds, using default equality.
        return enumerable.Any(element => !set.Add(element));
    }

    public static void AddRange<T>(this ICollection<T> oc, IEnumerable<T> collection)
    {
        foreach (var item in collection)
            oc.Add(item);
    }

    /// <summary>
    /// Copying first lets the source be the target collection itself, which would otherwise change
    /// while it is being enumerated.
    /// </summary>
    public static void RemoveRange<T>(this ICollection<T> oc, IEnumerable<T> collection)
    {
        // neccessary to iterate over a copy
        foreach (var item in collection.ToArray())
            oc.Remove(item);
    }

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items)
    {
        return items.Where(x => x != null)!;
    }

    public static IEnumerable<T> DistinctNotNull<T>(this IEnumerable<T?> items)
    {
        return items.Where(x => x != null).Distinct()!;
    }

    public static IOrderedEnumerable<TSource> OrderByNullLast<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey?> keySelector)
    {
        // false sorts before true, so items with a non-null key come first, and then all are
        // ordered by the key.
        return source.OrderBy(x => keySelector(x) == null).ThenBy(keySelector);
    }

    public static IOrderedEnumerable<TSource> ThenByNullLast<TSource, TKey>(
        this IOrderedEnumerable<TSource> source,
        Func<TSource, TKey?> keySelector)
    {
        return source.ThenBy(x => keySelector(x) == null).ThenBy(keySelector);
    }

    private static readonly Random Random = new();

    public static IOrderedEnumerable<TSource> OrderByRandom<TSource>(this IEnumerable<TSource> source) => source.OrderBy(_ => Random.Next());

    public static IOrderedEnumerable<TSource> ThenByRandom<TSource>(this IOrderedEnumerable<TSource> source) => source.ThenBy(_ => Random.Next());

    /// <summary>
    /// Each pass finds, at or after position i, the element equal to the i-th sorted item and moves
    /// it to i. Earlier positions therefore stay fixed, and the collection raises Move
    /// notifications instead of being rebuilt. Equal elements are interchangeable because matching
    /// uses default equality.
    /// </summary>
    public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
    {
        var sortableList = new List<T>(collection);
        sortableList.Sort(comparison);

        for (var i = 0; i < sortableList.Count; i++)
        {
            var index = i;
            while (!EqualityComparer<T>.Default.Equals(collection[index], sortableList[i]))
                index++;
            collection.Move(index, i);
        }
    }

    public static void SetDefault<T, TValue>(
        this IEnumerable<T> items,
        Expression<Func<T, TValue>> member)
    {
        items.SetValue(member, default!);
    }

    /// <summary>
    /// Needs a direct property access expression, otherwise it throws InvalidOperationException.
    /// Every item gets the same value, and SetDefault passes default(TValue).
    /// </summary>
    public static void SetValue<T, TValue>(
        this IEnumerable<T> items,
        Expression<Func<T, TValue>> member,
        TValue value)
    {
        var body = member.Body as MemberExpression;
        var prop = body?.Member as PropertyInfo ?? throw new InvalidOperationException();

        foreach (var item in items)
            prop.SetValue(item, value);

    }
}
