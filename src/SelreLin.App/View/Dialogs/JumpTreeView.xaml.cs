/*
 * Code-behind for a tree dialog: selecting a node toggles its expansion, and each selection change
 * hands the chosen node's jump to the dialog's view model.
 */
using System.Windows;
using System.Windows.Controls;
using SelreLin.App.ViewModel.Dialogs;

namespace SelreLin.App.View.Dialogs;

public partial class JumpTreeView
{
    public JumpTreeView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -50);
    }

    private void TreeView_Selected(object sender, RoutedEventArgs e)
    {
        // Only an unhandled event from a TreeViewItem toggles it; marking it handled keeps later
        // handlers on the route from acting on the same selection.
        if (e.OriginalSource is not TreeViewItem tvi || e.Handled)
        {
            return;
        }

        tvi.IsExpanded = !tvi.IsExpanded;
        e.Handled = true;
    }

    /// <summary>
    /// A cleared selection, or a node whose value is not a TreeJumpItemVm, sets SelectedItem to
    /// null.
    /// </summary>
    private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        ((JumpTreeDialogVm)DataContext).SelectedItem = (e.NewValue as TreeJumpItemVm)?.Jump;
    }
}
