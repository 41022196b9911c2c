/*
 * View model of the conflicts dialog. It exposes the resolver's own Conflict objects, so changes
 * to UseNew reach ConflictsResolver.Resolve. The generated Accept and Cancel commands raise
 * RequestCloseDialog with true or false.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;

namespace SelreLin.Core.ViewModel.Dialogs;

public partial class ConflictsDialogVm(IReadOnlyList<ConflictsResolver.Conflict> conflicts) : ViewModelBase, IDialogResultVmHelper
{
    public IReadOnlyList<ConflictsResolver.Conflict> Conflicts { get; } = conflicts;

    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    [RelayCommand]
    private void Accept() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));

    [RelayCommand]
    private void Cancel() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
}
