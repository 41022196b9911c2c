/*
 * Code-behind for the about dialog; it only loads its XAML.
 */
namespace SelreLin.App.View.Dialogs;

public partial class AboutDialogView
{
    public AboutDialogView()
    {
        InitializeComponent();
    }
}
