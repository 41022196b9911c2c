/*
 * Builds the PDF lap-results report, one table for each class and heat. Compose passes the
 * context's laps to a grouping helper, which calls back once per class and heat group. Each
 * group's table comes from CreateTable and is added as a column item. A table has a two-row
 * header, one row per lap ordered by lap rank and then by the competitor's time rank, and a footer
 * with the group's lap count.
 */
using SelreLin.App.Reporting.Components;
using SelreLin.App.Reporting.Helpers;
using SelreLin.Localization.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SelreLin.App.Reporting.Reports;

internal class KombiLapResultsReport: CompetitionReportBase
{
	public KombiLapResultsReport(CompetitionReportContext context)
		: base( context ) {}

	public override void Compose(IContainer container)
	{
		DataHelpers.LapClassHeatGroupingColumn(
			Context.GetLaps(),
			container,
			(
				column,
				cls,
				heat,
				laps
			) => column.Item().Component( CreateTable( cls, heat, laps.ToList() ) ) );
	}

	private TableBuilder CreateTable(
		Data.Entities.Class cls,
		int heat,
		List<Computation.Entities.LapComputed> laps
	)
	{
		// Time and Behind columns appear only when lap timing is enabled for the competition. The
		// Team column is dropped when the HideTeams setting is on.
		var showTimes = Args.Competition.EnableLapTiming;
		var showTeam = !Properties.Settings.Default.HideTeams;
		var table = TableHelpers.CreateTableBuilder( TableHelpers.HeaderColor );
		table.ShowEntireContent = true;

		table.Title( title =>
		{
			title.Text( DataHelpers.ConvertToTitle( cls, heat ) );
		} );

		table.Columns( columns =>
		{
			columns.Const(TableHelpers.RankWidth); //Rank
			columns.Const(TableHelpers.CcBibWidth); //Bib
			columns.Const(TableHelpers.QualifiedMarkWidth); //Lap Q
			columns.Relative( 4 ).MinWidth( 150 );
			columns.Relative( 3 ).MinWidth( 150 ).Priority( 2 );
			columns.Relative( 3 ).MinWidth( 100 ).Priority( 1 ).EnableIf( showTeam );
			columns.Const(TableHelpers.CcTimeWidth).EnableIf( showTimes ); //Time
			columns.Const(TableHelpers.CcTimeWidth).EnableIf( showTimes ); //Behind
		} );

		// The second header row's slots (3 skipped, last name, country, skipped team, a 2-wide
		// bordered cell) add up to the same eight columns as the first row, so each label sits
		// under the matching column.
		table.HeaderTable( header =>
		{
			header.DefaultTextStyle( TableHelpers.TopHeaderStyle );
			header.Cell( R.Rank.Get() ).AlignCenter();
			header.Cell( R.Competitor_Bib.Get() ).AlignCenter();
			header.Skip();
			header.Cell( R.FirstName.Get() );
			CellHelpers.DistrictOrNationHeader( Context, header );
			header.Cell( R.Team.Get() );
			header.Cell( R.Time.Get() ).AlignCenter().BorderLeft( 0.5f ).SemiBold();
			header.Cell( R.Behind.Get() ).AlignCenter().SemiBold();

			header.DefaultTextStyle( TableHelpers.BottomHeaderStyle );
			header.Span( 3 ).Skip();
			header.Cell( R.LastName.Get() );
			header.Cell( R.Country.Get() );
			header.Skip();
			header.Span( 2 ).Cell().BorderLeft( 0.5f );
		} );

		// Laps with equal lap rank are ordered by the competitor's time rank, looked up in the
		// shared Compute results.
		var sortedLaps = laps
		                 .OrderByNullLast( x => x.Rank )
		                 .ThenByNullLast( x => Context.Compute[x.Model.Competitor].CcTimeRank );

		foreach (var lap in sortedLaps)
		{
			var athlete = lap.Model.Competitor;
			var dataCompetitor = athlete.DataCompetitor;

			// Cells are added in column order, one content row per lap. Values such as rank, team,
			// run time and time behind can be null, and dataCompetitor itself may be null.
			table.ContentTable( content =>
			{
				content.Cell( lap.Rank ).AlignCenter().BorderRight( 0.5f ).SemiBold();
				content.Cell( lap.Model.Bib ).AlignCenter();
				CellHelpers.LapQualifiedNextMark( content, lap );
				CellHelpers.NameClub( content, dataCompetitor, null, null );
				CellHelpers.DistrictOrNationBirthdate( Context, content, dataCompetitor );
				content.Cell( dataCompetitor?.Team );
				content.Cell( lap.RunTime?.ToShortString() ).AlignCenter().BorderLeft( 0.5f );
				content.Cell( lap.TimeBehind?.ToShortString() ).AlignCenter();
			} );
		}

		// The count is every lap in the group, ranked or not.
		table.Footer( new AthleteCountComponent( laps.Count ) );

		return table;
	}
}
