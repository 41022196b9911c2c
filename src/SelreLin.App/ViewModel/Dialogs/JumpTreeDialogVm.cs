/*
 * Shows a competition's rounds as a tree of jumps and lets the user pick one jump, closing with a
 * true or false result. Round nodes follow RoundsOrdered, and each node's jumps are sorted when it
 * is built. The SelectedItemChanged command scans the jump nodes' IsSelected flags to set
 * SelectedItem, which in turn drives CanSubmit.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.App.Business;
using SelreLin.App.Data.Entities;
using SelreLin.App.ViewModel.Entities;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
namespace SelreLin.App.ViewModel.Dialogs;

public partial class JumpTreeDialogVm : ViewModelBase, IDialogResultVmHelper
{
    private Jump _selectedItem;

    public JumpTreeDialogVm(CompetitionState state)
    {
        Items = state.Competition.RoundsOrdered
            .Select(x => new TreeRoundItemVm(state.Compute, x))
            .ToList();
    }

    public List<TreeRoundItemVm> Items { get; }

    public Jump SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(_selectedItem, value)) return;
            _selectedItem = value;
            // CanSubmit is derived from SelectedItem, so it must be re-notified here.
            OnPropertyChanged(nameof(CanSubmit));
            OnPropertyChanged();
        }
    }

    public bool CanSubmit => SelectedItem != null;

    public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

    [RelayCommand]
    private void SelectedItemChanged()
    {
        // Takes the first flagged jump in round order, then jump order; round flags are ignored,
        // and no flagged jump gives null, which disables submit.
        SelectedItem = Items.SelectMany(x => x.Jumps).FirstOrDefault(x => x.IsSelected)?.Jump;
    }

    [RelayCommand]
    private void Submit()
    {
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(result: true));
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(result: false));
    }
}

public class TreeRoundItemVm
{
    public TreeRoundItemVm(Computation.ComputeContext compute, Round round)
    {
        Name = round.Name;
        // Jumps are ordered by the Order that compute.GetNull yields for the competitor's first
        // jump, lowest Trial then OrderIndex; null keys sort first under the default comparer.
        Jumps = round.Jumps
            .OrderBy(x => compute.GetNull(x.Competitor.Jumps
                .OrderBy(j => j.Round.Trial)
                .ThenBy(j => j.Round.OrderIndex)
                .FirstOrDefault())?.Order)
            .Select(x => new TreeJumpItemVm(x))
            .ToList();
    }

    public string Name { get; }

    public List<TreeJumpItemVm> Jumps { get; }

    /// <summary>
    /// Plain auto-property with no change notification.
    /// </summary>
    public bool IsSelected { get; set; }
}

public class TreeJumpItemVm
{
    public TreeJumpItemVm(Jump jump)
    {
        Jump = jump;
        // The node's name is fixed at construction from the competitor's view model.
        Name = jump.Competitor.FindVm<CompetitorVm>().DisplayName;
    }

    public Jump Jump { get; }

    public string Name { get; }

    public bool IsSelected { get; set; }
}
