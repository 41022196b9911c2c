/*
 * Renders a one-row statistics table for a class's combined competitors. The row shows the
 * competition's weather and snow conditions, followed by total, finished and non-starter counts,
 * each paired with its number of distinct nations. Either public constructor flattens an
 * individual or a team class into one competitor list, which Compose reads when QuestPDF lays out
 * the component. Compose declares the columns, a two-row header and the content row in the same
 * left-to-right order.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SelreLin.Reporting;
using SelreLin.Core.Data;
using System.Linq;
using SelreLin.Localization;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting.Components;

internal class CcStatisticsComponent : IComponent {
	private readonly CompetitionReportContext _context;
	private readonly List<Data.Entities.Competitor> _classCompetitors;

	public CcStatisticsComponent(CompetitionReportContext context, Data.Entities.Class cls) : this(context, cls.CombinedCompetitors.ToList()) { }

	public CcStatisticsComponent(CompetitionReportContext context, Data.Entities.TeamClass cls) : this(context, cls.CombinedCompetitors.ToList()) { }

	/// <summary>
	/// Both public constructors call ToList on CombinedCompetitors, so Compose counts the list as
	/// it was at construction.
	/// </summary>
	private CcStatisticsComponent(CompetitionReportContext context, List<Data.Entities.Competitor> classCompetitors) {
		_context = context;
		_classCompetitors = classCompetitors;
	}

	public void Compose(IContainer container) {
		var competition = _context.Args.Competition;
		var showAir = competition.AirTemp != null;
		var showSnow = competition.SnowTemp != null;
		var showHumidity = competition.Humidity != null;
		var table = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor, false);
		table.HeaderBackground = TableHelpers.DetailsBackgroundColor;
		var title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(R.StatisticsTitle.Get());
		table.Title(c => {
			c.Text(title).Style(TextStyle.Default.FontSize(9).FontColor(TableHelpers.DetailsHeaderColor).SemiBold());
		});
		// Two flexible text columns come first. The three fixed 33-point weather columns are
		// enabled only when the competition has that value, and the three count columns follow.
		table.Columns(columns => {
			columns.Relative(1);
			columns.Relative(1);
			columns.Const(33).EnableIf(showAir);
			columns.Const(33).EnableIf(showSnow);
			columns.Const(33).EnableIf(showHumidity);
			columns.Const(33);
			columns.Const(33);
			columns.Const(33);
		});
		table.HeaderTable(header => {
			header.DefaultTextStyle(TextStyle.Default.FontSize(8).SemiBold());
			header.Cell(R.Weather.Get()).AlignLeft(6);
			header.Cell(R.SnowConditions.Get()).AlignLeft(6);
			header.Cell(R.Temp.Get()).AlignCenter();
			header.Cell(R.Snow.Get()).AlignCenter();
			header.Cell(R.Humidity.Get()).AlignCenter();
			// The Nation heading spans the three count columns. The second header row skips the
			// two text columns and puts a unit or count label under each heading.
			header.Span(3).Cell(R.Nation.Get()).AlignCenter();

			header.DefaultTextStyle(TextStyle.Default.FontSize(7));
			header.Span(2).Skip();
			header.Cell("[°C]").AlignCenter().SemiBold();
			header.Cell("[°C]").AlignCenter().SemiBold();
			header.Cell("[%]").AlignCenter().SemiBold();
			header.Cell(R.Total.Get()).AlignCenter();
			header.Cell(R.Finished.Get()).AlignCenter();
			header.Cell(R.DNS.Get()).AlignCenter();
		});
		table.ContentTable(content => {
			content.DefaultTextStyle(TextStyle.Default.FontSize(8));
			// The total includes everyone, so non-starters appear in both the total and the DNS
			// column.
			var (totalStarted, totalNation) = CountNations(_classCompetitors);
			var runners = _classCompetitors.Where(x => !x.CombinedStatus.IsDnsNps()).ToList();
			var (dnsCount, dnsNations) = CountNations(_classCompetitors.Where(x => x.CombinedStatus.IsDnsNps()).ToList());
			var (started, nations) = CountNations(runners);
			// A competitor with a combined flag is never a finisher. With teams enabled, the
			// team's computed finish time decides, so every member of a finished jumping team
			// counts and a competitor whose team lookup yields null does not.
			var finishers = _classCompetitors.Where(x => {
				if (x.HasCombinedFlag()) { return false; }
				if (!competition.EnableTeams) { return x.CombinedFinishTime != null; }

				var computeTeam = _context.Compute.GetNull(x.JumpingTeam);
				return computeTeam?.FinishTime != null;
			}).ToList();
			var (finished, finishedNations) = CountNations(finishers);

			static CellBuilder Cell(CellBuilder c) => c.MinHeight(13).BorderTop(0.5f);

			Cell(content.Cell(competition.Weather).AlignLeft(6).BorderRight(0.5f));
			Cell(content.Cell(competition.SnowConditions).AlignLeft(6).BorderRight(0.5f));
			// The 0.# format drops a zero decimal, so -3.0 prints as -3 and 1.26 as 1.3. A null
			// value interpolates as an empty cell.
			Cell(content.Cell($"{competition.AirTemp:0.#}").AlignCenter());
			Cell(content.Cell($"{competition.SnowTemp:0.#}").AlignCenter());
			Cell(content.Cell($"{competition.Humidity:0.#}").AlignCenter());
			Cell(content.Cell($"{totalStarted}/{totalNation}").AlignCenter()).BorderLeft(0.5f);
			Cell(content.Cell($"{finished}/{finishedNations}").AlignCenter());
			Cell(content.Cell($"{dnsCount}/{dnsNations}").AlignCenter());
		});
		container.Component(table);
	}

	/// <summary>
	/// A missing DataCompetitor or nation forms one shared group. For example, nations A, A and
	/// null give (3, 2), and an empty list gives (0, 0).
	/// </summary>
	private (int Count, int Nations) CountNations(List<Data.Entities.Competitor> competitors) {
		var nations = competitors.DistinctBy(x => x.DataCompetitor?.Nation).Count();
		return (competitors.Count, nations);
	}
}
