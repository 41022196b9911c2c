using CommunityToolkit.Mvvm.Input;
using SelreLin.MVVM.Services;

namespace SelreLin.MVVM.Dialogs;

/// <summary>
/// Form dialog: each input is a row bound to a property of this view model.
/// Submit closes it with true when <see cref="CanSubmit"/> allows; Cancel closes it with false.
/// </summary>
public class InputDialogVm : ViewModelBase, IDialogResultVmHelper
{
    public InputDialogVm()
    {
        SubmitCommand = new RelayCommand(Submit);
        CancelCommand = new RelayCommand(() => RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(false)));
    }

    public event EventHandler<RequestCloseDialogEventArgs>? RequestCloseDialog;

    public List<DialogInput> Inputs { get; } = [];

    public IRelayCommand SubmitCommand { get; }

    public IRelayCommand CancelCommand { get; }

    protected void AddInput(DialogInput input) => Inputs.Add(input);

    /// <summary>Tells the view to build the rows anew after <see cref="Inputs"/> changed.</summary>
    protected void InputsChanged() => OnPropertyChanged(nameof(Inputs));

    /// <summary>Called on a successful submit, before the dialog closes.</summary>
    protected virtual void Closing()
    {
    }

    protected virtual bool CanSubmit() => !HasError;

    private void Submit()
    {
        if (!CanSubmit())
            return;

        Closing();
        RequestCloseDialog?.Invoke(this, new RequestCloseDialogEventArgs(true));
    }
}

/// <summary>
/// Asks for one number.
/// </summary>
public class NumberDialogVm<T> : InputDialogVm
{
    private T _value;

    public NumberDialogVm(T value, string label, long? min = null, long? max = null)
    {
        _value = value;
        AddInput(new NumberDialogInput(nameof(Value), label, min, max));
    }

    public T Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
}
