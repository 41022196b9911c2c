/*
 * Backs the sign-in dialog. It holds the email and password, tries a web sign-in on submit and
 * raises RequestCloseDialog with true on success or false on cancel. Failures keep the dialog open
 * and put a message into LoginError.
 */
using CommunityToolkit.Mvvm.Input;
using SelreLin.Core.Net;
using SelreLin.Core.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.Services;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System;

namespace SelreLin.Core.ViewModel.Dialogs;

public partial class UserDialogVm : ViewModelBase, IDialogResultVmHelper
{
    private string _email;
    private string _password;
    private string _loginError;

    public UserDialogVm(string email)
    {
        Email = email;
    }

    [Required(ErrorMessage = "Required")]
    public string Email
    {
        get => _email;
        set
        {
            // The comparison is ordinal, so a change in letter case counts as a new value.
            if (string.Equals(_email, value, StringComparison.Ordinal))
            {
                return;
            }

            _email = value;
            // HasEmail depends on Email, so its notification goes out together with every email
            // change.
            OnPropertyChanged(nameof(HasEmail));
            OnPropertyChanged(nameof(Email));
        }
    }

    [Required(ErrorMessage = "Required")]
    public string Password
    {
        get=> _password;
        set
        {
            if (string.Equals(_password, value, StringComparison.Ordinal))
            {
                return;
            }

            _password = value;
            OnPropertyChanged(nameof(Password));
        }
    }

    public string LoginError
    {
        get=> _loginError;
        set
        {
            if (string.Equals(_loginError, value, StringComparison.Ordinal))
            {
                return;
            }

            _loginError = value;
            OnPropertyChanged(nameof(LoginError));
        }
    }

    public bool HasEmail => !string.IsNullOrEmpty(Email);

    public event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;

    [RelayCommand]
    private async Task Submit()
    {
        // Returns without doing anything while validation errors, such as a missing required
        // field, are present.
        if (HasError)
        {
            return;
        }

        try
        {
            // A false result means the credentials were rejected and shows the invalid email or
            // password message. An exception shows the general login failure message. In both
            // cases the dialog stays open.
            if (await WebSession.Instance.SignInAsync(Email, Password))
            {
                RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
            }
            else
            {
                LoginError = R.MsgInvalidEmailPassword.Get();
            }
        }
        catch
        {
            LoginError = R.MsgLoginFailed.Get();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false));
    }
}
