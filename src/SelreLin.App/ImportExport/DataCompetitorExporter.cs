/*
 * Two CSV exporters live here. DataCompetitorExporter writes every data competitor in the entity
 * layer, sorted by full name, through IntermediateDataCompetitor. ElittimingExporter writes
 * combined competitors that have a start time, in computed cross-country order, as headerless
 * comma-separated UTF-8.
 */
using CsvHelper;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.Types;
using System.Collections.Generic;
using System.Linq;

namespace SelreLin.App.ImportExport;

public class DataCompetitorExporter : ICsvExporter
{
	private EntityLayer entityLayer;
	private bool bodyMeasurements;

	public DataCompetitorExporter(EntityLayer entityLayer, bool bodyMeasurements)
	{
		this.entityLayer = entityLayer;
		this.bodyMeasurements = bodyMeasurements;
	}

	public void Export(CsvWriter writer)
	{
		var records = new List<IntermediateDataCompetitor>();

		foreach (var competitor in entityLayer.DataCompetitors.OrderBy(x => x.Fullname))
		{
			var record = new IntermediateDataCompetitor
			(
				competitor.Firstname,
				competitor.Lastname,
				competitor.Birthdate,
				competitor.Gender,
				competitor.Club,
				competitor.District,
				competitor.Team,
				competitor.Nation,
				competitor.Seed,
				competitor.FISCode,
				competitor.CombinedTag
			);
			// Measurements are copied into every record, whatever bodyMeasurements is; the flag
			// only reaches IntermediateDataCompetitor.Export in the last step.
			record.SetMeasurements
			(
				competitor.MeasHeight,
				competitor.MeasCrotch,
				competitor.MeasArm,
				competitor.MeasNeck,
				competitor.MeasFoot,
				competitor.MeasSkis,
				competitor.MeasTime,
				competitor.MeasComment,
				competitor.MeasuredBy
			);
			records.Add(record);
		}

		// All records are built first and written in one call, so the output keeps the full-name
		// order.
		IntermediateDataCompetitor.Export(writer, records, bodyMeasurements);
	}
}

public class ElittimingExporter : ICsvExporter
{
	private CompetitionState state;

	public ElittimingExporter(CompetitionState state)
	{
		this.state = state;
	}

	/// <summary>
	/// Defaults this exporter supplies, comma and UTF-8, instead of leaving them unset.
	/// </summary>
	public ValueDelimiter? DefaultDelimiter => ValueDelimiter.Comma;
	public System.Text.Encoding DefaultEncoding => System.Text.Encoding.UTF8;

	public void Configure(FileConfiguration configuration)
	{
		// The written file has data rows only; the Name attributes on the record type give no
		// header line here.
		configuration.HasHeaderRecord = false;
	}

	public void Export(CsvWriter writer)
	{
		var records = new List<IntermediateElittimingData>();

		// Competitors without a combined start time are left out; CcOrder from the compute context
		// sets the row order.
		var competitors = state.Competition.Competitors
			.Where(x => x.IsCombinedCompetitor && x.CombinedStartTime.HasValue)
			.OrderBy(x => state.Compute[x].CcOrder);

		// Rows are built from view models, so FindVm converts the ordered entities before each
		// IntermediateElittimingData is made.
		foreach (var competitor in competitors.FindVm<CompetitorVm>())
		{
			records.Add(new IntermediateElittimingData(competitor));
		}

		writer.WriteRecords(records);
	}
}
