namespace SelreLin.MVVM.Services;

/// <summary>
/// Asks the dialog service to close the dialog of a view model with the given result.
/// </summary>
public class RequestCloseDialogEventArgs : EventArgs
{
    public RequestCloseDialogEventArgs(bool dialogResult)
    {
        DialogResult = dialogResult;
    }

    public RequestCloseDialogEventArgs(bool? result)
    {
        DialogResult = result;
    }

    public bool? DialogResult { get; }
}
