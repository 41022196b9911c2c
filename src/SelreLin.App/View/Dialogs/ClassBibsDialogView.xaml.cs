/*
 * Dialog window code-behind that loads its XAML layout and overrides OnPosition to place itself
 * through SetCursorOffset.
 */
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.MVVM.Services;
using System.Windows;

namespace SelreLin.App.View.Dialogs
{

    public partial class ClassBibsDialogView : DialogWindow
    {
        public ClassBibsDialogView() : base()
        {
            InitializeComponent();
        }

        protected override void OnPosition()
        {
            // The offsets are minus half the rendered width and -50, so a 400-wide window passes
            // (-200, -50).
            this.SetCursorOffset(
                  -this.ActualWidth / 2,
                  -50.0);
        }

    }
}
