/*
 * Exports CSV results per class, ranking only those who started: combined competitors without
 * combined DNS when the competition ends cross-country, otherwise those whose first-round jump is
 * not DNS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Diagnostics;
using CsvHelper;
using CsvHelper.Configuration;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ImportExport;

namespace SelreLin.App.Reporting;

public class CsvResultsExporter : CsvResultsExporterBase
{
    protected override void OnBuild(CsvResultsOptions options, ComputeContext compute, List<Class> classes, Round? round)
    {
        var competition = compute.Competition;
        // The first round is the lowest Trial, then the lowest OrderIndex; each competitor needs a
        // jump in it, or First throws.
        var firstRound = competition.Rounds.OrderBy(x => x.Trial).ThenBy(x => x.OrderIndex).First();

        foreach (var cls in classes ?? throw new ArgumentException("classes"))
        {
            List<Competitor> competitors = competition.CrossCountryFinish
                ? cls.CombinedCompetitors.Where(x => !x.CombinedStatus.IsDns()).ToList()
                : cls.Competitors
                    .Where(x => !x.Jumps.First(j => j.Round == firstRound).Status.IsDns())
                    .ToList();

            // The rank limit is based on the number of starters kept above.
            int? maxRank = options.GetMaxRank(competitors.Count);
            // A null class name is looked up as the empty key, and an unmapped name makes the
            // indexer throw.
            string className = options.ClassNameMap[cls.Name ?? ""];

            foreach (var competitor in competitors)
            {
                int? rank = compute[competitor].ConditionalRank;
                TryAddCompetitor(options, maxRank, rank, className, competitor);
            }
        }
    }
}
