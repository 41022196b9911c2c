/*
 * Turns changes on competitors into edits keyed by PropertyName. On the model side these are
 * combined status, combined start time and photo-finish order. On the computed side they are total
 * time, photo finish and the two start-state flags. Any other property change is not reported.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using System.Collections.ObjectModel;

namespace SelreLin.App.Business.Edits;

public class CompetitorEditListener(ObservableCollection<Competitor> collection, ComputeContext compute)
    : ComputedEditListener<Competitor, CompetitorComputed>(collection, compute, Lookup, ComputedLookup) {
    /// <summary>
    /// Gets the computed companion from the compute context's indexer. The base class uses it both
    /// to subscribe and to unsubscribe.
    /// </summary>
    protected override CompetitorComputed GetComputed(Competitor item) {
        return Compute[item];
    }

    private static readonly Dictionary<string, PropertyName> Lookup = new() {
        { nameof(Competitor.CombinedStatus), PropertyName.Status },
        { nameof(Competitor.CombinedStartTime), PropertyName.StartTime },
        { nameof(Competitor.PhotoFinishOrder), PropertyName.PhotoFinishOrder },
    };

    private static readonly Dictionary<string, PropertyName> ComputedLookup = new() {
        { nameof(CompetitorComputed.TotalTime), PropertyName.ComputedTotalTime },
        { nameof(CompetitorComputed.PhotoFinish), PropertyName.PhotoFinish },
        { nameof(CompetitorComputed.FisHasStarted), PropertyName.HasStarted },
        { nameof(CompetitorComputed.FisIsNextStarting), PropertyName.IsNextStarting },
    };
}
