using System.Windows;
using System.Windows.Controls;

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
        if (e.OriginalSource is not TreeViewItem tvi || e.Handled)
        {
            return;
        }

        tvi.IsExpanded = !tvi.IsExpanded;
        e.Handled = true;
    }
}
