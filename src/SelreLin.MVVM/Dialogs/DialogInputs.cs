/*
 * Concrete dialog rows: each builds a WPF control in GetElement and binds it with the binding that
 * DialogInput.CreateElement prepares, so the source, two-way mode and validation come from the
 * base. Most inputs bind that binding straight to one control property; the numeric inputs add
 * ChangeTypeConverter so a long or decimal control can drive a property of another number type.
 * The password input writes through reflection instead, and button, label and separator rows bind
 * nothing. DialogInputGroup places several rows side by side by calling CreateElement on each with
 * the group's own source.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FontAwesome5;
using SelreLin.Localization;
using SelreLin.UI.Controls;

namespace SelreLin.MVVM.Dialogs;

public class TextDialogInput(string propertyPath, string? label, string? hint = null) : DialogInput(propertyPath, label)
{
    public bool IsReadonly { get; init; }

    protected override FrameworkElement GetElement(Binding binding)
    {
        var box = new TextBox { IsReadOnly = IsReadonly };
        box.SetBinding(TextBox.TextProperty, binding);
        if (hint == null)
            return box;

        // The hint shows while the box is empty.
        var hintBlock = new TextBlock { Text = hint, Foreground = Brushes.Gray, Margin = new Thickness(4, 2, 0, 0), IsHitTestVisible = false,
            Visibility = box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed };
        // TextChanged fires for typed text and for text set through the binding, so the hint hides
        // or returns in both cases.
        box.TextChanged += (_, _) => hintBlock.Visibility = box.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Both children share the grid's single cell, so the hint lies over the box, and
        // IsHitTestVisible false lets clicks pass through to it.
        return new Grid { Children = { box, hintBlock } };
    }
}

/// <summary>
/// password is used only as the starting text; later values go to the property, not back to this
/// argument.
/// </summary>
public class PasswordDialogInput(string propertyPath, string? label, string? password) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        // A password box cannot be bound: write its value to the property directly.
        var box = new PasswordBox { Password = password ?? "" };
        // The property is found by PropertyPath on the source's runtime type at each change; when
        // no such property exists the ?. skips the write.
        box.PasswordChanged += (_, _) => binding.Source.GetType().GetProperty(PropertyPath!)?.SetValue(binding.Source, box.Password);
        return box;
    }
}

public class BoolDialogInput(string propertyPath, string? label, int topMargin = 0) : DialogInput(propertyPath, label)
{
    /// <summary>
    /// The label is shown as the check box content, so the base must not add a second one above it.
    /// </summary>
    protected override bool ShowLabel => false;

    protected override FrameworkElement GetElement(Binding binding)
    {
        var box = new CheckBox { Content = Label, Margin = new Thickness(0, topMargin, 0, 0) };
        box.SetBinding(ToggleButton.IsCheckedProperty, binding);
        return box;
    }
}

public class ButtonDialogInput : DialogInput
{
    private readonly ICommand? _command;
    private readonly Brush? _background;

    /// <summary>
    /// PropertyPath is null, so the base builds a plain binding to the source that GetElement
    /// ignores.
    /// </summary>
    public ButtonDialogInput(string text, ICommand? command, Brush? background = null) : base(null, text)
    {
        _command = command;
        _background = background;
    }

    /// <summary>
    /// The icon only supplies the text when none is given: a name like Solid_Save shows as "Save".
    /// </summary>
    public ButtonDialogInput(EFontAwesomeIcon icon, string? text, ICommand? command)
        : this(text ?? icon.ToString().Replace("Solid_", ""), command)
    {
    }

    protected override bool ShowLabel => false;

    protected override FrameworkElement GetElement(Binding binding)
    {
        // Bottom alignment keeps the button level with controls that sit under their labels in a
        // DialogInputGroup row.
        var button = new Button { Content = Label, Command = _command, VerticalAlignment = VerticalAlignment.Bottom, Padding = new Thickness(8, 2, 8, 2) };
        if (_background != null)
            button.Background = _background;
        return button;
    }
}

public class LabelDialogInput(string text) : DialogInput(null, text)
{
    protected override bool ShowLabel => false;

    protected override FrameworkElement GetElement(Binding binding) => new TextBlock { Text = Label, TextWrapping = TextWrapping.Wrap };
}

public class SeparatorDialogInput() : DialogInput(null, null)
{
    protected override FrameworkElement GetElement(Binding binding) => new Separator();
}

public class NumberDialogInput(string propertyPath, string? label, long? min = null, long? max = null) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        var upDown = new NumericUpDown<long> { Minimum = min, Maximum = max };
        // Converts the control's long to the property's type and back; for an int property,
        // 3000000000 overflows, so the converter does nothing and the property keeps its value.
        binding.Converter = ChangeTypeConverter.Instance;
        upDown.SetBinding(ValueUpDown<long>.ValueProperty, binding);
        return upDown;
    }
}

public class DecimalDialogInput(string propertyPath, string? label, decimal? min = null, decimal? max = null,
    string? StringFormat = null, decimal? step = null) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        // A null format becomes an empty format string and a null step becomes 1.
        var upDown = new NumericUpDown<decimal> { Minimum = min, Maximum = max, FormatString = StringFormat ?? "", Step = step ?? 1 };
        binding.Converter = ChangeTypeConverter.Instance;
        upDown.SetBinding(ValueUpDown<decimal>.ValueProperty, binding);
        return upDown;
    }
}

public class DateDialogInput(string propertyPath, string? label) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        var picker = new DatePicker();
        picker.SetBinding(DatePicker.SelectedDateProperty, binding);
        return picker;
    }
}

public class TimeDialogInput : DialogInput
{
    private readonly string _format;
    private readonly TimeSpan? _step;
    private readonly TimeOnly? _defaultValue;

    public TimeDialogInput(string propertyPath, string? label, string format) : base(propertyPath, label)
    {
        _format = format;
    }

    public TimeDialogInput(string propertyPath, string? label, TimeSpan step, TimeOnly defaultValue, string format)
        : this(propertyPath, label, format)
    {
        _step = step;
        _defaultValue = defaultValue;
    }

    protected override FrameworkElement GetElement(Binding binding)
    {
        // Only the exact format "mm:ss" picks MinuteTimePicker; any other format gets a
        // TimePicker.
        var picker = _format == "mm:ss" ? new MinuteTimePicker() : new TimePicker();
        picker.FormatString = _format;
        picker.DefaultValue = _defaultValue;
        // Only the second constructor sets a step and a default, so the first leaves Interval at
        // the picker's own value and passes a null DefaultValue.
        if (_step is { } step)
            picker.Interval = step;
        picker.SetBinding(ValueUpDown<TimeOnly>.ValueProperty, binding);
        return picker;
    }
}

public class DateTimeDialogInput(string propertyPath, string? label, string dateFormat, string timeFormat) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        var picker = new DateTimePicker { FormatString = dateFormat, TimeFormatString = timeFormat };
        picker.SetBinding(ValueUpDown<DateTime>.ValueProperty, binding);
        return picker;
    }
}

/// <summary>
/// Drop-down of items (or of the values of an enum type), optionally with a button that adds a new item.
/// </summary>
public class ItemDialogInput : DialogInput
{
    /// <summary>
    /// A copy of the given items, taken once at construction, so added items show in the combo
    /// without touching the caller's collection.
    /// </summary>
    private readonly ObservableCollection<object?> _items;
    private readonly string? _labelProp;
    private readonly Func<object?>? _addAction;

    /// <summary>
    /// Distinct drops repeated values from enum aliases, for example CombinedFormat's Gundersen,
    /// which equals Individual.
    /// </summary>
    public ItemDialogInput(string propertyName, string? label, Type enumType)
        : this(propertyName, label, Enum.GetValues(enumType).Cast<object>().Distinct())
    {
    }

    public ItemDialogInput(string propertyName, string? label, IEnumerable collection, string? labelProp = null, Func<object?>? addAction = null)
        : base(propertyName, label)
    {
        _items = new ObservableCollection<object?>(collection.Cast<object?>());
        _labelProp = labelProp;
        _addAction = addAction;
    }

    protected override FrameworkElement GetElement(Binding binding)
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        // A binding without a path binds to the item itself, and the converter turns that item
        // into its text.
        text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new DisplayConverter(_labelProp) });
        var combo = new ComboBox { ItemsSource = _items, ItemTemplate = new DataTemplate { VisualTree = text } };
        combo.SetBinding(Selector.SelectedItemProperty, binding);
        if (_addAction == null)
            return combo;

        var add = new Button { Style = Application.Current?.TryFindResource("AddButtonSmall") as Style, Margin = new Thickness(4, 0, 0, 0) };
        add.Click += (_, _) =>
        {
            // A null result means nothing was created, so the list and selection stay as they
            // were.
            if (_addAction() is not { } item)
                return;
            _items.Add(item);
            // Selecting the new item pushes it through the SelectedItem binding into the bound
            // property.
            combo.SelectedItem = item;
        };
        DockPanel.SetDock(add, Dock.Right);
        // The button is docked right, and the combo, as the last child, fills the remaining width.
        return new DockPanel { Children = { add, combo } };
    }

    /// <summary>Shows an item by its label property, else as its text.</summary>
    private sealed class DisplayConverter(string? labelProp) : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var property = labelProp == null ? null : value?.GetType().GetProperty(labelProp);
            // The label property's text when the item's type has that property; otherwise an
            // enum's description, other items' ToString, or null for a null item such as the empty
            // choice.
            return property != null ? property.GetValue(value)?.ToString() : value is Enum e ? e.GetDescription() : value?.ToString();
        }

        /// <summary>
        /// The template only displays items, so nothing is written back.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
    }
}

public class EditableItemDialogInput(string propertyPath, string? label, IEnumerable<string> items) : DialogInput(propertyPath, label)
{
    protected override FrameworkElement GetElement(Binding binding)
    {
        var combo = new ComboBox { IsEditable = true, ItemsSource = items.ToList() };
        // Binding Text rather than SelectedItem lets typed text that is not in the list reach the
        // property as well.
        combo.SetBinding(ComboBox.TextProperty, binding);
        return combo;
    }
}

/// <summary>
/// Several inputs side by side in one row.
/// </summary>
public class DialogInputGroup : DialogInput
{
    private readonly DialogInput[] _inputs;
    private readonly bool? _stretch;
    private readonly int _spacing;

    /// <summary>
    /// Without stretch or widths, every column shares the row equally.
    /// </summary>
    public DialogInputGroup(params DialogInput[] inputs) : this(inputs, (bool?)null)
    {
    }

    [System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
    public DialogInputGroup(DialogInput[] inputs, bool? stretch, int spacing = 8) : base(null, null)
    {
        _inputs = inputs;
        _stretch = stretch;
        _spacing = spacing;
    }

    /// <summary>Column widths (a <c>GridLength?[]</c>; a null width shares the rest of the row). Typed object so that
    /// <c>(inputs, null, spacing)</c> picks the stretch form and the view models build without WPF.</summary>
    public DialogInputGroup(DialogInput[] inputs, object widths, int spacing = 8) : this(inputs, (bool?)null, spacing)
    {
        _widths = widths;
    }

    private readonly object? _widths;

    protected override FrameworkElement GetElement(Binding binding)
    {
        var grid = new Grid();
        for (var i = 0; i < _inputs.Length; i++)
        {
            // Example: widths { Auto, null } with three inputs gives Auto, then star for the null
            // entry and for the missing third; stretch false gives Auto wherever no width is
            // given.
            var width = (_widths as GridLength?[])?.ElementAtOrDefault(i) ?? (_stretch == false ? GridLength.Auto : new GridLength(1, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            // Each child binds to the group's source, since the group's own binding has no path.
            var element = _inputs[i].CreateElement(binding.Source);
            // The spacing goes on the left of every column but the first.
            element.Margin = new Thickness(i == 0 ? 0 : _spacing, 0, 0, 0);
            Grid.SetColumn(element, i);
            grid.Children.Add(element);
        }
        return grid;
    }
}

/// <summary>
/// Converts between the number types of a control and of the bound property.
/// </summary>
internal sealed class ChangeTypeConverter : IValueConverter
{
    /// <summary>
    /// The converter holds no state, so one shared instance serves every binding.
    /// </summary>
    public static readonly ChangeTypeConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null passes through as null, which clears a nullable property or control value.
        if (value == null)
            return null;
        try
        {
            // A nullable target converts to its underlying type, so an int? property receives an
            // int.
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
        }
        catch (OverflowException)
        {
            // DoNothing leaves the target unchanged when the value does not fit its type.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// The same conversion serves both directions; only targetType differs, being the property type
    /// here and the control's type in Convert.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
}
