using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelreLin.MVVM.Dialogs;

/// <summary>
/// One row of an input dialog: a control bound to a property of the view model, under its label.
/// </summary>
public abstract class DialogInput
{
    protected DialogInput(string? propertyPath, string? label)
    {
        PropertyPath = propertyPath;
        Label = label;
    }

    public string? PropertyPath { get; }

    public string? Label { get; }

    public event EventHandler? ValueChanged;

    /// <summary>False for inputs that show their label themselves.</summary>
    protected virtual bool ShowLabel => Label != null;

    /// <summary>Builds the row's control, bound to <paramref name="source"/>.</summary>
    public FrameworkElement CreateElement(object source)
    {
        var binding = PropertyPath == null
            ? new Binding { Source = source }
            : new Binding(PropertyPath)
            {
                Source = source,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnNotifyDataErrors = true
            };

        var element = GetElement(binding);
        if (!ShowLabel)
            return element;

        return new StackPanel
        {
            Children = { new TextBlock { Text = Label, Margin = new Thickness(0, 0, 0, 2) }, element }
        };
    }

    protected abstract FrameworkElement GetElement(Binding binding);

    protected void TriggerValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
}
