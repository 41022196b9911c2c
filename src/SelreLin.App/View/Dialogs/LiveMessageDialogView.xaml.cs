/*
 * Offsets the dialog horizontally by minus half its rendered width, and vertically by -50.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class LiveMessageDialogView
{
    public LiveMessageDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -50);
    }
}
