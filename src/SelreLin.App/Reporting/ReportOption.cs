/*
 * Options for report content, plus how many competitors a report covers, each mode carrying a
 * LocalizedDescription attribute that gives its label.
 */
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting
{
	public enum NumCompetitorsMode
	{
		[SelreLin.Localization.LocalizedDescription(R.All)]
		All,
		[SelreLin.Localization.LocalizedDescription(R.NumberOfCompetitors)]
		Custom,
		/// <summary>
		/// A literal string is passed here instead of a resource key from R.
		/// </summary>
		[SelreLin.Localization.LocalizedDescription("1/3")]
		OneThird,
	}

	public enum ReportOption
	{
		Seeding,
		Signature,
		Speed,
		Wind,
		UnusedBibs,
		License,
		LicenseAge,
		StartTime,
		ShowNames,
		IncludeDns, 
		IncludeCombinedDns,
		EquipmentStatus,
		UnrankedOrder,
		ShowK,
		ShowNation,
		ShowFis,
		ShowTags,
		Vertical,
		Statistics,
		Weather,
		Big,
		ModeCcClasses
	}
}
