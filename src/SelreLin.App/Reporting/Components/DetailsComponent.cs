/*
 * Renders a compact PDF details block: a header row, then framed lists of label/value pairs for
 * the jury, plus either the judges and hill data or the course data. The constructor that was
 * called decides the layout. The one-argument form gives the three-column jumping layout, and the
 * course overload switches to two columns. Compose builds the outer table, each Get*Values method
 * gathers label/value entries, and ComposeList turns each list into a deferred action. That action
 * draws the list as a nested table when column definitions are passed, or as a column of rows
 * otherwise.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Components;

public class DetailsComponent(HillInfo hillInfo) : IComponent
{
    private HillInfo _hillInfo = hillInfo;
    /// <summary>
    /// Taken from the hill info at construction; only its ActualDistanceGates flag is read, to pick
    /// how the gate factor is shown.
    /// </summary>
    private readonly Competition _competition = hillInfo.Competition;
    /// <summary>
    /// Set only by the course overload; with the one-argument constructor it stays null and
    /// _crossCountry stays false.
    /// </summary>
    private readonly CourseInfo? _courseInfo;
    private readonly bool _crossCountry;

    /// <summary>
    /// One label/value line of a list; Bold makes only the value semibold, while the label is
    /// always semibold.
    /// </summary>
    private class ListEntry(string value1, string value2, bool bold = false)
    {
        public string Value1 { get; } = value1;
        public string Value2 { get; } = value2;
        public bool Bold { get; } = bold;
    }

    /// <summary>
    /// Chains to the primary constructor so the hill info and competition are set before the course
    /// is stored.
    /// </summary>
    public DetailsComponent(HillInfo hillInfo, CourseInfo courseInfo)
        : this(hillInfo)
    {
        _courseInfo = courseInfo;
        _crossCountry = true;
    }

    public void Compose(IContainer container)
    {
        var tableStyle = TextStyle.Default.FontSize(8);
        var headerStyle = TextStyle.Default.FontSize(9).SemiBold().FontColor(TableHelpers.DetailsHeaderColor);

        // Each list cell gets the shaded background, a half-point border and padding, which frames
        // the lists as boxes under their headers.
        Func<IContainer, IContainer> listFormatter = c =>
        {
            return c.Background(TableHelpers.DetailsBackgroundColor).Border(.5f).PaddingHorizontal(4).PaddingBottom(2);
        };
        Func<IContainer, IContainer> leftFormatter = c => c;
        Func<IContainer, IContainer> rightFormatter = c => c.AlignRight();

        // ShowEntire keeps the whole block on one page instead of letting it split across a page
        // break.
        container.DefaultTextStyle(tableStyle).ShowEntire().Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Two equal columns hold jury and course; otherwise jury and judges share space
                // 10:7 and the hill data gets a fixed 150-point column.
                if (_crossCountry)
                {
                    columns.RelativeColumn();
                    columns.RelativeColumn();
                }
                else
                {
                    columns.RelativeColumn(10);
                    columns.RelativeColumn(7);
                    columns.ConstantColumn(150);
                }
            });

            // The table fills cells left to right, so the number and order of header cells must
            // match the column definitions and the content cells below.
            table.Cell().PaddingLeft(4).PaddingBottom(1).Text(R.SC_JuryUp.Get()).Style(headerStyle);
            if (_crossCountry)
            {
                table.Cell().PaddingLeft(4).PaddingBottom(1).Text(R.Common_Course.Get()).Style(headerStyle);
            }
            else
            {
                table.Cell().PaddingLeft(4).PaddingBottom(1).Text(R.Common_JudgeGroup.Get()).Style(headerStyle);
                table.Cell().PaddingLeft(4).PaddingBottom(1).Text(R.Common_Hill.Get()).Style(headerStyle);
            }

            // showEmpty is true, so all seven jury rows print even when no person is set; passing
            // columns makes ComposeList use a nested 6:10 table.
            table.Cell().Element(listFormatter).Element(ComposeList(true, GetJuryValues(),
                leftFormatter, leftFormatter,
                columns =>
                {
                    columns.RelativeColumn(6);
                    columns.RelativeColumn(10);
                }));

            if (_crossCountry)
            {
                table.Cell().Element(listFormatter).Element(ComposeList(false, GetCourseDataValues(),
                    leftFormatter, rightFormatter));
            }
            else
            {
                // Judge letters sit in a narrow 10-point column; judges with no name are dropped
                // because showEmpty is false.
                table.Cell().Element(listFormatter).Element(ComposeList(false, GetJudgeValues(),
                    leftFormatter, leftFormatter,
                    columns =>
                    {
                        columns.ConstantColumn(10);
                        columns.RelativeColumn();
                    }));

                // No column definitions are passed, so each entry becomes a row with an auto-width
                // label and a right-aligned value.
                table.Cell().Element(listFormatter).Element(ComposeList(false, GetHillDataValues(),
                    leftFormatter, rightFormatter));
            }
        });
    }

    /// <summary>
    /// Always returns seven entries, with a missing person turned into an empty string so the value
    /// cell stays blank.
    /// </summary>
    private List<ListEntry> GetJuryValues()
    {
        return new List<ListEntry>
        {
            new(_hillInfo.Designation1, _hillInfo.Person1 ?? ""),
            new(_hillInfo.Designation2, _hillInfo.Person2 ?? ""),
            new(_hillInfo.Designation3, _hillInfo.Person3 ?? ""),
            new(_hillInfo.Designation4, _hillInfo.Person4 ?? ""),
            new(_hillInfo.Designation5, _hillInfo.Person5 ?? ""),
            new(_hillInfo.Designation6, _hillInfo.Person6 ?? ""),
            new(_hillInfo.Designation7, _hillInfo.Person7 ?? ""),
        };
    }

    private List<ListEntry> GetJudgeValues()
    {
        return new List<ListEntry>
        {
            new("A", _hillInfo.JudgeA ?? ""),
            new("B", _hillInfo.JudgeB ?? ""),
            new("C", _hillInfo.JudgeC ?? ""),
            new("D", _hillInfo.JudgeD ?? ""),
            new("E", _hillInfo.JudgeE ?? ""),
        };
    }
    /// <summary>
    /// The row order depends on the EnableWind setting. With wind on, the rows are name, K/HS, jury
    /// distance, record, meter value, gate and wind. With wind off, they are name, HS, jury
    /// distance, K point, meter value, gate and record.
    /// </summary>
    private List<ListEntry> GetHillDataValues()
    {
        var enableWind = Properties.Settings.Default.EnableWind;
        var hill = _hillInfo.Hill;
        var result = new List<ListEntry>();

        result.Add(new(R.Common_HillName.Get(), hill.Name));
        if (enableWind)
        {
            result.Add(new(R.SC_KPoint.Get() + " / " + R.Common_HillSize.Get(), $"{hill.KPoint} m / {hill.HillSize} m"));
        }
        else
        {
            result.Add(new(R.Common_HillSize.Get(), $"{hill.HillSize} m"));
        }

        if (hill.JuryDistance != null)
        {
            // The jury distance is the only entry passed with Bold set.
            result.Add(new(R.SC_JG.Get(), $"{hill.JuryDistance:0.#} m", true));
        }

        if (!enableWind)
        {
            result.Add(new(R.SC_KPoint.Get(), $"{hill.KPoint} m"));
        }
        else if (hill.HillRecord != null)
        {
            result.Add(new(R.Common_Record.Get(), $"{hill.HillRecord:0.#} m"));
        }

        result.Add(new(R.Common_MeterValue.Get(), $"{hill.MeterValue:F1} p/m"));

        // With actual distance gates the gate factor is shown per meter from GateDistanceFactor;
        // otherwise GateFactor is shown in points. If the chosen factor is null, no gate row
        // appears.
        if (_competition.ActualDistanceGates)
        {
            if (hill.GateDistanceFactor != null)
            {
                result.Add(new(R.Common_Gate.Get(), $"{hill.GateDistanceFactor:0.0#} p/m"));
            }
        }
        else if (hill.GateFactor != null)
        {
            result.Add(new(R.Common_Gate.Get(), $"{hill.GateFactor:0.0#} p"));
        }

        if (enableWind)
        {
            // The row appears if either factor is set; a null factor formats as empty, giving for
            // example "0.50/" when only head wind is set.
            if (hill.HeadFactor != null || hill.TailFactor != null)
            {
                result.Add(new(R.Common_Wind.Get() + " (head/tail)", $"{hill.HeadFactor:F2}/{hill.TailFactor:F2}"));
            }
        }
        else if (hill.HillRecord != null)
        {
            result.Add(new(R.Common_Record.Get(), $"{hill.HillRecord:0.#} m"));
        }

        return result;
    }

    private List<ListEntry> GetCourseDataValues()
    {
        var metersPerKilometer = 1000;
        var result = new List<ListEntry>();
        // Without course info the list is empty and the course box has no rows.
        if (_courseInfo == null)
        {
            return result;
        }

        decimal? distance = _courseInfo.Course?.Distance;
        // Falls back to the per-lap distance. For example, a total of 10 over 4 laps gives 2.5.
        // The NumLaps > 0 check avoids dividing by zero and is false when NumLaps is null.
        if (distance == null && _courseInfo.NumLaps > 0)
        {
            distance = _courseInfo.TotalDistance / _courseInfo.NumLaps;
        }

        if (!string.IsNullOrEmpty(_courseInfo.Course?.Name))
        {
            result.Add(new ListEntry(R.Common_Name.Get(), _courseInfo.Course.Name));
        }

        if (distance != null)
        {
            // The distance is multiplied by 1000 and printed without decimals, so 2.5 becomes
            // "2500 m".
            result.Add(new(R.SC_Distance.Get(), $"{distance * metersPerKilometer:0} m"));
        }
        if (_courseInfo.NumLaps > 0)
        {
            result.Add(new(R.SC_Laps.Get(), $"{_courseInfo.NumLaps}"));
        }
        if (_courseInfo.PointFactor != null)
        {
            result.Add(new(R.Common_PointFactor.Get(), $"{_courseInfo.PointFactor:0.##} p/m"));
        }

        if (_courseInfo.Course?.HeightDiff != null)
        {
            result.Add(new(R.SC_HeightDiff.Get(), $"{_courseInfo.Course?.HeightDiff:0.#} m"));
        }
        if (_courseInfo.Course?.MaximumClimb != null)
        {
            result.Add(new(R.SC_MaximumClimb.Get(), $"{_courseInfo.Course?.MaximumClimb:0.#} m"));
        }
        if (_courseInfo.Course?.TotalClimb != null)
        {
            // Climb per lap is scaled by the lap count, with null laps counted as one; 120 over 3
            // laps prints "360 m".
            result.Add(new(R.SC_Climb.Get(), $"{_courseInfo.Course?.TotalClimb * (_courseInfo.NumLaps ?? 1):0.#} m"));
        }
        return result;
    }

    /// <summary>
    /// Returns an action that QuestPDF runs later when the cell is drawn. formatter1 styles the
    /// label and formatter2 the value. When showEmpty is false, entries with a null or empty Value2
    /// are skipped.
    /// </summary>
    private static Action<IContainer> ComposeList(bool showEmpty, List<ListEntry> values,
        Func<IContainer, IContainer> formatter1, Func<IContainer, IContainer> formatter2,
        Action<TableColumnsDefinitionDescriptor>? columnsHandler = null)
    {
        return container =>
        {
            if (columnsHandler != null)
            {
                container.Table(table =>
                {
                    table.ColumnsDefinition(columnsHandler);

                    foreach (var entry in values)
                    {
                        if (showEmpty == false && string.IsNullOrEmpty(entry.Value2))
                        {
                            continue;
                        }
                        table.Cell().Element(formatter1).Text(entry.Value1).SemiBold();
                        var cell = table.Cell().PaddingLeft(4).Element(formatter2).Text(entry.Value2);
                        if (entry.Bold)
                        {
                            cell.SemiBold();
                        }
                    }
                });
            }
            else
            {
                // Used when no column definitions are given: each entry becomes a row whose label
                // takes its natural width and whose value fills the rest.
                container.Column(column =>
                {
                    foreach (var entry in values)
                    {
                        if (showEmpty == false && string.IsNullOrEmpty(entry.Value2))
                        {
                            continue;
                        }

                        column.Item().Row(row =>
                        {
                            row.AutoItem().Element(formatter1).Text(entry.Value1).SemiBold();
                            var textBlock = row.RelativeItem().PaddingLeft(4).Element(formatter2).Text(entry.Value2);
                            if (entry.Bold)
                            {
                                textBlock.SemiBold();
                            }
                        });
                    }
                });
            }
        };
    }
}
