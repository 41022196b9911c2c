/*
 * Positions the dialog by passing SetCursorOffset minus half its rendered width and a y offset of
 * -68.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class HillGatesDialogView
{
    public HillGatesDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -68);
    }
}
