/*
 * Keeps the text equal to the mask laid over it: ApplyMask reruns on every text or mask change,
 * and typing only replaces single characters in digit slots. For example, the mask "00:00" turns
 * the text "12" into "12:__".
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelreLin.UI.Controls;

/// <summary>
/// Text box with a fixed mask: '0' is a digit slot (shown as '_' while empty), '\' escapes a literal.
/// </summary>
public class MaskedTextBox : TextBox
{
    public const char Placeholder = '_';

    public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string),
        typeof(MaskedTextBox), new PropertyMetadata("", (d, _) => ((MaskedTextBox)d).ApplyMask()));

    // Per position: null for a digit slot, else the literal character.
    private char?[] _slots = [];
    private bool _applying;

    public string Mask
    {
        get => (string)GetValue(MaskProperty);
        set => SetValue(MaskProperty, value);
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        ApplyMask();
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        // All typed text is swallowed; only a single digit is written, into the next digit slot at
        // or after the caret, overwriting what was there.
        e.Handled = true;
        if (e.Text.Length != 1 || !char.IsDigit(e.Text[0])) return;

        var pos = NextSlot(SelectionStart, 1);
        if (pos < 0) return;
        SetChar(pos, e.Text[0]);
        SelectionStart = pos + 1;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Key is Key.Back or Key.Delete)
        {
            // Backspace clears the nearest digit slot before the caret, and Delete the one at or
            // after it; with no such slot nothing changes, but the key is still handled.
            var pos = e.Key == Key.Back ? NextSlot(SelectionStart - 1, -1) : NextSlot(SelectionStart, 1);
            if (pos >= 0)
            {
                SetChar(pos, Placeholder);
                SelectionStart = e.Key == Key.Back ? pos : pos + 1;
            }
            e.Handled = true;
            return;
        }
        // Space is blocked at the key level, so it cannot add a character.
        if (e.Key == Key.Space) e.Handled = true;
        base.OnPreviewKeyDown(e);
    }

    private int NextSlot(int pos, int dir)
    {
        for (; pos >= 0 && pos < _slots.Length; pos += dir)
            if (_slots[pos] == null) return pos;
        return -1;
    }

    private void SetChar(int pos, char c)
    {
        var chars = Text.ToCharArray();
        chars[pos] = c;
        Text = new string(chars);
    }

    /// <summary>Lays the current text onto the mask, keeping digits and filling empty slots.</summary>
    private void ApplyMask()
    {
        // The guard stops the Text assignment below from re-entering through OnTextChanged.
        if (_applying) return;

        var slots = new List<char?>();
        var mask = Mask ?? "";
        for (var i = 0; i < mask.Length; i++)
            slots.Add(mask[i] == '0' ? null : mask[i] == '\\' && i + 1 < mask.Length ? mask[++i] : mask[i]);
        _slots = slots.ToArray();
        if (_slots.Length == 0) return;

        var text = Text ?? "";
        var result = new StringBuilder();
        var t = 0;
        foreach (var slot in _slots)
        {
            if (slot is { } literal)
            {
                // A literal already in the text is consumed; a missing one is inserted without
                // using up a text character.
                if (t < text.Length && text[t] == literal) t++;
                result.Append(literal);
            }
            else
            {
                var c = t < text.Length ? text[t++] : Placeholder;
                // A non-digit in a digit slot uses up that character but shows a placeholder.
                result.Append(char.IsDigit(c) ? c : Placeholder);
            }
        }

        if (result.ToString() == text) return;
        var caret = SelectionStart;
        _applying = true;
        Text = result.ToString();
        _applying = false;
        SelectionStart = Math.Min(caret, Text.Length);
    }
}
