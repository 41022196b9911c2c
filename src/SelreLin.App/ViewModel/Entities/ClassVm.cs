/*
 * Exposes a Class entity to the UI. Most properties pass straight through to Model, and a few
 * clamp values or convert units on the way in. The three object-typed properties ending in Model
 * replace a reference through SafeSetOrClear and then persist through Repository.EntityLayer. Hill
 * and MasterClass resolve their view models from the repository on every read. The computed
 * section reads values the model derives from stored and linked data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SelreLin.App.Data.Entities;
using SelreLin.Core.Data;
using SelreLin.Core.ViewModel;
using SelreLin.Localization.Properties;
using SelreLin.Lib.Extensions;
using SelreLin.MVVM;
using SelreLin.MVVM.Attributes;

namespace SelreLin.App.ViewModel.Entities;

[Serializable]
public class ClassVm : EntityViewModel<Class>
{
    [DependsOn(nameof(Hill))]
    public object HillModel
    {
        get => Model.Hill;
        set
        {
            // The follow-up call runs only when SafeSetOrClear reports a change. A hill change
            // goes through ChangeClassHill with the model and its new hill, not through a plain
            // SaveChanges.
            if (SafeSetOrClear(value, x => x.Hill))
            {
                Repository.EntityLayer.ChangeClassHill(Model, Model.Hill);
            }
        }
    }

    [DependsOn(nameof(Course))]
    public object CourseModel
    {
        get => Model.Course;
        set
        {
            // After a successful set the change is saved at once. Plain properties such as Name
            // only write to the model.
            if (SafeSetOrClear(value, x => x.Course))
            {
                Repository.EntityLayer.SaveChanges();
            }
        }
    }

    [DependsOn(nameof(MasterClass))]
    public object MasterClassModel
    {
        get => Model.MasterClass;
        set
        {
            // This works like CourseModel: a successful set of the master class is saved
            // immediately.
            if (SafeSetOrClear(value, x => x.MasterClass))
            {
                Repository.EntityLayer.SaveChanges();
            }
        }
    }


    // Main

    [Required(ErrorMessage = "Required")]
    [DependsOn]
    public string Name
    {
        get => Model.Name;
        set => Model.Name = value;
    }

    [DependsOn(nameof(Hill))]
    public HillVm Hill => Model.Hill?.FindVm<HillVm>(Repository);

    [DependsOn(nameof(MasterClass))]
    public MasterClassVm MasterClass => Model.MasterClass?.FindVm<MasterClassVm>(Repository);

    [DependsOn]
    public bool Ranked
    {
        get => Model.Ranked;
        set => Model.Ranked = value;
    }

    [PositiveInt(false)]
    [DependsOn]
    public int ExtraCompetitors
    {
        get => Model.ExtraCompetitors;
        // Only the upper bound is enforced here, so 150 is stored as 100. Smaller values,
        // including negative ones, pass through unchanged.
        set => Model.ExtraCompetitors = Math.Min(value, 100);
    }

    [BibNumber]
    [DependsOn]
    public int? GroupBib
    {
        get => Model.GroupBib;
        set => Model.GroupBib = value;
    }

    [BibNumber]
    [DependsOn]
    public int? FirstBib
    {
        get => Model.FirstBib;
        set => Model.FirstBib = value;
    }

    [BibNumber]
    [DependsOn]
    public int? LastBib
    {
        get => Model.LastBib;
        set => Model.LastBib = value;
    }

    [DependsOn]
    public int? CrotchExtra
    {
        get => Model.CrotchExtra;
        set => Model.CrotchExtra = value;
    }

    [PositiveDecimal]
    [DependsOn]
    public decimal? CombinedDistance
    {
        get => Model.CombinedDistance;
        set => Model.CombinedDistance = value;
    }

    [DependsOn]
    public int? CombinedLaps
    {
        get => Model.CombinedLaps;
        set => Model.CombinedLaps = value;
    }

    [PositiveDecimal]
    [DependsOn]
    public decimal? CombinedPointFactor
    {
        get => Model.CombinedPointFactor;
        set => Model.CombinedPointFactor = value;
    }

    [DependsOn]
    public TimeOnly? CombinedStartTime
    {
        get => Model.CombinedStartTime;
        set => Model.CombinedStartTime = value;
    }

    [DependsOn]
    public TimeSpan? CombinedWave1
    {
        // The model stores whole seconds. The getter turns them into a TimeSpan, and the setter
        // truncates fractions, so 90.7 seconds is stored as 90. Null stays null in both
        // directions.
        get => Model.CombinedWave1.SecondsToTimeSpan();
        set => Model.CombinedWave1 = (int?)value?.TotalSeconds;
    }

    [DependsOn]
    public TimeSpan? CombinedWave2
    {
        get => Model.CombinedWave2.SecondsToTimeSpan();
        set => Model.CombinedWave2 = (int?)value?.TotalSeconds;
    }

    [DependsOn]
    public KombiMode KombiMode
    {
        get => Model.KombiMode;
        set => Model.KombiMode = value;
    }


    // Computed
    [DependsOn(DependsOnContext.Default, nameof(Ranked), nameof(ForceRanked))]
    public bool ActualRanked
    {
        // Reading returns the derived value, but writing sets the stored Ranked flag. The value
        // read back is whatever Model.ActualRanked computes from that flag.
        get => Model.ActualRanked;
        set => Model.Ranked = value;
    }

    [DependsOn(nameof(ForceRanked), "Competition|EnableTeams")]
    public bool ForceRanked => Model.ForceRanked;

    [DependsOn]
    public int ActualCrotchExtra => Model.ActualCrotchExtra;

    [DependsOn(nameof(Hill) + @".Name")]
    public string HillName => Model.Hill?.Name;

    [DependsOn(DependsOnContext.Default, nameof(MasterClass) + @".DisplayName")]
    public string MasterClassName => MasterClass?.DisplayName;

    [DependsOn(DependsOnContext.Default, "Model|" + nameof(Course) + @".Name", nameof(MasterClass) + @".CourseName")]
    public string CourseName => Model.ActualCourse?.Name;

    [DependsOn(DependsOnContext.Default, nameof(CombinedLaps), nameof(CombinedDistance),
        "Model|" + nameof(Course) + "." + nameof(Course.Distance),
        nameof(MasterClass) + "." + nameof(MasterClass.ActualDistance)
    )]
    public decimal? ActualDistance => Model.ActualDistance;

    [DependsOn(DependsOnContext.Default, nameof(Hill) + "." + nameof(Hill.KPoint))]
    [DependsOn(nameof(Name))]
    public string DisplayName => Model.DisplayName;
    
}
