/*
 * Dialog window code-behind that loads its XAML layout and overrides OnPosition to call
 * SetCursorOffset.
 */
using SelreLin.MVVM.Services;
using System.Windows;

namespace SelreLin.App.View.Dialogs
{
    public partial class FisXmlDialogView : DialogWindow
    {
        public FisXmlDialogView() : base()
        {
            InitializeComponent();
        }

        protected override void OnPosition()
        {
            // The shift is three quarters of ActualWidth plus a fixed -50, so a 200-wide window
            // passes (-150, -50).
            this.SetCursorOffset(
                  -this.ActualWidth * 3.0 / 4.0,
                  -50.0);
        }

    }
}
