/*
 * A headerless start-list row. Columns follow property order, since no Name attributes are given.
 * The constructor always leaves CourseOrDistance, Gender and Kid null, so those columns are
 * written empty. Only StartTime uses a type converter.
 */
using CsvHelper.Configuration.Attributes;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ImportExport.TypeConverters;
using System;

namespace SelreLin.App.ImportExport;

public class IntermediateEtimingData
{
	public IntermediateEtimingData() { }
	public IntermediateEtimingData(CompetitorVm competitor)
	{
		Firstname = competitor.Firstname;
		Lastname = competitor.Lastname;
		Class = competitor.ClassName;
		Club = competitor.Club;
		Bib = competitor.CombinedDisplayBib?.ToString();
		CourseOrDistance = null;
		Gender = null;
		Tag = competitor.ActualCombinedTag;
		StartTime = competitor.CombinedStartTime;
		Kid = null;
	}

	public string? Firstname { get; set; }
	public string? Lastname { get; set; }
	public string? Class { get; set; }
	public string? Club { get; set; }
	public string? CourseOrDistance { get; set; }
	public string? Gender { get; set; }
	public string? Bib { get; set; }
	public string? Tag { get; set; }
	[TypeConverter(typeof(TimeOnlyConverter))]
	public TimeOnly? StartTime { get; set; }
	public string? Kid { get; set; }
}
