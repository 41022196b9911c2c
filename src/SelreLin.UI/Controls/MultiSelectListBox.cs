/*
 * After each selection change, copies the selection into SelectedItemsList as a new list. When a
 * list is set through the binding, and again on load, it selects that list's items. The _syncing
 * flag stops each direction from triggering the other.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SelreLin.UI.Controls;

/// <summary>
/// List box whose selected items can be bound (two-way) as a list.
/// </summary>
public class MultiSelectListBox : ListBox
{
    public static readonly DependencyProperty SelectedItemsListProperty = DependencyProperty.Register(nameof(SelectedItemsList),
        typeof(IList), typeof(MultiSelectListBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((MultiSelectListBox)d).SelectFromList()));

    private bool _syncing;

    public MultiSelectListBox()
    {
        Loaded += (_, _) => SelectFromList();
    }

    public IList? SelectedItemsList
    {
        get => (IList?)GetValue(SelectedItemsListProperty);
        set => SetValue(SelectedItemsListProperty, value);
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        if (_syncing) return;
        _syncing = true;
        // A new list instance is assigned each time, so the binding sees a changed value.
        SelectedItemsList = SelectedItems.Cast<object>().ToList();
        _syncing = false;
    }

    private void SelectFromList()
    {
        // In single selection mode the incoming list is ignored, since SetSelectedItems works only
        // when multiple selection is allowed.
        if (_syncing || SelectionMode == SelectionMode.Single) return;
        _syncing = true;
        var wanted = SelectedItemsList?.Cast<object>().ToList() ?? [];
        SetSelectedItems(wanted);
        _syncing = false;
    }
}

/// <summary>
/// Toggle button used as an on/off switch in the toolbars.
/// </summary>
public class IconToggleButton : System.Windows.Controls.Primitives.ToggleButton
{
}
