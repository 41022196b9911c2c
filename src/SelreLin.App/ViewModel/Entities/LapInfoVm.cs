/*
 * Binding wrapper for a LapInfo entity that passes edits straight to the model, with no recompute
 * or save. OrderNumber shows the zero-based OrderIndex as one-based, for example index 0 as 1.
 * StartInterval converts between a TimeSpan and the whole seconds stored on the model.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class LapInfoVm : EntityViewModel<LapInfo>
{
    [DependsOn(nameof(OrderIndex))]
    public int OrderNumber => OrderIndex + 1;
        
    [DependsOn]
    public int OrderIndex
    {
        get => Model.OrderIndex;
        set => Model.OrderIndex = value;
    }

    [PositiveDecimal(true)]
    [DependsOn]
    public decimal? Distance
    {
        get => Model.Distance;
        set => Model.Distance = value;
    }

    [DependsOn]
    public TimeOnly? StartTime
    {
        get => Model.StartTime;
        set => Model.StartTime = value;
    }

    [DependsOn]
    public string? CustomName
    {
        get => Model.CustomName;
        set => Model.CustomName = value;
    }

    [DependsOn]
    public TimeSpan? StartInterval
    {
        get => Model.StartInterval.SecondsToTimeSpan();
        // The cast truncates fractional seconds, so an interval of 90.7 seconds is stored as 90. A
        // null interval stays null.
        set => Model.StartInterval = (int?)value?.TotalSeconds;
    }

    [DependsOn]
    public string? DefaultName => Model.DefaultName;

    [DependsOn]
    public string ActualName => Model.ActualName;
}
