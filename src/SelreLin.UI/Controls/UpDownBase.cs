/*
 * Builds in code a bordered editor made of a text box, optional spin buttons and an optional
 * dropdown. It routes user input to four abstract hooks that a derived value control implements.
 * The spin buttons, the Up and Down keys and the mouse wheel call Increment or Decrement. Losing
 * keyboard focus or pressing Enter calls CommitText, and a change of FormatString calls
 * UpdateText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SelreLin.UI.Controls;

/// <summary>
/// A text box with spin buttons and an optional dropdown, built in code (no theme template needed).
/// </summary>
public abstract class UpDownBase : ContentControl
{
    /// <summary>
    /// The callback runs only when the value really changes, so setting FormatString re-renders the
    /// value already shown through the derived UpdateText.
    /// </summary>
    public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString),
        typeof(string), typeof(UpDownBase), new PropertyMetadata(null, (d, _) => ((UpDownBase)d).UpdateText()));

    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(nameof(Watermark),
        typeof(object), typeof(UpDownBase), new PropertyMetadata(null, (d, e) => ((UpDownBase)d)._watermark.Text = e.NewValue?.ToString()));

    public static readonly DependencyProperty AllowSpinProperty = DependencyProperty.Register(nameof(AllowSpin),
        typeof(bool), typeof(UpDownBase), new PropertyMetadata(true, (d, e) => ((UpDownBase)d).UpdateSpin()));

    protected readonly TextBox TextBox = new() { BorderThickness = new Thickness(0), Background = Brushes.Transparent, VerticalContentAlignment = VerticalAlignment.Center };
    private readonly TextBlock _watermark = new() { Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
    private readonly StackPanel _spin = new();
    private readonly ToggleButton _dropButton = new() { Content = "▾", Padding = new Thickness(4, 0, 4, 0), Visibility = Visibility.Collapsed };
    private readonly Popup _popup = new() { StaysOpen = false, Placement = PlacementMode.Bottom };

    protected UpDownBase()
    {
        // A template that only presents Content, so the Border tree assigned at the end of the
        // constructor is what renders.
        Template = new ControlTemplate(typeof(ContentControl)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        var up = new RepeatButton { Content = "▲", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
        var down = new RepeatButton { Content = "▼", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
        up.Click += (_, _) => Increment();
        down.Click += (_, _) => Decrement();
        _spin.Children.Add(up);
        _spin.Children.Add(down);
        UpdateSpin();

        _popup.PlacementTarget = this;
        _popup.Opened += (_, _) => OnDropdownOpen();
        // The binding is two-way, so clicking the button opens the popup. When the popup closes
        // itself on an outside click (StaysOpen is false), the button is unchecked.
        _dropButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Popup.IsOpen)) { Source = _popup, Mode = BindingMode.TwoWay });

        TextBox.LostKeyboardFocus += (_, _) => CommitText();
        // The watermark sits under the transparent text box and shows only while the text is
        // empty.
        TextBox.TextChanged += (_, _) => _watermark.Visibility = TextBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        TextBox.PreviewMouseWheel += (_, e) =>
        {
            // Spins only while the text box has focus; otherwise the event stays unhandled, so an
            // enclosing scroll viewer still scrolls. Marking it handled below keeps that parent
            // from also scrolling.
            if (!AllowSpin || !TextBox.IsKeyboardFocusWithin) return;
            if (e.Delta > 0) Increment(); else Decrement();
            e.Handled = true;
        };

        // Right-docked children stack inward in the order they are added. The dropdown button is
        // therefore outermost with the spin buttons beside it, and the last child, the Grid, fills
        // the rest.
        DockPanel.SetDock(_dropButton, Dock.Right);
        DockPanel.SetDock(_spin, Dock.Right);
        Content = new Border
        {
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            Background = Brushes.White,
            Child = new DockPanel { Children = { _popup, _dropButton, _spin, new Grid { Children = { _watermark, TextBox } } } }
        };
    }

    public string FormatString
    {
        get => (string)GetValue(FormatStringProperty);
        set => SetValue(FormatStringProperty, value);
    }

    public object? Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public bool AllowSpin
    {
        get => (bool)GetValue(AllowSpinProperty);
        set => SetValue(AllowSpinProperty, value);
    }

    /// <summary>Content of the dropdown; the dropdown button shows when it is set.</summary>
    public object? DropdownContent
    {
        get => _popup.Child;
        set
        {
            _popup.Child = value as UIElement;
            _dropButton.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    protected virtual void OnDropdownOpen()
    {
    }

    protected abstract void Increment();
    protected abstract void Decrement();
    protected abstract void CommitText();
    protected abstract void UpdateText();

    private void UpdateSpin() => _spin.Visibility = AllowSpin ? Visibility.Visible : Visibility.Collapsed;

    private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // With AllowSpin off, Up and Down fall to the default branch and stay unhandled, so
            // the text box moves its caret as usual.
            case Key.Up when AllowSpin:
                Increment();
                break;
            case Key.Down when AllowSpin:
                Decrement();
                break;
            // Enter commits but returns before marking the key handled, so the key still travels
            // on to the text box and its parents.
            case Key.Enter:
                CommitText();
                return;
            default:
                return;
        }
        e.Handled = true;
    }
}
