using SelreLin.App.Reporting;
using SelreLin.MVVM;

namespace SelreLin.App.ViewModel.Dialogs;

/// <summary>A report option of the report dialog: a check box that tells the dialog when it changes.</summary>
public class OptionVm : PropertyChangedBase
{
    private bool _value;
    private bool _enabled = true;

    public OptionVm(ReportOption option, string name, bool value)
    {
        Option = option;
        Name = name;
        _value = value;
    }

    public ReportOption Option { get; }

    public string Name { get; }

    public bool Value
    {
        get => _value;
        set
        {
            if (SetProperty(ref _value, value))
                ValueChanged?.Invoke(this, new OptionChangedEventArgs(Option, value));
        }
    }

    public bool Enabled
    {
        get => _enabled;
        set => SetProperty(ref _enabled, value);
    }

    public event EventHandler<OptionChangedEventArgs>? ValueChanged;
}
