/*
 * Forwards to the ranking helpers in CalculationExtensions and the defaulting helper in
 * EnumerableExtensions as extension methods, passing every argument through unchanged. The
 * defaults are descending order, ranks starting at 1 and qualified off.
 */
using System.Linq.Expressions;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Computation;

// The ranking helpers in the form the computation calls them: asc ranks the highest value first,
// qualified ranks the items without a value too, SetDefault returns the items for chaining.
public static class RankExtensions
{
	/// <summary>
	/// This is the only overload that passes back a result, the int returned by the helper.
	/// </summary>
	public static int SetRankBy<T>(this IEnumerable<T> items, Func<T, IComparable> rankBy, Expression<Func<T, int?>> rankMember, bool asc = false, int start = 1, bool qualified = false) =>
		CalculationExtensions.SetRankBy(items, rankBy, rankMember, asc, start, qualified);

	public static void SetRankBy<T>(this Dictionary<T, int?> dict, Func<KeyValuePair<T, int?>, IComparable> rankBy, bool asc = false, int start = 1, bool qualified = false) =>
		CalculationExtensions.SetRankBy(dict, rankBy, asc, start, qualified);

	public static void SetRankByPrioritized<T>(this IEnumerable<T> items, Func<T, IComparable> prioritizeBy, Func<T, IComparable> rankBy, Expression<Func<T, int?>> rankMember, bool asc = false, int start = 1, bool qualified = false) =>
		CalculationExtensions.SetRankByPrioritized(items, prioritizeBy, rankBy, rankMember, asc, start, qualified);

	public static void SetRankByPrioritized<T>(this Dictionary<T, int?> dict, Func<KeyValuePair<T, int?>, IComparable> prioritizeBy, Func<KeyValuePair<T, int?>, IComparable> rankBy, bool asc = false, int start = 1, bool qualified = false) =>
		CalculationExtensions.SetRankByPrioritized(dict, prioritizeBy, rankBy, asc, start, qualified);

	/// <summary>
	/// Runs the defaulting and returns the very same sequence, so if it is lazy, the caller's
	/// enumeration evaluates it again.
	/// </summary>
	public static IEnumerable<T> SetDefault<T, TValue>(this IEnumerable<T> items, Expression<Func<T, TValue>> member)
	{
		EnumerableExtensions.SetDefault(items, member);
		return items;
	}
}
