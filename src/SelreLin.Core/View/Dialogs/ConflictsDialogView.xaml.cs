/*
 * Code-behind of the conflicts dialog; the constructor only loads the XAML.
 */
namespace SelreLin.Core.View.Dialogs;

public partial class ConflictsDialogView
{
    public ConflictsDialogView()
    {
        InitializeComponent();
    }
}
