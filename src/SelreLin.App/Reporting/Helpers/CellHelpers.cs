/*
 * Builds the individual table cells, column layouts and titles for competitor report tables
 * rendered with QuestPDF. Most methods take a `TableEntryBuilder`, append one styled cell and
 * return its `CellBuilder` so callers can add borders or alignment. `JumpColumns`,
 * `JumpHeadersTop`, `JumpHeadersBottom` and `JumpCells` work as a set: the first declares the
 * jump-detail column widths and which are enabled, the next two write the two header rows, and the
 * last fills one competitor row. Several cells read the report's `ShowNation` option from
 * `CompetitionReportContext` to choose between district and nation data.
 */
namespace SelreLin.App.Reporting.Helpers;

using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

using static Localization.Properties.R;

internal static class CellHelpers
{
    /// <summary>
    /// Extension form that takes the display bib from the competitor and forwards to the string
    /// overload, so both produce the same centred semi-bold cell.
    /// </summary>
    public static CellBuilder Bib(this TableEntryBuilder entryBuilder, Competitor competitor)
    {
        return Bib(entryBuilder, competitor.DisplayBib);
    }

    public static CellBuilder Bib(TableEntryBuilder entryBuilder, string bib)
    {
        return entryBuilder.Cell(bib).AlignCenter().SemiBold();
    }

    /// <summary>
    /// Seed and FIS code come from the optional `DataCompetitor`, so the cell receives null when
    /// that record is absent.
    /// </summary>
    public static CellBuilder Seed(TableEntryBuilder entryBuilder, Competitor competitor)
    {
        return entryBuilder.Cell(competitor.DataCompetitor?.Seed).AlignCenter().FontSize(8);
    }

    public static CellBuilder FisCode(TableEntryBuilder entryBuilder, Competitor competitor)
    {
        return entryBuilder.Cell(competitor.DataCompetitor?.FISCode).AlignCenter().FontSize(8);
    }

    /// <summary>
    /// Writes "K" for a combined competitor and an empty string otherwise, so the column keeps one
    /// cell per row either way.
    /// </summary>
    public static CellBuilder CcMark(TableEntryBuilder entryBuilder, Competitor competitor)
    {
        var mark = competitor.IsCombinedCompetitor ? "K" : "";
        return entryBuilder.Cell(mark).AlignCenter().FontSize(8);
    }

    /// <summary>
    /// A null lap or a lap whose `QualifiedNext` is false or null gives an empty cell; only an
    /// explicit true gives "Q".
    /// </summary>
    public static CellBuilder LapQualifiedNextMark(TableEntryBuilder entryBuilder, LapComputed lap)
    {
        var mark = lap?.QualifiedNext == true ? "Q" : "";
        return entryBuilder.Cell(mark).AlignCenter().FontSize(8);
    }

    public static CellBuilder CcBib(TableEntryBuilder entryBuilder, Competitor competitor)
    {
        return entryBuilder.Cell(competitor.CombinedDisplayBib).AlignCenter().SemiBold();
    }

    /// <summary>
    /// Same combined bib as `CcBib`, but at font size 8 instead of semi-bold, for use where the bib
    /// is secondary information.
    /// </summary>
    public static CellBuilder CcBibSmall(this TableEntryBuilder entryBuilder, Competitor competitor)
    {
        return entryBuilder.Cell(competitor.CombinedDisplayBib).AlignCenter().FontSize(8);
    }

    /// <summary>
    /// Chooses between a two-line cell, a one-line cell or an empty cell depending on which
    /// combined tags are present.
    /// </summary>
    public static CellBuilder CcTag(TableEntryBuilder entryBuilder, Competitor competitor)
    {
        var tag1 = competitor.ActualCombinedTag;
        var tag2 = competitor.CombinedTagSecondary;

        var hasTag = !string.IsNullOrEmpty(tag1);
        // The secondary tag counts only when the competition enables secondary tags; otherwise a
        // non-empty secondary tag is ignored.
        var hasSecondaryTag = !string.IsNullOrEmpty(tag2) && competitor.Competition.EnableSecondaryTags;

        // With both tags present they are stacked vertically in one cell, primary on top, each at
        // font size 7.
        if (hasTag && hasSecondaryTag)
        {
            return TableHelpers.VerticalList(entryBuilder,
                _ => _.AlignCenter().Text(tag1).FontSize(7),
                _ => _.AlignCenter().Text(tag2).FontSize(7));
        }

        if (hasTag)
            return entryBuilder.Cell(tag1).AlignCenter().FontSize(7);

        if (hasSecondaryTag)
            return entryBuilder.Cell(tag2).AlignCenter().FontSize(7);

        // No usable tag still appends an empty cell so the row keeps its column count.
        return entryBuilder.Cell();
    }

    /// <summary>
    /// The warning text appears only when `licenseOption` is on and the competitor counts as
    /// missing a license; otherwise the cell is empty but still written.
    /// </summary>
    public static CellBuilder LicenseWarning(this TableEntryBuilder entryBuilder, Competitor competitor, bool licenseOption, bool licenseAgeOption)
    {
        var showWarning = licenseOption && IsMissingLicense(competitor, licenseAgeOption);

        return entryBuilder
            .Cell(showWarning ? License.Get() : "")
            .AlignRight(4);
    }

    /// <summary>
    /// Decides whether a competitor without a license should be flagged, taking the competitor's
    /// age into account unless `licenseAgeOption` is set.
    /// </summary>
    private static bool IsMissingLicense(Competitor competitor, bool licenseAgeOption)
    {
        if (competitor.HasLicense)
            return false;

        // With `licenseAgeOption` set, every unlicensed competitor is flagged regardless of age.
        if (licenseAgeOption)
            return true;

        if (competitor.DataCompetitor?.Birthdate != null)
        {
            // Age is computed at the competition's start time, not at the current date.
            int? age = competitor.DataCompetitor?.Birthdate.GetAge(competitor.Competition.StartTime);
            var minAge = CompetitionOptions.Instance.MinimumLicenseAge;
            // Lifted comparisons with a null operand are false, so a missing age or minimum age
            // means no warning. Example: minimum 12, age 11 gives false; age 14 gives true.
            return age >= minAge && age != null && minAge != null;
        }

        // An unlicensed competitor with no birthdate on record is flagged.
        return true;
    }

    /// <summary>
    /// Stacks full name over club; the optional styles override the table helpers' default top and
    /// bottom header styles.
    /// </summary>
    public static CellBuilder NameClub(this TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor, TextStyle topStyle = null, TextStyle bottomStyle = null)
    {
        return TableHelpers.VerticalList(entryBuilder,
            _ => _.Text(dataCompetitor?.Fullname).Style(topStyle ?? TableHelpers.TopHeaderStyle),
            _ => _.Text(dataCompetitor?.Club).Style(bottomStyle ?? TableHelpers.BottomHeaderStyle));
    }

    /// <summary>
    /// Same two-line layout as `NameClub`, but with the team instead of the club on the second line
    /// and no style overrides.
    /// </summary>
    public static CellBuilder NameTeam(this TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor)
    {
        return TableHelpers.VerticalList(entryBuilder,
            _ => _.Text(dataCompetitor?.Fullname).Style(TableHelpers.TopHeaderStyle),
            _ => _.Text(dataCompetitor?.Team).Style(TableHelpers.BottomHeaderStyle));
    }

    /// <summary>
    /// Shows the nation when the report's `ShowNation` option is set, and the district when it is
    /// false or unset.
    /// </summary>
    public static CellBuilder DistrictOrNation(CompetitionReportContext context, TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor)
    {
        var showNation = context.Args.GetOption(ReportOption.ShowNation).GetValueOrDefault();
        return entryBuilder.Cell(!showNation ? dataCompetitor?.District : dataCompetitor?.Nation);
    }

    /// <summary>
    /// Always uses the district, without consulting any report option.
    /// </summary>
    public static CellBuilder DistrictBirthdate(TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor)
    {
        return DistrictOrNationBirthdate(entryBuilder, dataCompetitor, false);
    }

    public static CellBuilder DistrictOrNationBirthdate(CompetitionReportContext context, TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor)
    {
        var showNation = context.Args.GetOption(ReportOption.ShowNation).GetValueOrDefault();
        return DistrictOrNationBirthdate(entryBuilder, dataCompetitor, showNation);
    }

    /// <summary>
    /// Shared body of the district/nation and birthdate cells: the top line is district or nation,
    /// the bottom line the birthdate string.
    /// </summary>
    private static CellBuilder DistrictOrNationBirthdate(TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor, bool showNation)
    {
        var text = !showNation ? dataCompetitor?.District : dataCompetitor?.Nation;
        var birthdate = GetBirthdateString(dataCompetitor);
        return TableHelpers.VerticalList(entryBuilder,
            _ => _.Text(text).Style(TableHelpers.TopHeaderStyle),
            _ => _.Text(birthdate).Style(TableHelpers.BottomHeaderStyle));
    }

    /// <summary>
    /// Passes false for `showNation`, so this variant shows the district whatever the context's
    /// options are.
    /// </summary>
    public static CellBuilder DistrictBirthdateRight(CompetitionReportContext context, TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor, TextStyle topStyle = null, TextStyle bottomStyle = null)
    {
        return DistrictOrNationBirthdateRight(entryBuilder, dataCompetitor, false, topStyle, bottomStyle);
    }

    public static CellBuilder DistrictOrNationBirthdateRight(CompetitionReportContext context, TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor, TextStyle topStyle = null, TextStyle bottomStyle = null)
    {
        var showNation = context.Args.GetOption(ReportOption.ShowNation).GetValueOrDefault();
        return DistrictOrNationBirthdateRight(entryBuilder, dataCompetitor, showNation, topStyle, bottomStyle);
    }

    /// <summary>
    /// Right-aligned variant of the district/nation and birthdate cell, with the top line truncated
    /// through `TableHelpers.Truncate` with a length of 3.
    /// </summary>
    private static CellBuilder DistrictOrNationBirthdateRight(TableEntryBuilder entryBuilder, DataCompetitor dataCompetitor, bool showNation, TextStyle topStyle = null, TextStyle bottomStyle = null)
    {
        var text = !showNation ? dataCompetitor?.District : dataCompetitor?.Nation;
        var birthdate = GetBirthdateString(dataCompetitor);

        return entryBuilder
            .Cell(c => c.AlignMiddle().ExtendHorizontal().Column(column =>
            {
                // A padding of 1 keeps the right-aligned text off the cell's right border.
                column.Item().AlignRight().PaddingRight(1)
                    .Text(TableHelpers.Truncate(text, 3))
                    .Style(topStyle ?? TableHelpers.TopHeaderStyle);

                column.Item().AlignRight().PaddingRight(1)
                    .Text(birthdate)
                    .Style(bottomStyle ?? TableHelpers.BottomHeaderStyle);
            }))
            .AlignRight();
    }

    /// <summary>
    /// Shows the competitor's jump flag instead of `value` only when exactly one round is selected;
    /// a null or multi-round selection leaves `round` null, so `value` is shown.
    /// </summary>
    public static CellBuilder ValueOrSingleLastJumpFlag(CompetitionReportContext context, TableEntryBuilder entryBuilder, Competitor competitor, object value, bool bold = false)
    {
        var round = context.Args.Rounds?.Length == 1 ? context.Args.LastRound : null;
        // Takes the first jump belonging to the report's last round; a competitor with no such
        // jump gets null and therefore `value`.
        var jump = round == null ? null : competitor.Jumps.FirstOrDefault(x => x.Round == round);

        return ValueOrJumpFlag(entryBuilder, jump, value, bold);
    }

    /// <summary>
    /// A flagged jump replaces the value with the jump status's flag string, semi-bold only when
    /// `bold` is set; a null jump shows the value.
    /// </summary>
    public static CellBuilder ValueOrJumpFlag(TableEntryBuilder entryBuilder, Jump jump, object value, bool bold = false)
    {
        if (jump?.HasFlag() == true)
        {
            var cell = entryBuilder.Cell(jump.Status.ToFlagString());
            return !bold ? cell : cell.SemiBold();
        }

        return entryBuilder.Cell(value);
    }

    /// <summary>
    /// Like `ValueOrJumpFlag`, but checks the competitor's combined status and always centres the
    /// cell.
    /// </summary>
    public static CellBuilder ValueOrCombinedFlag(TableEntryBuilder entryBuilder, Competitor competitor, object value)
    {
        if (competitor.HasCombinedFlag())
            return entryBuilder.Cell(competitor.CombinedStatus.ToFlagString()).AlignCenter();

        return entryBuilder.Cell(value).AlignCenter();
    }

    /// <summary>
    /// Header counterpart of `DistrictOrNation`, using the nation label when `ShowNation` is set
    /// and the club label otherwise.
    /// </summary>
    public static CellBuilder DistrictOrNationHeader(CompetitionReportContext context, TableEntryBuilder entryBuilder)
    {
        var showNation = context.Args.GetOption(ReportOption.ShowNation).GetValueOrDefault();
        return entryBuilder.Cell(showNation ? R.Nation.Get() : Club.Get());
    }

    public static void JumpColumns(CompetitionReportContext context, ColumnsBuilder columns, List<CompetitorComputed> competitors)
    {
        // Collects the distinct non-null classes of the listed competitors so the column layout
        // covers every class in the table.
        var classes = competitors.Select(x => x.Model.Class).DistinctNotNull();

        JumpColumns(context, columns, classes.ToArray());
    }

    /// <summary>
    /// Declares the jump-detail column widths in a fixed order; `JumpHeadersTop`,
    /// `JumpHeadersBottom` and `JumpCells` write their entries in this same order, so adding or
    /// moving a column here needs the same change there.
    /// </summary>
    public static void JumpColumns(CompetitionReportContext context, ColumnsBuilder columns, params Class[] classes)
    {
        var rounds = context.Args.Rounds;
        // `FirstOrDefault` on an empty round list gives null, which the nullable accesses further
        // down tolerate.
        var round = rounds.FirstOrDefault();

        // Only class rounds whose round is among the selected rounds count when deciding on the
        // gate columns.
        var classRounds = classes.SelectMany(x => x.ClassRounds).Where(x => rounds.Contains(x.Round));
        var hills = classes.Select(x => x.HillInfo).DistinctNotNull().ToList();

        // Style and landing columns are considered only if at least one selected round has style
        // judging enabled.
        var styleEnabled = rounds.Any(x => x.ActualStyleEnabled);

        var speed = context.Args.GetOption(ReportOption.Speed).GetValueOrDefault();
        var wind = context.Args.GetOption(ReportOption.Wind).GetValueOrDefault();
        // A hill with `NumJudges` equal to -1 enables the landing value and points columns instead
        // of per-judge columns.
        var landingJudging = styleEnabled && hills.Any(x => x.NumJudges == -1);
        // Each judge column is enabled when any hill has at least that many judges. Example: hills
        // with 3 and 5 judges enable all of A to E, a single 3-judge hill enables only A to C.
        var judges0 = styleEnabled && hills.Any(x => x.NumJudges >= 1);
        var judges1 = styleEnabled && hills.Any(x => x.NumJudges >= 2);
        var judges2 = styleEnabled && hills.Any(x => x.NumJudges >= 3);
        var judges3 = styleEnabled && hills.Any(x => x.NumJudges >= 4);
        var judges4 = styleEnabled && hills.Any(x => x.NumJudges >= 5);
        var judges = styleEnabled && (judges0 || judges1 || judges2 || judges3 || judges4);

        // Total and rank columns appear for multi-round reports, or for a single round whose
        // `Trial` matches that of its previous round; with no rounds both sides are null and
        // compare equal.
        var jumpTotalRankColumns = rounds.Length > 1 || round?.Trial == round?.PreviousRound()?.Trial;
        // Gate compensation columns appear if any selected class round defines a base gate.
        var baseGate = classRounds.Any(x => x.BaseGate != null);

        // Widths are fixed in points; disabled columns are governed by `EnableIf` and the options
        // computed above.
        columns.Const(24).EnableIf(speed);                                             // S (Speed)
        columns.Const(18); // D (Distance)
        columns.Const(22);                                   // P (Points)
        columns.Const(17).EnableIf(judges0);                                             // A (Style A)
        columns.Const(17).EnableIf(judges1);                                             // B (Style B)
        columns.Const(17).EnableIf(judges2);                                             // C (Style C)
        columns.Const(17).EnableIf(judges3);                                             // D (Style D)
        columns.Const(17).EnableIf(judges4);                                             // E (Style E)
        columns.Const(20).EnableIf(judges);                                             // Points (Style)
        columns.Const(50).EnableIf(landingJudging);                                             // LandingValue
        columns.Const(20).EnableIf(landingJudging);                                             // LandingPoints
        columns.Const(25).EnableIf(baseGate);                                             // C (Gate)
        columns.Const(20).EnableIf(baseGate);                                             // Points (Gate)
        columns.Const(20).EnableIf(wind);                                             // Wind
        columns.Const(20).EnableIf(wind);                                             // Points (Wind)
        // These two columns hold the per-jump total and rank and share the same condition.
        columns.Const(20).EnableIf(jumpTotalRankColumns);
        columns.Const(20).EnableIf(jumpTotalRankColumns);
        columns.Const(30); // P (Pts)
    }

    /// <summary>
    /// First header row with 17 entries; the spans group the jump columns under shared captions,
    /// and the last two columns get no caption.
    /// </summary>
    public static void JumpHeadersTop(TableEntryBuilder entryBuilder)
    {
        entryBuilder.Cell(Run.Get()).AlignCenter();                    // R
        entryBuilder.Span(2).Cell(SpeedDistance.Get()).AlignCenter(); // Speed, Distance
        // Spans the five judge columns plus the style points column.
        entryBuilder.Span(6).Cell(Style.Get()).AlignCenter();          // A, B, C, D, E, Points
        entryBuilder.Span(2).Cell(Landing.Get()).AlignCenter();                  // Landing (Value, Points)
        entryBuilder.Span(2).Cell(Gate.Get()).AlignCenter();                     // Gate (Compensation, Points)
        entryBuilder.Span(2).Cell(Wind.Get()).AlignCenter();                     // Wind, Points
        entryBuilder.Span(2).Skip();                                             // Total, Rank
    }

    /// <summary>
    /// Second header row, one entry per jump column, 17 in all; the rank column is left blank.
    /// </summary>
    public static void JumpHeadersBottom(TableEntryBuilder entryBuilder)
    {
        entryBuilder.Cell(Distance.Get()).AlignCenter(); // S
        entryBuilder.Cell("m").AlignCenter();                     // D
        entryBuilder.Cell(Points.Get()).AlignCenter();    // P
        entryBuilder.Cell("A").AlignCenter();                     // A
        entryBuilder.Cell("B").AlignCenter();                     // B
        entryBuilder.Cell("C").AlignCenter();                     // C
        entryBuilder.Cell("D").AlignCenter();                     // D
        entryBuilder.Cell("E").AlignCenter();                     // E
        entryBuilder.Cell(Points.Get()).AlignCenter();    // P
        entryBuilder.Cell(R.Value.Get()).AlignCenter();        // LandingValue
        entryBuilder.Cell(Points.Get()).AlignCenter();    // Points
        entryBuilder.Cell(Compensation.Get()).AlignCenter(); // Gate
        entryBuilder.Cell(Points.Get()).AlignCenter();    // Points
        entryBuilder.Cell(" m/s").AlignCenter();          // Wind
        entryBuilder.Cell(Points.Get()).AlignCenter();    // Points
        entryBuilder.Cell(Total.Get()).AlignCenter();    // P
        entryBuilder.Skip();                             // Rank
    }

    /// <summary>
    /// Writes one cell per jump column for a competitor; each cell stacks one line per selected
    /// round, so lines line up across columns.
    /// </summary>
    public static void JumpCells(CompetitionReportContext context, TableEntryBuilder entryBuilder, Competitor competitor, bool bottomBorder = false)
    {
        // When several rounds are shown, the rank column shows the flag of flagged jumps; with one
        // round it stays blank.
        var multipleRounds = context.Args.Rounds?.Length > 1;

        // Wraps `ContentCell` for plain text, turning the handler's result into text through
        // `ToString`.
        CellBuilder TextCell(Func<JumpComputed, object> handler, Func<IContainer, IContainer> formatter = null, bool showFlag = false)
        {
            return ContentCell(
                (c, jump) => c.TextNbsp(handler(jump)?.ToString()),
                formatter,
                showFlag);
        }

        // Builds a column cell at font size 7 and runs the handler once per selected jump, with
        // the optional formatter applied to that jump's container first.
        CellBuilder ContentCell(Action<IContainer, JumpComputed> handler, Func<IContainer, IContainer> formatter = null, bool showFlag = false)
        {
            var cell = entryBuilder.Cell(c => c.AlignMiddle().ExtendHorizontal().DefaultTextStyle(TextStyle.Default.FontSize(7)).Column(jumpColumn =>
            {
                // Jumps are ordered by round `OrderIndex` and limited to the selected rounds; a
                // null round list shows no jumps.
                foreach (var jump in competitor.Jumps.Where(x => context.Args.Rounds?.Contains(x.Round) == true).OrderBy(x => x.Round.OrderIndex))
                {
                    var element = jumpColumn.Item();

                    // A flagged jump still produces a line, either its bold flag or a blank
                    // placeholder, so later jumps stay on the same line as in the other columns.
                    if (jump.HasFlag())
                    {
                        if (showFlag)
                            element.AlignCenter().TextNbsp(jump.Status.ToFlagString()).SemiBold();
                        else
                            element.TextNbsp();
                    }
                    else
                    {
                        if (formatter != null)
                            element = formatter(element);

                        element.AlignCenter().Element(x =>
                        {
                            // The handler receives the computed values for the jump from the
                            // context's `Compute` lookup, not the raw jump model.
                            var jumpComputed = context.Compute[jump];
                            handler(x, jumpComputed);
                        });
                    }
                }
            })).Padding(0);

            // The optional thin bottom border is applied to every cell of the row.
            return bottomBorder ? cell.BorderBottom(0.5f) : cell;
        }

        // S (Speed)
        TextCell(jump => $"{jump.Model.Speed:F1}")
            .BorderVertical(.5f);

        // D (Distance)
        TextCell(jump => $"{jump.Model.Distance:F1}", RightPadFormatter(0.3f))
            .BorderLeft(.5f);

        // P (Points distance)
        TextCell(jump => $"{jump.PointsDistance:F1}", RightPadFormatter(3f))
            .BorderRight(.5f);

        // A (Style A)
        TextCell(jump => $"{jump.Model.StyleA:F1}")
            .BorderLeft(.5f);

        // B (Style B)
        TextCell(jump => $"{jump.Model.StyleB:F1}");

        // C (Style C)
        TextCell(jump => $"{jump.Model.StyleC:F1}");

        // D (Style D)
        TextCell(jump => $"{jump.Model.StyleD:F1}");

        // E (Style E)
        TextCell(jump => $"{jump.Model.StyleE:F1}");

        // P (Style points)
        TextCell(jump => $"{jump.PointsStyle:F1}")
            .BorderVertical(.5f);

        // LandingValue
        TextCell(jump => jump.Model.LandingValue.GetLandingDescription())
            .BorderLeft(.5f);

        // LandingPoints
        TextCell(jump => $"{jump.PointsLanding:F1}")
            .BorderRight(.5f);

        // Gate
        ContentCell((c, jump) =>
            {
                // Jumps whose class round has no base gate get a blank line instead of a gate
                // number.
                var baseGate = jump.Model.ClassRound?.BaseGate;
                if (baseGate == null)
                {
                    c.TextNbsp();
                    return;
                }

                // A coach request with a differing jury gate shows a small "(CR)" mark and both
                // gates, e.g. gate 7 and jury gate 9 give "07/09".
                if (jump.Model.Competitor.Competition.ActualCoachRequest && jump.Model.JuryGate != null && jump.Model.JuryGate != jump.Model.Gate)
                {
                    c.PaddingLeft(1).AlignMiddle().ScaleToFit().Row(r =>
                    {
                        r.AutoItem().AlignMiddle().Text("(CR)").FontSize(5);
                        r.AutoItem().AlignMiddle().Text($"{jump.Model.Gate:D2}/{jump.Model.JuryGate:D2}");
                    });
                    return;
                }

                // An override that differs from the jump's gate shows the original in parentheses,
                // e.g. gate 7 overridden to 5 gives "(07)/05".
                if (jump.Model.OverrideGate != null && jump.Model.OverrideGate != jump.Model.Gate)
                {
                    c.Text($"({jump.Model.Gate:D2})/{jump.Model.OverrideGate:D2}");
                    return;
                }

                // Falls back to the base gate when the jump has no gate, e.g. no gate and base
                // gate 12 give "12".
                c.Text($"{jump.Model.Gate ?? baseGate:D2}");
            },
            jump => jump
        ).BorderLeft(.5f);

        // GatePoints
        TextCell(jump => jump.PointsGate != 0 ? $"{jump.PointsGate:F1}" : "")
            .BorderRight(.5f);

        // Wind
        TextCell(jump => jump.Model.ClassRound?.EnableWind == true ? $"{jump.Model.Wind:F2}" : "")
            .BorderLeft(.5f);

        // PointsWind
        TextCell(jump => $"{jump.PointsWind:F1}")
            .BorderRight(.5f);

        // P (Total points)
        TextCell(jump => $"{jump.Points:F1}", RightPadFormatter(0))
            .BorderLeft(.5f);

        // Rank
        TextCell(jump => jump.Rank, null, multipleRounds)
            .BorderRight(.5f);

        // Local helper giving a right-aligned formatter with the given right padding, used for the
        // distance, distance points and total columns.
        Func<IContainer, IContainer> RightPadFormatter(float padding)
        {
            return c => c.AlignMiddle().AlignRight().PaddingRight(padding);
        }
    }

    /// <summary>
    /// Table title with the team name on the left and its team class name right-aligned.
    /// </summary>
    public static void TeamTitle(TableBuilder tableBuilder, JumpingTeam team)
    {
        tableBuilder.Title(
            c => c.Row(row =>
            {
                row.RelativeItem(1).Text(team.Name);
                row.AutoItem().AlignRight().Text(team.TeamClass?.Name);
            }));
    }

    /// <summary>
    /// Builds a table title from a group key that may be a class, a master class or a jumping team;
    /// any other key leaves all parts null.
    /// </summary>
    public static void CcTitle(this TableBuilder tableBuilder, object groupKey)
    {
        string name = null, secondName = null;
        decimal? distance = null, pointFactor = null;
        // Only the team case sets `secondName`, and it reads distance and point factor from the
        // team's class, which may be null.
        switch (groupKey)
        {
            case Class @class:
                name = @class.DisplayName;
                distance = @class.ActualDistance;
                pointFactor = @class.ActualPointFactor;
                break;

            case MasterClass group:
                name = group.Name;
                distance = group.ActualDistance;
                pointFactor = group.PointFactor;
                break;

            case JumpingTeam team:
                name = team.Name;
                distance = team.TeamClass?.ActualDistance;
                pointFactor = team.TeamClass?.CombinedPointFactor;
                secondName = team.TeamClass?.Name;
                break;
        }

        // Parts missing give empty text, and `Trim` removes the leftover spaces. Example: a class
        // with distance 10 and factor 15 gives "10 km  15 p/min"; a team adds its class name in
        // front.
        var header = $"{secondName}  {distance?.ToString("0.## km  ")}{pointFactor?.ToString("0.## p/min")}".Trim();

        tableBuilder.Title(
            c => c.Row(row =>
            {
                row.RelativeItem(1).Text(name);
                row.AutoItem().AlignRight().Text(header);
            }));
    }

    /// <summary>
    /// Chooses between full and year-only birthdate text depending on the application setting; a
    /// missing birthdate formats to an empty string.
    /// </summary>
    private static string GetBirthdateString(DataCompetitor dataCompetitor)
    {
        // The full form uses the current culture's short date pattern.
        if (!Properties.Settings.Default.ShortenBirthdates)
            return $"{dataCompetitor?.Birthdate:d}";

        // The "yyy" pattern prints the year with at least three digits, e.g. 2009 prints "2009".
        return $"{dataCompetitor?.Birthdate:yyy}";
    }
}
