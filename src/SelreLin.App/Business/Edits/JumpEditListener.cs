/*
 * Turns edits of a jump into PropertyName edits. On the model side these are the five style marks,
 * landing value, distance, gate, jury gate, speed, wind, status, reason and fall. On the computed
 * side they are rank, points, total points, WillQualify, ToBeat, the two gate-or-pending values
 * and CrGateRequest.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data.Entities;
using System.Collections.ObjectModel;

namespace SelreLin.App.Business.Edits;

public class JumpEditListener(ObservableCollection<Jump> collection, ComputeContext compute)
    : ComputedEditListener<Jump, JumpComputed>(collection, compute, Lookup, ComputedLookup) {
    protected override JumpComputed GetComputed(Jump item) {
        return Compute[item];
    }

    /// <summary>
    /// Only properties listed here produce edits, so a Jump property with no entry changes without
    /// any edit being raised. The five style keys are the ones TypedEdit.HasStyle tests for.
    /// </summary>
    private static readonly Dictionary<string, PropertyName> Lookup = new() {
        { nameof(Jump.StyleA), PropertyName.StyleA },
        { nameof(Jump.StyleB), PropertyName.StyleB },
        { nameof(Jump.StyleC), PropertyName.StyleC },
        { nameof(Jump.StyleD), PropertyName.StyleD },
        { nameof(Jump.StyleE), PropertyName.StyleE },
        { nameof(Jump.LandingValue), PropertyName.LandingValue },
        { nameof(Jump.Distance), PropertyName.Distance },
        { nameof(Jump.Gate), PropertyName.Gate },
        { nameof(Jump.JuryGate), PropertyName.JuryGate },
        { nameof(Jump.Speed), PropertyName.Speed },
        { nameof(Jump.Wind), PropertyName.Wind },
        { nameof(Jump.Status), PropertyName.Status },
        { nameof(Jump.Reason), PropertyName.Reason },
        { nameof(Jump.Fall), PropertyName.Fall },
    };

    /// <summary>
    /// Recomputed values are reported under their own Computed names, so consumers can tell a
    /// recalculated rank or score apart from a direct model edit.
    /// </summary>
    private static readonly Dictionary<string, PropertyName> ComputedLookup = new() {
        { nameof(JumpComputed.Rank), PropertyName.ComputedRank },
        { nameof(JumpComputed.Points), PropertyName.ComputedPoints },
        { nameof(JumpComputed.TotalPoints), PropertyName.ComputedTotalPoints },
        { nameof(JumpComputed.WillQualify), PropertyName.ComputedWillQualify },
        { nameof(JumpComputed.ToBeat), PropertyName.ComputedToBeat },
        { nameof(JumpComputed.GateOrPending), PropertyName.ComputedGateOrPending },
        { nameof(JumpComputed.JuryGateOrPending), PropertyName.ComputedJuryGateOrPending },
        { nameof(JumpComputed.CrGateRequest), PropertyName.ComputedCrGateRequest },
    };
}
