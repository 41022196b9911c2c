using System.Globalization;
using System.Numerics;
using System.Windows;

namespace SelreLin.UI.Controls;

/// <summary>
/// Up/down control for a number; spinning steps by Increment.
/// </summary>
public class NumericUpDown<T> : ValueUpDown<T> where T : struct, INumber<T>
{
    public static readonly DependencyProperty StepProperty = DependencyProperty.Register(nameof(Step),
        typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(T.One));

    public T Step
    {
        get => (T)GetValue(StepProperty);
        set => SetValue(StepProperty, value);
    }

    protected override T? FromText(string text)
    {
        // Drop units and other text that a composite FormatString adds ("1.5 s").
        var number = new string(text.Where(c => char.IsDigit(c) || c is '-' or '+' or '.' or ',').ToArray());
        return T.TryParse(number, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) ? value : null;
    }

    protected override T? DoIncrement(T? value) => (value ?? T.Zero) + Step;

    protected override T? DoDecrement(T? value) => (value ?? T.Zero) - Step;
}
