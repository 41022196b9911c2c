/*
 * A CSV row shape for a start list, built from a CompetitorVm, plus an exporter that writes rows
 * of the IntermediateEtimingData shape. EtimingExporter selects and orders competitors exactly
 * like ElittimingExporter and also turns the header off. Unlike it, it sets no default delimiter
 * or encoding.
 */
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using SelreLin.App.Business;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.TypeConverters;
using SelreLin.Lib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.ImportExport;

public class IntermediateElittimingData
{
	public IntermediateElittimingData() { }
	public IntermediateElittimingData(CompetitorVm competitor)
	{
		Firstname = competitor.Firstname;
		Lastname = competitor.Lastname;
		Club = competitor.Club;
		Class = competitor.ClassName;
		// Null when the competitor has no display bib, which leaves the column empty.
		Bib = competitor.CombinedDisplayBib?.ToString();
		StartTime1 = competitor.CombinedStartTime;
		// Start2 is the class start time moved by the computed master start diff; it is null when
		// there is no class start time.
		StartTime2 = competitor.Model.ClassStartTime?.AddNull(competitor.ComputedMasterStartDiff);
		StartDiff = competitor.ComputedMasterStartDiff;
		Lane = competitor.CombinedGate;
	}

	[Name("First name")]
	[Optional]
	public string? Firstname { get; set; }
	[Name("Last name")]
	[Optional]
	public string? Lastname { get; set; }
	[Name("Club")]
	[Optional]
	public string? Club { get; set; }
	[Name("Class")]
	[Optional]
	public string? Class { get; set; }
	[Name("Bib")]
	[Optional]
	public string? Bib { get; set; }
	[Name("Start1")]
	[Optional]
	[TypeConverter(typeof(TimeOnlyConverter))]
	public TimeOnly? StartTime1 { get; set; }
	[Name("Start2")]
	[Optional]
	[TypeConverter(typeof(TimeOnlyConverter))]
	public TimeOnly? StartTime2 { get; set; }
	[Name("Start diff")]
	[Optional]
	[TypeConverter(typeof(TimeSpanConverter))]
	public TimeSpan? StartDiff { get; set; }
	[Name("Lane")]
	[Optional]
	public int? Lane { get; set; }
}

/// <summary>
/// Same filter, order and view-model step as ElittimingExporter, but the rows use the Etiming
/// record shape.
/// </summary>
public class EtimingExporter : ICsvExporter
{
	private CompetitionState state;

	public EtimingExporter(CompetitionState state)
	{
		this.state = state;
	}

	public void Configure(FileConfiguration configuration)
	{
		configuration.HasHeaderRecord = false;
	}

	public void Export(CsvWriter writer)
	{
		var records = new List<IntermediateEtimingData>();

		var competitors = state.Competition.Competitors
			.Where(x => x.IsCombinedCompetitor && x.CombinedStartTime.HasValue)
			.OrderBy(x => state.Compute[x].CcOrder);

		foreach (var competitor in competitors.FindVm<CompetitorVm>())
		{
			records.Add(new IntermediateEtimingData(competitor));
		}

		writer.WriteRecords(records);
	}
}
