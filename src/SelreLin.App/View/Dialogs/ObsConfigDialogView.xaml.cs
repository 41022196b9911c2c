/*
 * Offsets the dialog horizontally by minus half its rendered width, and vertically by -150.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class ObsConfigDialogView
{
    public ObsConfigDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -150);
    }
}
