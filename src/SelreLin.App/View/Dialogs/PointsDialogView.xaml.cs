/*
 * Offsets the dialog by minus three quarters of its rendered width (200 gives -150) and -50.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class PointsDialogView
{
    public PointsDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth * 3/4, -50);
    }
}
