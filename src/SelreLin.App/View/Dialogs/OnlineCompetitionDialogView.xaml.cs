/*
 * Offsets the dialog horizontally by minus half its rendered width (300 gives -150), and
 * vertically by -50.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class OnlineCompetitionDialogView
{
    public OnlineCompetitionDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -50);
    }
}
