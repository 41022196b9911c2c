/*
 * Offsets by minus half the requested Width, not ActualWidth, and -68.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class ReportDialogView
{
    public ReportDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-Width / 2, -68);
    }
}
