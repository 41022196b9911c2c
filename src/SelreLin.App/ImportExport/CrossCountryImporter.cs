/*
 * Copies cross-country data from CSV rows onto the matching competitors of a competition. The
 * constructor flags choose which fields are copied. When the bib flag is set, the run only assigns
 * combined bibs, and all other flags are ignored. Otherwise each row is matched by combined bib
 * first and then by name. After that, tags, start, finish and run times and start differences are
 * applied as enabled. A value that is missing or blank in the row never clears existing data.
 */
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;
using SelreLin.Core.ImportExport.TypeConverters;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.ImportExport;

public class CrossCountryImporter : ICsvImporter
{
    private readonly Competition _competition;
    private readonly bool _bibs;
    private readonly bool _startTimes;
    private readonly bool _timeDiffs;
    private readonly bool _finishTimes;
    private readonly bool _runTimes;
    private readonly bool _tagNumbers;

    public CrossCountryImporter(Competition competition, bool importCombinedBibs = false, bool importStartTimes = false,
        bool importTimeDifferences = false, bool importFinishTimes = false, bool importRunTimes = false, bool importTags = false)
    {
        _competition = competition;
        _bibs = importCombinedBibs;
        _startTimes = importStartTimes;
        _timeDiffs = importTimeDifferences;
        _finishTimes = importFinishTimes;
        _runTimes = importRunTimes;
        _tagNumbers = importTags;
    }

    public void Import(CsvReader reader)
    {
        IntermediateCrossCountryData[] records = ReadCompetitors(reader);

        // All records are already in memory here, because ReadCompetitors materializes them into
        // an array.
        foreach (IntermediateCrossCountryData comp in records)
            if (_bibs)
            {
                // Bibs are the values being imported, so matching is by name only.
                Competitor? c = GetCompetitor(_competition, comp, false);
                if (c != null)
                    if (comp.Bib.HasValue)
                        c.CombinedBib = comp.Bib;
            }
            else
            {
                Competitor? competitor = GetCompetitor(_competition, comp, true);
                if (competitor != null)
                {
                    var vm = competitor.FindVm<CompetitorVm>();

                    if (_tagNumbers)
                    {
                        // A blank tag cell leaves the competitor's current tag in place.
                        if (!string.IsNullOrWhiteSpace(comp.Tag))
                            competitor.CombinedTag = comp.Tag;

                        if (!string.IsNullOrWhiteSpace(comp.Tag2))
                            competitor.CombinedTagSecondary = comp.Tag2;
                    }

                    if (_startTimes && comp.StartTime.HasValue)
                        competitor.CombinedStartTime = comp.StartTime;

                    if (_finishTimes && comp.FinishTime.HasValue)
                        competitor.CombinedFinishTime = comp.FinishTime;

                    if (_runTimes && comp.RunTime.HasValue)
                        vm.RunTime = comp.RunTime;

                    // This runs after the StartTime step. If both flags are set and a start can be
                    // computed, it overwrites the imported start time.
                    if (_timeDiffs)
                    {
                        // Without a class start time, the null-conditional yields null and the
                        // combined start time is left unchanged.
                        TimeOnly? startTime = competitor.ClassStartTime?.AddNull(comp.StartDiff);
                        if (startTime.HasValue)
                            competitor.CombinedStartTime = startTime;
                    }
                }
            }
    }

    private static IntermediateCrossCountryData[] ReadCompetitors(CsvReader reader)
    {
        return reader.GetRecords<IntermediateCrossCountryData>().ToArray();
    }

    /// <summary>
    /// Matches on the full name when one is given. Otherwise it requires both first and last name
    /// to be equal, and returns null if both are blank. Comparisons use exact string equality, and
    /// when several competitors match, the first one wins.
    /// </summary>
    private static Competitor? GetCompetitor(Competition competition, string? name, string? firstname, string? lastname)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            if (string.IsNullOrWhiteSpace(firstname) && string.IsNullOrWhiteSpace(lastname)) return null;

            return competition.Competitors.FirstOrDefault(x =>
                x.DataCompetitor?.Firstname == firstname && x.DataCompetitor?.Lastname == lastname);
        }

        return competition.Competitors.FirstOrDefault(x => x.DataCompetitor?.Fullname == name);
    }

    /// <summary>
    /// Returns the first competitor whose CombinedBib equals the given bib, or null when no bib is
    /// given.
    /// </summary>
    private static Competitor? GetCompetitor(Competition competition, int? bib)
    {
        if (!bib.HasValue) return null;

        return competition.Competitors.FirstOrDefault(x => x.CombinedBib == bib.Value);
    }

    /// <summary>
    /// When a bib lookup is requested but the row has no bib or no competitor carries it, the
    /// lookup falls back to the name.
    /// </summary>
    private static Competitor? GetCompetitor(Competition competition, IntermediateCrossCountryData intComp, bool useBib)
    {
        if (useBib)
        {
            Competitor? c = GetCompetitor(competition, intComp.Bib);
            if (c != null) return c;
        }

        return GetCompetitor(competition, intComp.Name, intComp.Firstname, intComp.Lastname);
    }
}
