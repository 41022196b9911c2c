/*
 * Dialog window code-behind that loads its XAML layout and places itself with SetCursorOffset when
 * OnPosition runs.
 */
using System.Windows;
using SelreLin.MVVM.Services;


namespace SelreLin.App.View.Dialogs
{

    public partial class CompactSecondsDialogView : DialogWindow
    {

        public CompactSecondsDialogView() : base()
        {
            InitializeComponent();
        }

        protected override void OnPosition()
        {
            // The horizontal offset is minus half ActualWidth and the vertical one is -68, so a
            // 300-wide window passes (-150, -68).
            this.SetCursorOffset(
                  -this.ActualWidth / 2,
                  -68.0);
        }

    }
}
