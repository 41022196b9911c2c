namespace SelreLin.MVVM.Extensions;

public static class CollectionExtensions
{
    /// <summary>The items with an empty (null) entry first, for "none" in a selection list.</summary>
    public static List<object?> InsertNullModel<T>(this IEnumerable<T> items) => [null, .. items.Cast<object?>()];
}
