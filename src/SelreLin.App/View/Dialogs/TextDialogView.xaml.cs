/*
 * Loads the XAML-defined dialog and adds no positioning override.
 */
using System.Windows;

namespace SelreLin.App.View.Dialogs;

public partial class TextDialogView
{
    public TextDialogView()
    {
        InitializeComponent();
    }
}
