/*
 * Wraps a Jump entity and its JumpComputed results for data binding. Editable scoring inputs write
 * to the model and then call Calculate, while read-only properties expose jury marks, round and
 * class-round settings, and computed points and ranks. Calculate recomputes at once unless an edit
 * session is open. During an edit session it only marks the view model as edited, and the
 * OnEndEdit handler later recomputes once and saves the entity layer. Status changes may open a
 * dialog first: turning DNS on or off can be applied to all of the competitor's jumps, and setting
 * DSQ can ask for a reason.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.App.Data;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Pages;
using SelreLin.Core.Data;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.Services;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.Core.Services;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class JumpVm : StateEntityViewModel<Jump, JumpComputed>
{
    protected override void PreInit()
    {
        // The handler attached here is removed again in Dispose before the base dispose runs.
        OnEndEdit += JumpVm_OnEndEdit;
    }

    public override void Dispose()
    {
        OnEndEdit -= JumpVm_OnEndEdit;
        base.Dispose();
    }

    [DependsOn("Competitor|Class")]
    public ClassRound? ClassRound => Model.ClassRound;

    [DependsOn("Competitor|Class.Hill")]
    public HillInfoVm? HillInfo => Model.HillInfo?.FindVm<HillInfoVm>(Repository);

    [PositiveInt(true)]
    [DependsOn]
    public int? OverrideOrder
    {
        get => Model.OverrideOrder;
        set
        {
            Model.OverrideOrder = value;
            // Every scoring setter writes the model first and only then calls Calculate, so the
            // recompute sees the new value.
            Calculate();
        }
    }

    [Distance(true)]
    [DependsOn]
    public decimal? Distance
    {
        get => Model.Distance;
        set
        {
            Model.Distance = value;
            Calculate();
        }
    }

    [DependsOn]
    public int? Gate
    {
        get => Model.Gate;
        set
        {
            Model.Gate = value;
            Calculate();
        }
    }

    [DependsOn]
    public int? OverrideGate
    {
        get => Model.OverrideGate;
        set
        {
            Model.OverrideGate = value;
            Calculate();
        }
    }

    [DependsOn]
    public int? JuryGate
    {
        get => Model.JuryGate;
        set
        {
            Model.JuryGate = value;
            Calculate();
        }
    }

    [DependsOn]
    public decimal? Wind
    {
        get => Model.Wind;
        set
        {
            Model.Wind = value;
            Calculate();
        }
    }

    [Style(true)]
    [DependsOn]
    public decimal? StyleA
    {
        get => Model.StyleA;
        set
        {
            Model.StyleA = value;
            Calculate();
        }
    }

    [Style(true)]
    [DependsOn]
    public decimal? StyleB
    {
        get => Model.StyleB;
        set
        {
            Model.StyleB = value;
            Calculate();
        }
    }

    [Style(true)]
    [DependsOn]
    public decimal? StyleC
    {
        get => Model.StyleC;
        set
        {
            Model.StyleC = value;
            Calculate();
        }
    }

    [Style(true)]
    [DependsOn]
    public decimal? StyleD
    {
        get => Model.StyleD;
        set
        {
            Model.StyleD = value;
            Calculate();
        }
    }

    [Style(true)]
    [DependsOn]
    public decimal? StyleE
    {
        get => Model.StyleE;
        set
        {
            Model.StyleE = value;
            Calculate();
        }
    }

    [DependsOn]
    public StatusFlag Status
    {
        get => Model.Status;
        set
        {
            // Returning on an unchanged value keeps a binding that re-sends the current status
            // from opening dialogs or triggering a recompute.
            if (value == Model.Status)
            {
                return;
            }

            // Status: None -> DNS
            if (value == StatusFlag.DNS 
                // Status: DNS -> None
                || value == StatusFlag.None && Model.Status == StatusFlag.DNS)
            {
                // This branch covers setting DNS from any other status and clearing DNS back to
                // None. A true result means every jump of the competitor, this one included, has
                // already been set and the class recomputed, so the assignment below is skipped.
                if (PromptDnsUpdateAll())
                {
                    return;
                }
            }
            // Status -> DSQ
            else if (value == StatusFlag.DSQ && PromptDsqReason())
            {
                // True here only means the reason dialog was cancelled, so the status stays as it
                // was. False falls through and assigns DSQ.
                return;
            }

            // This is reached for every other transition, and also when the DNS dialog was skipped
            // or declined, in which case only this jump changes.
            Model.Status = value;
            Calculate();
        }
    }

    [DependsOn(nameof(Status))]
    public bool DNS
    {
        get => Status.IsDns();
        // Goes through ToggleStatus and then the Status setter, so the same dialogs apply to
        // checkbox-style bindings.
        set => ToggleStatus(StatusFlag.DNS, value);
    }

    [DependsOn(nameof(Status))]
    public bool DSQ
    {
        get => Status.IsDsq();
        set => ToggleStatus(StatusFlag.DSQ, value);
    }

    [DependsOn(nameof(Status))]
    public bool NPS
    {
        get => Status.IsNps();
        set => ToggleStatus(StatusFlag.NPS, value);
    }

    [DependsOn(nameof(Status))]
    public bool HasFlag => Model.HasFlag();

    /// <summary>
    /// Unlike the scoring inputs, Fall, Speed and Reason neither call Calculate nor mark the view
    /// model as edited when set.
    /// </summary>
    [DependsOn(nameof(Fall))]
    public bool Fall
    {
        get => Model.Fall;
        set => Model.Fall = value;
    }

    [DependsOn]
    public bool OverrideQualified
    {
        get => Model.OverrideQualified;
        set
        {
            Model.OverrideQualified = value;
            Calculate();
        }
    }

    [PositiveDecimal(true)]
    [DependsOn]
    public decimal? Speed
    {
        get => Model.Speed;
        set => Model.Speed = value;
    }

    [DependsOn]
    public int LandingValue
    {
        get => Model.LandingValue;
        set
        {
            Model.LandingValue = value;
            Calculate();
        }
    }

    [DependsOn]
    public string? Reason
    {
        get => Model.Reason;
        set => Model.Reason = value;
    }

    [DependsOn]
    public decimal? FlightA => Model.FlightA;
    [DependsOn]
    public decimal? FlightB => Model.FlightB;
    [DependsOn]
    public decimal? FlightC => Model.FlightC;
    [DependsOn]
    public decimal? FlightD => Model.FlightD;
    [DependsOn]
    public decimal? FlightE => Model.FlightE;
    [DependsOn]
    public decimal? LandingA => Model.LandingA;
    [DependsOn]
    public decimal? LandingB => Model.LandingB;
    [DependsOn]
    public decimal? LandingC => Model.LandingC;
    [DependsOn]
    public decimal? LandingD => Model.LandingD;
    [DependsOn]
    public decimal? LandingE => Model.LandingE;
    [DependsOn]
    public decimal? OutrunA => Model.OutrunA;
    [DependsOn]
    public decimal? OutrunB => Model.OutrunB;
    [DependsOn]
    public decimal? OutrunC => Model.OutrunC;
    [DependsOn]
    public decimal? OutrunD => Model.OutrunD;
    [DependsOn]
    public decimal? OutrunE => Model.OutrunE;

    /// <summary>
    /// These values come from the jump's round rather than from the jump itself.
    /// </summary>
    [DependsOn("Round|Trial")]
    public bool? Trial => Model.Round.Trial;

    [DependsOn("Round|OrderIndex")]
    public int? OrderIndex => Model.Round.OrderIndex;

    [DependsOn("Round|Name")]
    public string RoundName => Model.Round.Name;

    /// <summary>
    /// With no ClassRound, wind and jumping qualification report false and BaseGate is null.
    /// </summary>
    [DependsOn(DependsOnContext.Local, nameof(ClassRound) + ".EnableWind")]
    public bool WindEnabled => ClassRound?.EnableWind ?? false;

    [DependsOn(DependsOnContext.Local, nameof(ClassRound) + ".BaseGate")]
    public int? BaseGate => ClassRound?.BaseGate;

    /// <summary>
    /// Gate input counts as enabled exactly when the class round defines a base gate.
    /// </summary>
    [DependsOn(DependsOnContext.Local, nameof(BaseGate))]
    public bool GateEnabled => BaseGate.HasValue;

    [DependsOn(DependsOnContext.Local, nameof(ClassRound) + ".EnableJumpingQualification")]
    public bool EnableJumpingQualification => ClassRound?.EnableJumpingQualification ?? false;

    [DependsOn]
    public bool WindDirty => Model.WindDirty;

    [DependsOn(DependsOnContext.Computed)]
    public int Order => Computed.Order;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? Points => Computed.Points;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsDistance => Computed.PointsDistance;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsGate => Computed.PointsGate;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsWind => Computed.PointsWind;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsStyle => Computed.PointsStyle;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsLanding => Computed.PointsLanding;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? PointsGateWind => Computed.PointsGateWind;
    [DependsOn(DependsOnContext.Computed)]
    public int? Rank => Computed.Rank;
    [DependsOn(DependsOnContext.Computed)]
    public int? RankDistance => Computed.RankDistance;
    [DependsOn(DependsOnContext.Computed)]
    public int? RankStyle => Computed.RankStyle;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? TotalPointsBehind => Computed.TotalPointsBehind;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? TotalPoints => Computed.TotalPoints;
    [DependsOn(DependsOnContext.Computed)]
    public int? TotalRank => Computed.TotalRank;
    [DependsOn(DependsOnContext.Computed)]
    public decimal? ToBeat => Computed.ToBeat;
    [DependsOn(DependsOnContext.Computed)]
    public bool Qualified => Computed.Qualified;
    [DependsOn(DependsOnContext.Computed)]
    public bool? WillQualify => Computed.WillQualify;
    [DependsOn(DependsOnContext.Computed)]
    public int? PendingGate => Computed.PendingGate;

    /// <summary>
    /// A null PendingGate is shown as 0, the default of int.
    /// </summary>
    [DependsOn(DependsOnContext.Computed, nameof(PendingGate))]
    public int PendingGateValue => Computed.PendingGate ?? default;

    [DependsOn(DependsOnContext.Computed)]
    public bool HasWindError => Computed.HasWindError;

    [DependsOn(DependsOnContext.Computed)]
    public bool HasGateError => Computed.HasGateError;

    [DependsOn(DependsOnContext.Computed)]
    public bool HasJuryDistanceError => Computed.HasJuryDistanceError;

    /// <summary>
    /// Nothing is recomputed or saved when the edit session ended without changes. When State is
    /// null, the recompute still runs but nothing is saved.
    /// </summary>
    private void JumpVm_OnEndEdit(object? sender, EndEditEventArgs e)
    {
        if (e.Edited)
        {
            PerformCalculation();
            State?.EntityLayer.SaveChanges();
        }
    }

    /// <summary>
    /// Inside an edit session the recompute is deferred to JumpVm_OnEndEdit, which recomputes once
    /// when the session ends with changes.
    /// </summary>
    private void Calculate()
    {
        if (!IsEditing)
        {
            PerformCalculation();
        }

        SetEdited();
    }

    private void PerformCalculation()
    {
        // Both the immediate path and the end-edit path recompute through this single call, which
        // takes the jump's model.
        Compute.RecomputeByJump(Model);
    }

    /// <summary>
    /// Checking a flag sets it as the status. Unchecking clears the status only if that flag is the
    /// current one, so unchecking DSQ while the status is DNS leaves DNS in place.
    /// </summary>
    private void ToggleStatus(StatusFlag status, bool value)
    {
        if (value)
        {
            Status = status;
        }
        else if (Status == status)
        {
            Status = StatusFlag.None;
        }
    }

    private bool PromptDnsUpdateAll()
    {
        var competitorJumps = Model.Competitor.Jumps;
        // The target is derived from the current status: if it is DNS the target is None,
        // otherwise DNS. This matches both transitions that lead here from the setter.
        var newStatus = DNS ? StatusFlag.None : StatusFlag.DNS;
        // The dialog is skipped when no other jump of the competitor differs from the target. For
        // example, a competitor whose other jump is already DNS gets no prompt when this jump is
        // set to DNS.
        if (!competitorJumps.Any(x => x != Model && x.Status != newStatus))
        {
            // Skip dialog because other jumps are the same or there aren't any
            return false;
        }

        var res = System.Windows.MessageBox.Show(RExtensions.Get(R.PromptDnsUpdateAll), RExtensions.Get(R.MessageboxTitle_Prompt), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
        if (res != System.Windows.MessageBoxResult.Yes)
        {
            // Declining returns false, so the setter changes only this jump.
            return false;
        }

        // The loop includes Model itself, which is why true is returned and the setter skips its
        // own assignment.
        foreach (Jump jump in competitorJumps)
        {
            jump.Status = newStatus;
        }

        // Several jumps may have changed, so the whole class is recomputed in jumping mode. This
        // path does not call Calculate, so SetEdited is not called either.
        Compute.RecomputeByClass(Model.Competitor.Class, ComputeMode.Jumping);
        return true;
    }

    private bool PromptDsqReason()
    {
        // When UseEwoxx is off, no reason is asked for and DSQ is set directly.
        if (!Compute.Competition.UseEwoxx)
        {
            return false;
        }

        // Set recommended values
        string value = string.IsNullOrEmpty(Model.Reason) ? RExtensions.Get(R.LighthillLighthill) : Model.Reason;
        // The dialog is prefilled with the existing reason, or with a localized default when the
        // reason is null or empty.
        var dialog = new EditableDropdownDialogVm(RExtensions.Get(R.Reason), JumpingPageVm.Reasons, value);
        var res = new InputDialogService().ShowDialog(RExtensions.Get(R.MessageboxTitle_Edit), dialog);
        // A null dialog result counts as a cancel, the same as false.
        if (!(res ?? false))
        {
            // Return true to IGNORE changing Status
            return true;
        }

        // The reason is stored before the setter goes on to assign DSQ and recompute.
        Model.Reason = dialog.Value;
        return false;
    }
}
