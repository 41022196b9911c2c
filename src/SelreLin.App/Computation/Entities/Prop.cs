/*
 * Property names as string constants. Each is built with nameof, so its value is exactly its own
 * identifier: ActualStartDiff holds "ActualStartDiff". Renaming a constant therefore changes the
 * string too. Any code that stores, compares or looks up these names as text must change with it.
 */
namespace SelreLin.App.Computation.Entities;

/// <summary>
/// Compile-time constants, so they can appear in attribute arguments and switch case labels. Their
/// values are copied into the code that uses them at compile time.
/// </summary>
public static class Prop
{
	public const string ActualStartDiff = nameof(ActualStartDiff);
	public const string CcGate = nameof(CcGate);
	public const string CcOrder = nameof(CcOrder);
	public const string CcRank = nameof(CcRank);
	public const string CcTimeRank = nameof(CcTimeRank);
	public const string ComputedStartDiff = nameof(ComputedStartDiff);
	public const string ConditionalRank = nameof(ConditionalRank);
	public const string ConditionalTotalTime = nameof(ConditionalTotalTime);
	public const string FinishTime = nameof(FinishTime);
	public const string IsValid = nameof(IsValid);
	public const string IsValidLap = nameof(IsValidLap);
	public const string Order = nameof(Order);
	public const string Points = nameof(Points);
	public const string PointsBehind = nameof(PointsBehind);
	public const string Qualified = nameof(Qualified);
	public const string QualifiedNext = nameof(QualifiedNext);
	public const string Rank = nameof(Rank);
	public const string RunTime = nameof(RunTime);
	public const string SelectedOrder = nameof(SelectedOrder);
	public const string SelectedPoints = nameof(SelectedPoints);
	public const string SelectedPointsBehind = nameof(SelectedPointsBehind);
	public const string SelectedRank = nameof(SelectedRank);
	public const string StartDiff = nameof(StartDiff);
	public const string StartTime = nameof(StartTime);
	public const string TimeBehind = nameof(TimeBehind);
	public const string TotalPoints = nameof(TotalPoints);
	public const string TotalPointsBefore = nameof(TotalPointsBefore);
	public const string TotalPointsBehind = nameof(TotalPointsBehind);
	public const string TotalRank = nameof(TotalRank);
	public const string TotalRankBefore = nameof(TotalRankBefore);
	public const string TotalTime = nameof(TotalTime);
}
