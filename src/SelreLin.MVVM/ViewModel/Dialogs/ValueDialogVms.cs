using SelreLin.MVVM.Dialogs;

namespace SelreLin.MVVM.ViewModel.Dialogs;

/// <summary>
/// Asks for one text value.
/// </summary>
public class ValueDialogVm<T> : InputDialogVm
{
    private T _value;

    public ValueDialogVm(T value, string? label = null)
    {
        _value = value;
        AddInput(new TextDialogInput(nameof(Value), label));
    }

    public T Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
}

/// <summary>
/// Lets the user pick one of the given items.
/// </summary>
public class DropdownDialogVm : InputDialogVm
{
    private object? _selectedItem;

    public DropdownDialogVm(string label, object[] items, object? selectedItem)
    {
        _selectedItem = selectedItem;
        AddInput(new ItemDialogInput(nameof(SelectedItem), label, items));
    }

    public object? SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }
}

/// <summary>
/// Lets the user pick one of the given texts or type another.
/// </summary>
public class EditableDropdownDialogVm : InputDialogVm
{
    private string? _value;

    public EditableDropdownDialogVm(string label, IEnumerable<string> items, string? value)
    {
        _value = value;
        AddInput(new EditableItemDialogInput(nameof(Value), label, items));
    }

    public string? Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }
}

/// <summary>
/// A list entry that stands for a message (e.g. "none") instead of a data item.
/// </summary>
public class DataFormatMessage<T>(T message)
{
    public T Message { get; } = message;

    public override string ToString() => Message?.ToString() ?? "";
}
