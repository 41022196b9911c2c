/*
 * View model for a searchable selection dialog. It keeps the choice either as one SelectedItem or
 * as the untyped list that a multi-select control hands over, and it raises RequestCloseDialog
 * with true on submit or false on cancel.
 */
using System.Collections;
using CommunityToolkit.Mvvm.Input;
using SelreLin.MVVM.Services;

namespace SelreLin.MVVM.Dialogs;

/// <summary>
/// Lets the user pick one or more items from a list that can be searched.
/// </summary>
public class ListDialogVm<T> : ViewModelBase, IDialogResultVmHelper
{
    private T? _selectedItem;
    private IList _selectedList;

    public ListDialogVm(IEnumerable<T> items, string displayMember, ListSelectionMode selectionMode = ListSelectionMode.Single,
        IEnumerable<T>? selectedItems = null, Func<T, string?>? searchText = null)
    {
        // When no selector is given, search text falls back to each item's ToString.
        Items = new SearchableViewWrapper<T>(items.ToList(), null, searchText ?? (x => x?.ToString()));
        DisplayMemberPath = displayMember;
        SelectionMode = selectionMode;
        // Preselected items are copied into an object list; with none given, the list starts empty
        // rather than null.
        _selectedList = selectedItems?.Cast<object>().ToList() ?? [];
        SubmitCommand = new RelayCommand(Submit);
        CancelCommand = new RelayCommand(() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false)));
    }

    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    public SearchableViewWrapper<T> Items { get; }

    public string DisplayMemberPath { get; }

    public ListSelectionMode SelectionMode { get; }

    public T? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    /// <summary>The selected items as the list control hands them over.</summary>
    public IList SelectedList
    {
        get => _selectedList;
        set
        {
            _selectedList = value;
            OnPropertyChanged(nameof(SelectedList));
            // SelectedItems is derived from this list, so its change is raised as well.
            OnPropertyChanged(nameof(SelectedItems));
        }
    }

    /// <summary>
    /// Each read builds a new typed copy; an entry that is not a T throws when cast.
    /// </summary>
    public IEnumerable<T> SelectedItems => SelectedList.Cast<T>().ToList();

    public IRelayCommand SubmitCommand { get; }

    public IRelayCommand CancelCommand { get; }

    private void Submit()
    {
        // Submit does nothing until something is chosen, either a single item or at least one
        // entry in the list.
        if (SelectedItem == null && SelectedList.Count == 0)
            return;

        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }
}
