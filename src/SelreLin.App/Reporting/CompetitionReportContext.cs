/*
 * Builds the shared state for a competition report. The constructor prepares and recomputes a
 * ComputeContext from the report arguments, and the query methods then pick competitors, jumps and
 * laps from the chosen classes and rounds, filtered by report options. InsertUnusedBibs merges a
 * class's competitors with bib numbers nobody holds and hands each item to caller callbacks.
 */
using CommunityToolkit.Diagnostics;
using SelreLin.App.Business;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Lib.Extensions;

namespace SelreLin.App.Reporting;

internal class CompetitionReportContext
{
    public CompetitionReportContext(CompetitionReportArgs args, EntityLayer entityLayer)
    {
        Args = args;
        EntityLayer = entityLayer;

        // Both round settings are applied before Recompute, so the computed values use them; with
        // no rounds given, all competition rounds count as result rounds.
        Compute = new ComputeContext(args.Competition);
        var modeCc = Args.GetOption(ReportOption.ModeCcClasses) ?? false;
        Compute.SetSelectedOrderRound(Args.LastRound);
        Compute.SetResultRoundLast(Args.Rounds ?? Args.Competition.Rounds, modeCc);
        Compute.Recompute(ComputeMode.All);
    }

    internal CompetitionReportArgs Args { get; }

    internal EntityLayer EntityLayer { get; }

    internal ComputeContext Compute { get; }

    public IEnumerable<Jump> GetCompetitorJumps(Competitor competitor)
    {
        // Requires Args.Rounds or throws; jumps outside those rounds are dropped and the rest are
        // sorted by round order.
        var rounds = Args.Rounds ?? throw new InvalidOperationException();
        return competitor.Jumps
            .Where(x => rounds.Contains(x.Round))
            .OrderBy(x => x.Round.OrderIndex);
    }

    public List<Competitor> GetCompetitorsJumping(bool modeCc = false)
    {
        var competitors =
            (Args.Classes ?? Args.Competition.Classes)
            .SelectMany(x => modeCc ? x.AllCcCompetitors : x.Competitors);

        // DNS filtering needs a last round and IncludeDns explicitly false, so an unset option
        // keeps everyone; competitors with no jump in the last round are dropped too.
        if (Args.LastRound != null && Args.GetOption(ReportOption.IncludeDns) == false)
        {
            competitors = competitors.Where(x =>
            {
                var jump = x.Jumps.FirstOrDefault(j => j.Round == Args.LastRound);
                return jump is not null && !jump.Status.IsDns();
            });
        }

        return competitors.ToList();
    }

    public List<Competitor> GetCompetitorsCc()
    {
        var classes = Args.Classes ?? Args.Competition.Classes;
        var competitors = classes.SelectMany(x => x.CombinedCompetitors);
        competitors = GetCompetitorsCommon(competitors);

        // Only an explicit false removes combined DNS entries; with combined start/finish and no
        // teams, entries lacking a combined start time go as well.
        if (Args.GetOption(ReportOption.IncludeCombinedDns) == false)
        {
            competitors = competitors.Where(x => !x.CombinedStatus.IsDns());
            if (!Args.Competition.EnableTeams && Args.Competition.EnableCombinedStartFinish)
            {
                competitors = competitors.Where(x => x.CombinedStartTime != null);
            }
        }

        return competitors.ToList();
    }

    public List<CompetitorComputed> GetQualifiedCompetitorsJumping(bool applyActualRound = false, bool applyCcClassesFilter = false)
    {
        IEnumerable<Competitor> competitors = GetCompetitorsJumping(applyCcClassesFilter);
        // With applyActualRound, a qualified jump in any of Args.Rounds keeps a competitor, and an
        // empty list filters nothing; otherwise only the last round's jump counts, and with no
        // last round nobody is filtered.
        if (applyActualRound)
        {
            var rounds = Args.Rounds;
            if (rounds!.Any())
            {
                competitors = competitors
                    .Where(comp => comp.Jumps.Any(j => rounds.Contains(j.Round) && Compute[j].Qualified));
            }
        }
        else if (Args.LastRound is not null)
        {
            competitors = competitors
                .Where(comp => comp.Jumps.FirstOrDefault(j => j.Round == Args.LastRound) is { } jump && Compute[jump].Qualified);
        }

        return Compute[competitors];
    }

    public List<LapComputed> GetLaps()
    {
        // Competitors without a lap at Args.LapIndex, or whose lap yields null from
        // Compute.GetNull, are left out.
        return GetCompetitorsCc()
            .Select(x => Compute.GetNull(x.Laps.FirstOrDefault(lap => lap.OrderIndex == Args.LapIndex)))
            .WhereNotNull()
            .ToList();
    }

    private IEnumerable<Competitor> GetCompetitorsCommon(IEnumerable<Competitor> competitors)
    {
        competitors = competitors
            .Where(x => x.Class is not null);

        // With teams enabled, only competitors assigned a jumping team remain.
        competitors = competitors
            .Where(x => !x.Competition.EnableTeams || x.JumpingTeam is not null);

        return competitors;
    }

    public void InsertUnusedBibs(Class cls, List<CompetitorComputed> competitors, bool orderRanked, Action<int> bibHandler, Action<CompetitorComputed> competitorHandler)
    {
        // Without the UnusedBibs option, competitors pass through in their given order and no bibs
        // are reported.
        if (!(Args.GetOption(ReportOption.UnusedBibs) ?? false))
        {
            foreach (var competitor in competitors)
            {
                competitorHandler(competitor);
            }
            return;
        }

        // The range starts at FirstBib or the lowest bib minus ExtraCompetitors, e.g. lowest 5
        // with 2 extra gives 3.
        var firstBib = cls.FirstBib ?? cls.Competitors.Min(x => x.Bib) - cls.ExtraCompetitors;
        int? lastBib = cls.LastBib ?? cls.Competitors.Max(x => x.Bib) ?? 0;

        if (firstBib is null || lastBib is null)
        {
            foreach (var competitor in competitors)
            {
                competitorHandler(competitor);
            }
            return;
        }

        // Clamping keeps the range at 1 or above and never reversed: lowest 1 with 3 extra gives
        // -2, raised to 1.
        firstBib = Math.Max(1, firstBib.Value);
        lastBib = Math.Max(firstBib.Value, lastBib.Value);

        var missingBibs = EntityLayer.MissingBibs
            .Where(x => !x.Combined)
            .Select(x => x.Number);
        // A bib is reported as unused only if no competitor in the whole competition holds it and
        // it is not a non-combined missing bib.
        var allBibs = Args.Competition.Competitors
            .Select(x => x.Bib)
            .WhereNotNull()
            .Cast<int>()
            .Concat(missingBibs)
            .ToHashSet();


        // Ranked order lists all unused bibs first, then the competitors as given.
        if (orderRanked)
        {
            for (int i = firstBib.Value; i <= lastBib; i++)
            {
                if (!allBibs.Contains(i))
                {
                    bibHandler(i);
                }
            }

            foreach (var competitor in competitors)
            {
                competitorHandler(competitor);
            }
        }
        else
        {
            foreach (var competitor in competitors.Where(x => x.Model.Bib < firstBib))
            {
                competitorHandler(competitor);
            }

            // Each bib appears in place; for example, a range of 3 to 6, with this class on 4 and
            // 6 and bib 5 held elsewhere, gives bib 3, competitor 4 and then competitor 6.
            for (int i = firstBib.Value; i <= lastBib; i++)
            {
                bool wasUsed = false;
                foreach (var competitor in competitors
                             .Where(x => x.Model.Bib == i))
                {
                    wasUsed = true;
                    competitorHandler(competitor);
                }
                if (!wasUsed && !allBibs.Contains(i))
                {
                    bibHandler(i);
                }
            }

            // Competitors above the range or without a bib come last.
            foreach (var competitor in competitors
                         .Where(x => x.Model.Bib > lastBib || x.Model.Bib is null))
            {
                competitorHandler(competitor);
            }
        }
    }
}
