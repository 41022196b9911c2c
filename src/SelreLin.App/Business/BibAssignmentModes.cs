/*
 * Defines how bibs are assigned and whether they are reused; each member carries a
 * LocalizedDescription attribute keyed by a resource constant from R, so that key, not the member
 * name, decides its label.
 */
using SelreLin.Localization.Properties;

namespace SelreLin.App.Business
{
	public enum AssignmentMethod
	{
		[SelreLin.Localization.LocalizedDescription(R.AssignByName)]
		Name,
		[SelreLin.Localization.LocalizedDescription(R.FillBySeeding)]
		Seeding,
		[SelreLin.Localization.LocalizedDescription(R.FillByRandomAssignment)]
		Random,
		[SelreLin.Localization.LocalizedDescription(R.FillByWcpPoints)]
		Points,
		[SelreLin.Localization.LocalizedDescription(R.FillByPreviousStartList)]
		StartTimes,
		[SelreLin.Localization.LocalizedDescription(R.FillByPointsFromTheStartList)]
		StartPoints,
		[SelreLin.Localization.LocalizedDescription(R.FillByPrologueResult)]
		PrologueResults,
		[SelreLin.Localization.LocalizedDescription(R.FillByCopyingPrologue)]
		CopyPrologue,
		[SelreLin.Localization.LocalizedDescription(R.FillByCopyingJumping)]
		CopyJumping
	}

	public enum BibReuseMode
	{
		[SelreLin.Localization.LocalizedDescription(R.BibReuseOff)]
		Disabled = 0,
		[SelreLin.Localization.LocalizedDescription(R.BibReuseEquivalent)]
		Lowest = 1,
		[SelreLin.Localization.LocalizedDescription(R.BibReuseMaximumReach)]
		Highest = 2,
	}
}
