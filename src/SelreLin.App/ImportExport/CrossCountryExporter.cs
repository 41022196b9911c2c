using CsvHelper;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.ImportExport;

namespace SelreLin.App.ImportExport;

/// <summary>
/// Writes <see cref="IntermediateCrossCountryData"/> from a competition to a CSV file
/// </summary>
public class CrossCountryExporter : ICsvExporter
{
    private Competition _competition;

    public CrossCountryExporter(Competition competition)
    {
        _competition = competition;
    }

    /// <summary>
    /// Writes <see cref="IntermediateCrossCountryData"/> to a <paramref name="writer"/>
    /// </summary>
    public void Export(CsvWriter writer)
    {
        // Only competitors that FindVm resolves to a CompetitorVm are written, ordered by CcOrder.
        IEnumerable<IntermediateCrossCountryData> records = _competition.CombinedCompetitors.FindVm<CompetitorVm>().OrderBy(x => x.CcOrder).Select(x => new IntermediateCrossCountryData(x));
        writer.WriteRecords(records);
    }
}
