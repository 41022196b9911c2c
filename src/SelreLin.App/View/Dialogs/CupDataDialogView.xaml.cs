/*
 * Dialog window code-behind: the constructor loads the XAML layout, and the OnPosition override
 * hands SetCursorOffset offsets computed from the window's own width.
 */
using System.Windows;
using SelreLin.App.ViewModel.Dialogs;
using SelreLin.MVVM.Services;
using System.Windows.Controls;
using SelreLin.App.ViewModel;

namespace SelreLin.App.View.Dialogs
{
    public partial class CupDataDialogView : DialogWindow
    {

        public CupDataDialogView() : base()
        {
            InitializeComponent();
        }

        protected override void OnPosition()
        {
            // ActualWidth is the laid-out width, so the offset follows the rendered size; a
            // 500-wide window passes (-250, -50).
            this.SetCursorOffset(
                  -this.ActualWidth / 2,
                  -50.0);
        }

    }
}
