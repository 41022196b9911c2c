/*
 * Edits a client's connection settings: host, port, access code and a logging switch. The
 * constructor adds the inputs in that order and then copies the passed values into the bound
 * properties.
 */
using System.ComponentModel.DataAnnotations;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.Attributes;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs;

public class EwoxxClientDialogVm : InputDialogVm
{
    public EwoxxClientDialogVm(string? code, string? host, ushort port, bool logging)
    {
        AddInput(new TextDialogInput(nameof(Host), R.Host.Get()));
        // Port is a ushort, so it holds only 0 to 65535.
        AddInput(new NumberDialogInput(nameof(Port), R.Port.Get()));
        AddInput(new TextDialogInput(nameof(Code), R.Code.Get()));
        AddInput(new BoolDialogInput(nameof(Logging), R.Log.Get()));
        // Values are set after all inputs are added. Each setter raises a change only when the new
        // value differs, so a null code or host leaves the initial null in place without a
        // notification.
        Code = code;
        Host = host;
        Port = port;
        Logging = logging;
    }
    
    [Required]
    public string? Code
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    [Required]
    public string? Host
    {
        get => field;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public ushort Port
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }

    public bool Logging
    {
        get => field;
        set
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged();
        }
    }
}
