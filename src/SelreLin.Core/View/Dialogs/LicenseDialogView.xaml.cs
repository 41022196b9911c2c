/*
 * Code-behind of the licence dialog; the constructor only loads the XAML.
 */
namespace SelreLin.Core.View.Dialogs;

public partial class LicenseDialogView
{
    public LicenseDialogView()
    {
        InitializeComponent();
    }
}
