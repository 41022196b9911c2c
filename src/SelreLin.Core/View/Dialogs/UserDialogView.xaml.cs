/*
 * Copies the PasswordBox text into UserDialogVm.Password on each change, because
 * PasswordBox.Password is not a dependency property and cannot be bound.
 */
using System.Windows;
using System.Windows.Controls;
using SelreLin.Core.ViewModel.Dialogs;

namespace SelreLin.Core.View.Dialogs;

public partial class UserDialogView
{
    public UserDialogView()
    {
        InitializeComponent();
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is UserDialogVm vm) vm.Password = ((PasswordBox)sender).Password;
    }
}
