using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SelreLin.Lib.Extensions;

namespace SelreLin.UI.Controls;

/// <summary>
/// Control for picking dates with a calendar and a time picker.
/// </summary>
public class DateTimePicker : ValueUpDown<DateTime>
{
    /// <summary>
    /// Interval between time changes when scrolling on the control.
    /// </summary>
    public TimeSpan TimeInterval
    {
        get => (TimeSpan)GetValue(TimeIntervalProperty);
        set => SetValue(TimeIntervalProperty, value);
    }

    /// <summary>
    /// Gets or sets the format string of the time picker.
    /// </summary>
    public string TimeFormatString
    {
        get => (string)GetValue(TimeFormatStringProperty);
        set => SetValue(TimeFormatStringProperty, value);
    }

    /// <summary>
    /// Interval property.
    /// </summary>
    public static readonly DependencyProperty TimeIntervalProperty = DependencyProperty.Register("TimeInterval",
        typeof(TimeSpan), typeof(DateTimePicker), new PropertyMetadata(TimeSpan.FromHours(1)));


    /// <summary>
    /// Format string property.
    /// </summary>
    public static readonly DependencyProperty TimeFormatStringProperty = DependencyProperty.Register("TimeFormatString",
        typeof(string), typeof(DateTimePicker), new PropertyMetadata("HH:mm", OnTimeFormatStringChanged));

    static DateTimePicker()
    {
        // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));

        // Set base properties using property metadata.
        UpDownBase.FormatStringProperty.OverrideMetadata(typeof(DateTimePicker), new PropertyMetadata("yyyy-MM-dd HH:mm"));
        MinimumProperty.OverrideMetadata(typeof(DateTimePicker), new PropertyMetadata(null));
        MaximumProperty.OverrideMetadata(typeof(DateTimePicker), new PropertyMetadata(null));

        // Disable the inherited AllowSpin because we are using our btns instead.
        AllowSpinProperty.OverrideMetadata(typeof(DateTimePicker), new PropertyMetadata(false));
    }

    private readonly Calendar _calendar;
    private readonly TimePicker _timePicker;

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimePicker" /> class.
    /// </summary>
    public DateTimePicker()
    {
        _calendar = new Calendar();
        _timePicker = new TimePicker();

        _calendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;
        _timePicker.ValueChanged += TimePicker_ValueChanged;

        var parent = new StackPanel();
        parent.Children.Add(_calendar);
        parent.Children.Add(_timePicker);
        var popup = new Border()
        {
            Style = Application.Current.FindResource("DateTimePickerPopupStyle") as Style,
            Child = parent
        };

        DropdownContent = popup;
    }

    #region overrides

    /// <summary>
    /// This method is invoked when the PreviewMouseUp event reaches its target in object trees.
    /// The event data reports that the mouse button was released.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        // A click on the Calendar leaves the mouse captured by it. Releasing capture on mouse-up
        // lets the next click reach other controls.
        if (Mouse.Captured is Calendar or CalendarItem)
        {
            Mouse.Capture(null);
        }

        base.OnPreviewMouseUp(e);
    }

    /// <summary>
    /// Initializes the Popup content.
    /// </summary>
    protected override void OnDropdownOpen()
    {
        base.OnDropdownOpen();

        // Initialize the Calendar and TimePicker with the current Value.
        _calendar.SelectedDate = Value?.Date;
        _timePicker.SetValue(Value?.ToTimeOnly());
        // This is reassigned on each open, in addition to the change callback, so the inner picker
        // always matches TimeFormatString.
        _timePicker.FormatString = TimeFormatString;
    }

    protected override DateTime? FromText(string text)
    {
        // Text is first parsed strictly with FormatString in the current culture; e.g. "yyyy-MM-dd
        // HH:mm" needs both the date and the time.
        if (DateTime.TryParseExact(text, FormatString, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
        {
            // Success in parsing with FormatString.
            return parsedDate;
        }

        // Use DateTime builtIn TryParse.
        if (DateTime.TryParse(text, out parsedDate))
        {
            return parsedDate;
        }

        return null;
    }

    /// <summary>
    /// Increments the value of the control.
    /// </summary>
    /// <param name="value">the current value</param>
    /// <returns>the new value</returns>
    protected override DateTime? DoIncrement(DateTime? value)
    {
        // A null value stays null. With the default one-hour interval, 10:30 becomes 11:30. Add
        // throws past DateTime.MaxValue.
        return value?.Add(TimeInterval);
    }

    /// <summary>
    /// Decrements the value of the control.
    /// </summary>
    /// <param name="value">the current value</param>
    /// <returns>the new value</returns>
    protected override DateTime? DoDecrement(DateTime? value)
    {
        return value?.Subtract(TimeInterval);
    }

    #endregion

    private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        // The picked date is combined with the current time of day. If there is no current Value,
        // the date alone (midnight) is used, and clearing the selection sets Value to null.
        if (Value is not null && _calendar.SelectedDate is not null)
        {
            SetValue(_calendar.SelectedDate.GetValueOrDefault().SetTime(Value.Value.TimeOfDay));
        }
        else
        {
            // Tweak to allow clearing selection using mouse only!
            SetValue(_calendar.SelectedDate);
        }
    }

    private void TimePicker_ValueChanged(object? sender, EventArgs e)
    {
        // With no current Value, the chosen time is placed on today's date.
        var baseDate = Value?.Date ?? DateTime.Today;
        var baseTime = _timePicker.Value?.ToTimeSpan();

        // DateTime plus a null TimeSpan? gives null, so clearing the time clears Value.
        SetValue(baseDate + baseTime);
    }

    private static void OnTimeFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DateTimePicker dateTimePicker)
        {
            dateTimePicker._timePicker.FormatString = dateTimePicker.TimeFormatString;
        }
    }
}
