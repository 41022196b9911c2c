/*
 * A CSV row shape for cross-country data. Every column is optional, with a header taken from its
 * Name attribute. One constructor copies values from a CompetitorVm, and the empty one serves CSV
 * reading. Time columns use their own type converters.
 */
using CsvHelper.Configuration.Attributes;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.TypeConverters;
using System;

namespace SelreLin.App.ImportExport;

public class IntermediateCrossCountryData
{
	public IntermediateCrossCountryData() { }
	/// <summary>
	/// Tag2 comes from the model, the other values from view-model properties.
	/// </summary>
	public IntermediateCrossCountryData(CompetitorVm competitor)
	{
		Bib = competitor.CombinedBib;
		Tag = competitor.ActualCombinedTag;
		Tag2 = competitor.Model.CombinedTagSecondary;
		Fiscode = competitor.FISCode;
		Name = competitor.Fullname;
		Firstname = competitor.Firstname;
		Lastname = competitor.Lastname;
		Club = competitor.Club;
		Class = competitor.CcClassName;
		StartDiff = competitor.ActualStartDiff;
		StartTime = competitor.CombinedStartTime;
		FinishTime = competitor.CombinedFinishTime;
		RunTime = competitor.RunTime;
	}

	[Name("Bib")]
	[Optional]
	public int? Bib { get; set; }
	[Name("Tag number")]
	[Optional]
	public string Tag { get; set; }
	[Name("Tag number 2")]
	[Optional]
	public string Tag2 { get; set; }
	[Name("Fiscode")]
	[Optional]
	public int? Fiscode { get; set; }
	[Name("Name")]
	[Optional]
	public string Name { get; set; }
	[Name("First name")]
	[Optional]
	public string Firstname { get; set; }
	[Name("Last name")]
	[Optional]
	public string Lastname { get; set; }
	[Name("Club")]
	[Optional]
	public string Club { get; set; }
	[Name("Class")]
	[Optional]
	public string Class { get; set; }
	/// <summary>
	/// The view-model constructor never sets Points, so rows built from a competitor leave this
	/// column empty.
	/// </summary>
	[Name("Points")]
	[Optional]
	[TypeConverter(typeof(DecimalConverter))]
	public decimal? Points { get; set; }
	[Name("Start diff")]
	[Optional]
	[TypeConverter(typeof(TimeSpanConverter))]
	public TimeSpan? StartDiff { get; set; }
	[Name("Start")]
	[Optional]
	[TypeConverter(typeof(TimeOnlyConverter))]
	public TimeOnly? StartTime { get; set; }
	/// <summary>
	/// Finish uses a different converter from Start, so the two time columns are formatted
	/// differently.
	/// </summary>
	[Name("Finish")]
	[Optional]
	[TypeConverter(typeof(MilliTimeOnlyConverter))]
	public TimeOnly? FinishTime { get; set; }
	[Name("Run time")]
	[Optional]
	[TypeConverter(typeof(DeciTimeSpanConverter))]
	public TimeSpan? RunTime { get; set; }
}
