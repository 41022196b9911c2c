/*
 * Reordering helpers for IOrderable items: RefreshOrder renumbers a collection to 0..n-1, and
 * MoveUp and MoveDown renumber, then swap an item's index with its neighbour's, returning false
 * when there is no neighbour. The moved item must belong to the collection so that renumbering
 * reaches it.
 */
namespace SelreLin.Core.Data;

public static class OrderableExtensions
{
    public static bool MoveUp<T>(this IOrderable item, ICollection<T> items)
        where T : IOrderable
    {
        // This is checked before renumbering, so an item with a negative index is refused even
        // though renumbering would place it last.
        if (item.OrderIndex <= 0) return false;
        items.RefreshOrder();
        var above = items.FirstOrDefault(x => x.OrderIndex == item.OrderIndex - 1);
        if (above == null) return false;
        above.OrderIndex++;
        item.OrderIndex--;
        return true;
    }

    public static bool MoveDown<T>(this IOrderable item, ICollection<T> items)
        where T : IOrderable
    {
        items.RefreshOrder();
        var below = items.FirstOrDefault(x => x.OrderIndex == item.OrderIndex + 1);
        if (below == null) return false;
        below.OrderIndex--;
        item.OrderIndex++;
        return true;
    }

    public static void RefreshOrder<T>(this ICollection<T> items)
        where T : IOrderable
    {
        var index = 0;
        // Non-negative indexes come first in ascending order and negative ones last; for example
        // 3, -1, 0, 7 sorts as 0, 3, 7, -1 and is renumbered 0, 1, 2, 3.
        foreach (var item in items.OrderBy(x => x.OrderIndex < 0).ThenBy(x => x.OrderIndex)) { item.OrderIndex = index++; }
    }
}
