/*
 * Builds a PDF table of flagged results, with one row per flag, bib, name and reason. Subclasses
 * fill Entries in their constructors: one from jumps and one from combined competitor status.
 * Compose then renders the entries through the TableHelpers table builder. Empty lets callers
 * check whether there is anything to render. Each subclass also accepts computed competitors,
 * which it maps to their Model before delegating.
 */
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SelreLin.App.Reporting.Components;

internal abstract class FlagsComponent : IComponent
{
    /// <summary>
    /// Filled only by subclass constructors; Compose reads it in list order.
    /// </summary>
    protected readonly List<FlagEntry> Entries = new();

    protected class FlagEntry
    {
        public string? Flag { get; set; }
        public string? Bib { get; set; }
        public string? Name { get; set; }
        public string? Reason { get; set; }
    }

    protected FlagsComponent() { }

    public bool Empty() => Entries.Count == 0;

    public void Compose(IContainer container)
    {
        var tableBuilder = TableHelpers.CreateTableBuilder(TableHelpers.HeaderColor, false);
        tableBuilder.Columns(columns =>
        {
            columns.Const(25);
            columns.Const(TableHelpers.BibWidth);
            columns.Relative(5);
            columns.Relative(8);
        });
        tableBuilder.HeaderTable(header =>
        {
            header.DefaultTextStyle(TextStyle.Default.SemiBold());
            // Skip leaves the flag column's header cell blank.
            header.Skip();
            header.Cell(R.Common_Bib.Get()).AlignCenter();
            header.Cell(R.Common_Name.Get());
            header.Cell(R.Common_Information.Get());
        });

        foreach (var entry in Entries)
        {
            // Adds one content row per entry, filling the four columns in the same order as the
            // header.
            tableBuilder.ContentTable(content =>
            {
                content.DefaultTextStyle(TextStyle.Default.FontSize(8));
                content.Cell(entry.Flag).AlignCenter().SemiBold();
                content.Cell(entry.Bib).AlignCenter().SemiBold();
                content.Cell(entry.Name);
                content.Cell(entry.Reason);
            });
        }

        tableBuilder.Compose(container);
    }
}

internal class JumpingFlagsComponent : FlagsComponent
{
    public JumpingFlagsComponent(CompetitionReportContext context, List<Competitor> competitors)
        : base()
    {
        // Gathers the jumps of every given competitor and keeps only flagged ones with a non-empty
        // reason. OrderBy is stable, so jumps from the same round keep the order of the competitor
        // list.
        foreach (var jump in competitors.SelectMany(x => context.GetCompetitorJumps(x)).Where(x => x.HasFlag() && !string.IsNullOrEmpty(x.Reason)).OrderBy(x => x.Round.OrderIndex))
        {
            var competitor = jump.Competitor!;
            Entries.Add(new FlagEntry
            {
                Flag = jump.Status.ToFlagString(),
                Bib = competitor.DisplayBib,
                Name = competitor.DataCompetitor?.Fullname,
                Reason = jump.Reason
            });
        }
    }

    public JumpingFlagsComponent(CompetitionReportContext context, List<Computation.Entities.CompetitorComputed> competitors)
        : this(context, competitors.Select(x => x.Model).ToList()) { }
}

internal class CcFlagsComponent : FlagsComponent
{
    public CcFlagsComponent(List<Competitor> competitors)
    {
        // Keeps only competitors with a combined flag and a non-empty combined reason, in the
        // order they were passed in.
        foreach (var competitor in competitors.Where(x => x.HasCombinedFlag() && !string.IsNullOrEmpty(x.CombinedReason)))
        {
            Entries.Add(new FlagEntry
            {
                Flag = competitor.CombinedStatus.ToFlagString(),
                Bib = competitor.DisplayBib,
                Name = competitor.DataCompetitor?.Fullname,
                Reason = competitor.CombinedReason
            });
        }
    }
    public CcFlagsComponent(List<Computation.Entities.CompetitorComputed> competitors)
        : this(competitors.Select(x => x.Model).ToList()) { }
}
