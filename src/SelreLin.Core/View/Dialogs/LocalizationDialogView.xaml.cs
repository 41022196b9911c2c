/*
 * Code-behind of the localization dialog; the constructor only loads the XAML.
 */
namespace SelreLin.Core.View.Dialogs;

public partial class LocalizationDialogView
{
    public LocalizationDialogView()
    {
        InitializeComponent();
    }
}
