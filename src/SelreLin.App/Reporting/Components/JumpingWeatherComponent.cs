/*
 * Builds a PDF conditions table with one row per round, showing the round name, its start-end
 * time, the weather text, air and snow temperature, humidity, and minimum, maximum and average
 * wind. Compose reads the rounds from the report arguments, throwing if they are missing. It then
 * works out from all rounds which optional values exist, and uses those flags to shape both the
 * column definitions and the cell text.
 */
using System;
using System.Globalization;
using System.Linq;
using SelreLin.App.Data.Entities;
using SelreLin.App.Reporting.Helpers;
using SelreLin.App.Properties;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SelreLin.Reporting;
using SelreLin.Localization.Properties;

namespace SelreLin.App.Reporting.Components;

internal class JumpingWeatherComponent : IComponent
{
    private readonly CompetitionReportContext _context;

    public JumpingWeatherComponent(CompetitionReportContext context)
    {
        _context = context;
    }

    public void Compose(IContainer container)
    {
        Round[] rounds = _context.Args.Rounds ?? throw new InvalidOperationException();

        // Each flag is true when at least one round has that value; it is passed to EnableIf for
        // the matching column.
        bool showAir = rounds.Any(x => x.AirTemp != null);
        bool showSnow = rounds.Any(x => x.SnowTemp != null);
        bool showHumidity = rounds.Any(x => x.Humidity != null);
        // Wind shows only if the application setting allows it and some round has at least one of
        // the three wind values.
        bool showWind = Settings.Default.EnableWind && rounds.Any(RoundHasWind);

        var b = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor);
        b.HeaderBackground = TableHelpers.DetailsBackgroundColor;

        // The localized caption is title-cased with invariant culture rules, whatever the report
        // language.
        var title = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(R.Conditions.Get());
        b.Title(c => c.Text(title).SemiBold().FontSize(9).FontColor(TableHelpers.DetailsHeaderColor));

        // There are nine columns, and the three wind columns are always defined, so each row below
        // must emit nine cells even when wind is hidden.
        b.Columns(columns =>
        {
            columns.Const(120); // Round name
            columns.Const(52); // Start-end
            columns.Relative(); // Weather
            columns.Const(33).EnableIf(showAir); // Air temperature
            columns.Const(33).EnableIf(showSnow); // Snow temperature
            columns.Const(33).EnableIf(showHumidity); // Humidity
            columns.Const(33); // Wind min
            columns.Const(33); // Wind max
            columns.Const(33); // Wind avg
        });

        b.HeaderTable(header =>
        {
            TextStyle headerStyle = TextStyle.Default.SemiBold().FontSize(8);
            TextStyle subHeaderStyle = TextStyle.Default.FontSize(7);

            header.DefaultTextStyle(headerStyle);
            header.Cell(R.Round.Get()).AlignLeft(3);
            header.Cell(R.StatisticsShort.Get()).AlignRight(3).BorderRight(0.5f);
            header.Cell(R.Weather.Get()).AlignLeft(6); // weather
            header.Cell(R.Air.Get()).AlignCenter(); // air
            header.Cell(R.Snow.Get()).AlignCenter(); // snow
            header.Cell(R.Humidity.Get()).AlignCenter(); // humidity
            // When wind is hidden, the spanning header and its sub-captions become empty strings
            // so that the cell count stays the same.
            header.Span(3).Cell(showWind ? R.Wind.Get() + " [m/s]" : "").AlignCenter(); // wind

            header.DefaultTextStyle(subHeaderStyle);
            // The sub-header row leaves the round and weather columns empty and repeats only the
            // start-end column's right border.
            header.Skip();
            header.Cell().BorderRight(0.5f);
            header.Skip();
            header.Cell("[°C]").AlignCenter().SemiBold(); // air
            header.Cell("[°C]").AlignCenter().SemiBold(); // snow
            header.Cell("[%]").AlignCenter().SemiBold(); // humdity
            header.Cell(showWind ? R.Min.Get() : "").AlignCenter(); // wind min
            header.Cell(showWind ? R.Max.Get() : "").AlignCenter(); // wind max
            header.Cell(showWind ? R.Average.Get() : "").AlignCenter(); // wind avg
        });

        // Every content cell gets a top border, because each round takes exactly one row.
        static CellBuilder stylizeCell(CellBuilder c)
        {
            return c.MinHeight(13).BorderTop(0.5f);
        }

        b.ContentTable(content =>
        {
            content.DefaultTextStyle(TextStyle.Default.FontSize(8));

            foreach (var round in rounds)
            {
                stylizeCell(content.Cell(round.Name).AlignLeft(3));
                stylizeCell(content.Cell(DataHelpers.FormatRoundStartEndTime(round)).AlignRight(3).BorderRight(0.5f));
                stylizeCell(content.Cell(round.Weather).AlignLeft(6).BorderRight(0.5f));

                // The "0.#" format drops a zero fraction and keeps one decimal place, so 5.0
                // prints as "5" and -2.4 as "-2.4"; a null value prints as empty text.
                stylizeCell(content.Cell($"{round.AirTemp:0.#}").AlignCenter());
                stylizeCell(content.Cell($"{round.SnowTemp:0.#}").AlignCenter());
                stylizeCell(content.Cell($"{round.Humidity:0.#}").AlignCenter());

                // F2 always prints two decimal places, so 1.5 becomes "1.50".
                stylizeCell(content.Cell(showWind ? $"{round.WindMin:F2}" : "").AlignCenter().BorderLeft(0.5f)); // min
                stylizeCell(content.Cell(showWind ? $"{round.WindMax:F2}" : "").AlignCenter()); // max
                stylizeCell(content.Cell(showWind ? $"{round.WindAvg:F2}" : "").AlignCenter()); // avg
            }
        });

        container.Component(b);
    }

    /// <summary>
    /// A round counts as having wind if any one of its minimum, maximum or average is set.
    /// </summary>
    private bool RoundHasWind(Round round)
    {
        return round.WindMin != null || round.WindMax != null || round.WindAvg != null;
    }
}
