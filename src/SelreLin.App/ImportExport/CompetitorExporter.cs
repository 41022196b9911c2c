/*
 * Writes every competitor of one competition to CSV as IntermediateCompetitor rows, with column
 * headers and converters taken from IntermediateCompetitorMap.
 */
using CsvHelper;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ImportExport;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.ImportExport;

public class CompetitorExporter : ICsvExporter
{
    private Competition _competition;

    public CompetitorExporter(Competition competition)
    {
        _competition = competition;
    }

    public void Export(CsvWriter writer)
    {
        // Rows are ordered by Bib through OrderByNullLast, and ties are broken by Id so that the
        // row order stays stable.
        IEnumerable<IntermediateCompetitor> records = _competition.Competitors.OrderByNullLast(x => x.Bib).ThenBy(x => x.Id).Select(x => new IntermediateCompetitor(x));
        // The map must be registered before WriteRecords, or the headers fall back to the property
        // names.
        writer.Context.RegisterClassMap<IntermediateCompetitorMap>();
        writer.WriteRecords(records);
    }
}
