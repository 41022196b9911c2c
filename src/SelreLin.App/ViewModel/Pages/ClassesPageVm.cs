/*
 * A page view model lists the rounds and, for the selected round, its class rounds. From it the
 * user can reorder classes, clear a class's results, copy gates from the previous round and update
 * the order-ranked state. Both lists are wrapped views over VmRepo collections, and the class list
 * filters on SelectedRound, so every selection change must refresh it. Refresh runs on Focused,
 * reloads both views and picks the first ordered round when none is selected. Changes go through
 * EntityLayer or State, with MessageBox confirmations first, and Dispose detaches both views.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using System.Windows;

namespace SelreLin.App.ViewModel.Pages;

public partial class ClassesPageVm : CompetitionViewModel.CompetitionPageBase
{
    private RoundVm? _selectedRound;

    public ClassesPageVm(CompetitionViewModel competitionContext)
        : base(competitionContext)
    {
        Rounds = VmRepo.Rounds.WrapView(x => x.OrderIndex);

        // With teams enabled, classes sort by the class's GroupBib, otherwise by the class round's
        // OrderIndex. Only class rounds of SelectedRound pass the filter, so with no round
        // selected the list is empty.
        Classes = VmRepo.ClassRounds
            .WrapView(x => x.Model.Competition.EnableTeams ? x.Model.Class.GroupBib : x.Model.OrderIndex
                , x => SelectedRound != null && x.Model.Round == SelectedRound.Model);
    }

    public ViewWrapper<RoundVm> Rounds { get; }

    public ViewWrapper<ClassRoundVm> Classes { get; }

    /// <summary>
    /// True only for a round after the first, because gates come from the round whose OrderIndex is
    /// one lower. A null selection gives false.
    /// </summary>
    public bool CanCopyGates => SelectedRound?.OrderIndex > 0;

    public RoundVm? SelectedRound
    {
        get => _selectedRound;
        set
        {
            // Classes is refreshed last because its filter reads SelectedRound. The other
            // notifications make bindings on CanCopyGates and both commands re-read them.
            if (Equals(_selectedRound, value))
                return;

            _selectedRound = value;
            OnPropertyChanged(nameof(CanCopyGates));
            OnPropertyChanged(nameof(CopyGatesCommand));
            OnPropertyChanged(nameof(AnyOrderRankedToggledCommand));
            OnPropertyChanged(nameof(SelectedRound));
            Classes.Refresh();
        }
    }

    public bool CustomClassOrder
    {
        get => Competition.CustomClassOrder;
        set
        {
            if (CustomClassOrder == value) return;
            var apply = true;
            // Only switching the custom order off while class orders differ between rounds asks
            // for confirmation. Switching on, or off with identical orders, applies directly.
            if (!value && !Competition.Model.AllClassOrdersSame())
            {
                var r = MessageBox.Show(R.StartAUsOrDontChange.Get(), R.AskForConfirmation.Get()
                    , MessageBoxButton.YesNo, MessageBoxImage.Warning);
                apply = r == MessageBoxResult.Yes;
            }
            if (apply)
            {
                Competition.CustomClassOrder = value;
                EntityLayer.CopyClassOrderFromFirst(Competition.Model);
                Refresh();
            }
            // Raised even when the user declines, so a bound toggle falls back to the unchanged
            // value.
            OnPropertyChanged(nameof(CustomClassOrder));
        }
    }

    #region Commands
    [RelayCommand]
    private void MoveClassUp(ClassRoundVm item)
    {
        if (item == null) return;
        var r = EntityLayer.MoveClassUp(item.Model);
        // The view is refreshed only when EntityLayer reports that a move happened.
        if (r) Classes.Refresh();
    }

    [RelayCommand]
    private void MoveClassDown(ClassRoundVm item)
    {
        if (item == null) return;
        var r = EntityLayer.MoveClassDown(item.Model);
        if (r) Classes.Refresh();
    }

    [RelayCommand]
    private void DeleteClassResults(ClassRoundVm item)
    {
        if (item == null) return;
        var v = string.Format(R.DeleteAllResultsForClassInRound.Get(), item.Class?.Name, item.Round?.Name);
        // Cancel is the default button, so a plain Enter keeps the results.
        var r = MessageBox.Show(v, R.Delete.Get(), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
        if (r == MessageBoxResult.OK)
            State.ResetClassResults(item.Model);
    }

    [RelayCommand]
    private void CopyGates()
    {
        Round? round = SelectedRound?.Model;
        // For a selected round with OrderIndex 2, other is the round with OrderIndex 1. The guard
        // below also stops when no such round exists.
        var other = State.Competition.Rounds.FirstOrDefault(x => x.OrderIndex == round?.OrderIndex - 1);
        if (!CanCopyGates || round == null || other == null) return;

        var result = MessageBox.Show(R.StartAUsOrDontChange.Get(), R.CopyGates.Get()
            , MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result == MessageBoxResult.Yes) round.CopyGatesFrom(other);
    }

    [RelayCommand]
    private void AnyOrderRankedToggled()
    {
        if (SelectedRound == null) return;

        SelectedRound.UpdateAllOrderRankedState();
    }
    #endregion

    public void Focused()
    {
        Refresh();
    }

    private void Refresh()
    {
        Rounds.Refresh();
        Classes.Refresh();
        // Assigning SelectedRound runs its setter, which refreshes Classes again with the new
        // filter.
        if (SelectedRound is null)
            SelectedRound = State.Competition.RoundsOrdered.FirstOrDefault()?.FindVm<RoundVm>();

        SelectedRound?.UpdateAllOrderRankedState();
    }

    public override void Dispose()
    {
        Rounds.Detach();
        Classes.Detach();
        base.Dispose();
    }
}
