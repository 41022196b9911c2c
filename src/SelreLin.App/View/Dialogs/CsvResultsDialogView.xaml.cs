/*
 * Dialog window code-behind that loads its XAML layout and overrides OnPosition to call
 * SetCursorOffset.
 */
using System.Windows;
using SelreLin.MVVM.Services;

namespace SelreLin.App.View.Dialogs
{
    public partial class CsvResultsDialogView : DialogWindow
    {
        public CsvResultsDialogView() : base()
        {
            InitializeComponent();
        }

        protected override void OnPosition()
        {
            // The horizontal shift is three quarters of the rendered width, so a 400-wide window
            // passes (-300, -50).
            this.SetCursorOffset(
                  -this.ActualWidth * 3.0 / 4.0,
                  -50.0);
        }

    }
}
