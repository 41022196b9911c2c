namespace SelreLin.MVVM.Extensions;

public static class EnumerableExtensions
{
    /// <summary>The items with <paramref name="first"/> before them, e.g. a "none" entry for a selection list.</summary>
    public static IEnumerable<object> InsertObject<T>(this IEnumerable<T> items, object first) => items.Cast<object>().Prepend(first);
}
