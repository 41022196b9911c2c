/*
 * Lets a view model raise a request to close its dialog.
 */
using System;

namespace SelreLin.MVVM.Services
{
    public interface IDialogResultVmHelper
    {
        event EventHandler<RequestCloseDialogEventArgs> RequestCloseDialog;
    }
}
