/*
 * Adds a nullable typed Value to UpDownBase and implements its hooks. Spinning and committed text
 * both pass through SetValue, which clamps to Minimum and Maximum. Each change of Value refreshes
 * the text and raises ValueChanged. Derived classes supply the parsing and the stepping.
 */
using System.Globalization;
using System.Windows;

namespace SelreLin.UI.Controls;

/// <summary>
/// An up/down control for a nullable value, kept within Minimum and Maximum and shown with FormatString.
/// </summary>
public abstract class ValueUpDown<T> : UpDownBase where T : struct
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T?),
        typeof(ValueUpDown<T>), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue),
        typeof(T?), typeof(ValueUpDown<T>), new PropertyMetadata(null));

    /// <summary>
    /// Only SetValue clamps to these bounds; a Value set directly or through a binding is stored as
    /// given.
    /// </summary>
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum),
        typeof(T?), typeof(ValueUpDown<T>), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum),
        typeof(T?), typeof(ValueUpDown<T>), new PropertyMetadata(null));

    public event EventHandler? ValueChanged;

    public T? Value
    {
        get => (T?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>Value used as the start when spinning from an empty value.</summary>
    public T? DefaultValue
    {
        get => (T?)GetValue(DefaultValueProperty);
        set => SetValue(DefaultValueProperty, value);
    }

    public T? Minimum
    {
        get => (T?)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public T? Maximum
    {
        get => (T?)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    /// <summary>Sets the value, kept within Minimum and Maximum.</summary>
    public void SetValue(T? value)
    {
        // Null is stored unclamped. With Minimum 0 and Maximum 10, 12 becomes 10 and -3 becomes 0.
        // Maximum is applied last, so it wins if the bounds cross.
        if (value is { } v)
        {
            var comparer = Comparer<T>.Default;
            if (Minimum is { } min && comparer.Compare(v, min) < 0) v = min;
            if (Maximum is { } max && comparer.Compare(v, max) > 0) v = max;
            value = v;
        }
        Value = value;
    }

    protected abstract T? FromText(string text);
    protected abstract T? DoIncrement(T? value);
    protected abstract T? DoDecrement(T? value);

    protected virtual string ToText(T value)
    {
        if (string.IsNullOrEmpty(FormatString) || value is not IFormattable formattable)
            return value.ToString() ?? "";

        // A FormatString holding a brace is used as a composite format: "{0:0.0} s" turns 1.5 into
        // "1.5 s" in a culture with a decimal dot. Otherwise it is a format specifier, so "0.00"
        // gives "1.50".
        return FormatString.Contains('{')
            ? string.Format(CultureInfo.CurrentCulture, FormatString, value)
            : formattable.ToString(FormatString, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// From an empty Value the step starts at DefaultValue, which may itself be null and is then
    /// passed on to DoIncrement as null.
    /// </summary>
    protected override void Increment() => SetValue(DoIncrement(Value ?? DefaultValue));

    protected override void Decrement() => SetValue(DoDecrement(Value ?? DefaultValue));

    protected override void CommitText()
    {
        var text = TextBox.Text.Trim();
        // Empty text clears the value; text that FromText cannot parse keeps the current Value.
        SetValue(text.Length == 0 ? null : FromText(text) ?? Value);
        // Needed because the change callback does not fire when the committed value equals the old
        // one. Without this call, the raw typed or rejected text would stay in the box.
        UpdateText();
    }

    protected override void UpdateText() => TextBox.Text = Value is { } v ? ToText(v) : "";

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ValueUpDown<T>)d;
        control.UpdateText();
        control.ValueChanged?.Invoke(control, EventArgs.Empty);
    }
}
