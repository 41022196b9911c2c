/*
 * Reports only recomputed lap total times as edits.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using System.Collections.ObjectModel;

namespace SelreLin.App.Business.Edits;

public class LapEditListener(ObservableCollection<Lap> collection, ComputeContext compute)
    : ComputedEditListener<Lap, LapComputed>(collection, compute, new Dictionary<string, PropertyName>(), ComputedLookup) {
    protected override LapComputed GetComputed(Lap item) {
        return Compute[item];
    }

    private static readonly Dictionary<string, PropertyName> ComputedLookup = new() {
        { nameof(LapComputed.TotalTime), PropertyName.ComputedTotalTime },
    };
}
