/*
 * Wraps a ClassRound entity for UI binding. PreInit resolves the linked class and round view
 * models from the repository, most properties read and write the model directly, and the computed
 * properties read derived values from the model.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.Core.ViewModel;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class ClassRoundVm : EntityViewModel<ClassRound>
{
    protected override void PreInit()
    {
        // Class and Round are set only here, so they keep the view models resolved at
        // initialisation.
        Class = Model.Class.FindVm<ClassVm>(Repository);
        Round = Model.Round.FindVm<RoundVm>(Repository);
    }

    public ClassVm Class { get; private set; }

    public RoundVm Round { get; private set; }


    [DependsOn]
    public int OrderIndex
    {
        get => Model.OrderIndex;
        set => Model.OrderIndex = value;
    }

    [DependsOn]
    public int? BaseGate
    {
        get => Model.BaseGate;
        set => Model.BaseGate = value;
    }

    [DependsOn(DependsOnContext.Default, nameof(AllowRankedStartingOrder))]
    [DependsOn]
    public bool OrderRanked
    {
        // Returns false whenever ranked starting order is not allowed, even if the stored flag is
        // true. The setter writes the raw flag, so a value of true can read back as false.
        get => Model.OrderRanked && AllowRankedStartingOrder;
        set => Model.OrderRanked = value;
    }

    [DependsOn]
    public bool EnableWind
    {
        get => Model.EnableWind;
        set => Model.EnableWind = value;
    }

    [PositiveInt]
    [DependsOn]
    public int? QualifiedNumber
    {
        get => Model.QualifiedNumber;
        set => Model.QualifiedNumber = value;
    }

    [DependsOn(nameof(OrderIndex))]
    public int OrderNumber => Model.OrderIndex + 1;

    [DependsOn(nameof(Class) + "|" + nameof(ClassVm.ActualRanked), nameof(Round) + "|" + nameof(RoundVm.Trial),
        nameof(Round) + "|" + nameof(RoundVm.OrderIndex))]
    public bool AllowRankedStartingOrder => Model.AllowRankedStartingOrder;

    [DependsOn(nameof(QualifiedNumber), nameof(Class) + "|" + nameof(ClassVm.ActualRanked),
        "Competition|Type")]
    public bool EnableJumpingQualification => Model.EnableJumpingQualification;
}
