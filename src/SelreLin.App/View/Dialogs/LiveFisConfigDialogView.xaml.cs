/*
 * Offsets the dialog by minus three quarters of its rendered width (400 gives -300) and -50.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class LiveFisConfigDialogView
{
    public LiveFisConfigDialogView()
    {
        InitializeComponent();
    }

    protected override void OnPosition()
    {
        SetCursorOffset(-ActualWidth * 3/4, -50);
    }
}
