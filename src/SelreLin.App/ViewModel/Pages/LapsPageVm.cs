/*
 * Backs the laps page. Classes are listed by name, and the laps view is sorted by OrderIndex and
 * filtered to the selected class. The filter reads SelectedClass each time the view refreshes, so
 * every change to the selection or to the laps list is followed by Laps.Refresh().
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Util;

namespace SelreLin.App.ViewModel.Pages;

/// <summary>The cross-country laps of the competition's classes.</summary>
public partial class LapsPageVm : CompetitionViewModel.CompetitionPageBase
{
    private ClassVm? _selectedClass;

    public LapsPageVm(CompetitionViewModel competitionContext) : base(competitionContext)
    {
        Classes = VmRepo.Classes.WrapView(x => x.Name);
        // The predicate captures SelectedClass by reference to this object, not by value, so a
        // refresh picks up the current selection. With no class selected, only laps whose class is
        // null pass.
        Laps = VmRepo.LapsInfo.WrapView(x => x.OrderIndex, x => x.Model.Class == SelectedClass?.Model);
    }

    public ViewWrapper<ClassVm> Classes { get; }

    public ViewWrapper<LapInfoVm> Laps { get; }

    public ClassVm? SelectedClass
    {
        get => _selectedClass;
        set
        {
            if (SetProperty(ref _selectedClass, value))
                Laps.Refresh();
        }
    }

    public void Focused()
    {
        // On focus, the first class in name order is selected when none is selected yet. The
        // explicit refresh also covers the case where the selection did not change.
        SelectedClass ??= Classes.View.Cast<ClassVm>().FirstOrDefault();
        Laps.Refresh();
    }

    [RelayCommand]
    private void AddLap()
    {
        var cls = SelectedClass?.Model;
        // Nothing is added without a selected class or once the class already has MaxLaps laps.
        if (cls == null || cls.LapsInfo.Count >= LapInfo.MaxLaps)
            return;

        EntityLayer.AddLapInfo(new LapInfo(cls));
        Laps.Refresh();
    }

    [RelayCommand]
    private void DeleteLap(LapInfoVm? item)
    {
        // A null item or a declined confirmation leaves the laps unchanged.
        if (item == null || !DialogUtils.ShowDeleteConfirmation(R.Lap.Get(), item.ActualName))
            return;

        EntityLayer.RemoveLapsInfo(item.Model);
        Laps.Refresh();
    }

    public override void Dispose()
    {
        // Both views are detached before the base dispose so they stop following the repository.
        Classes.Detach();
        Laps.Detach();
        base.Dispose();
    }
}
