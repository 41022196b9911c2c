/*
 * A DataGrid column that edits TimeOnly values with a time picker bound to the column's Binding.
 * Display and editing cells get the same element. The Format string chooses which picker is built
 * and is passed to it as its FormatString.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelreLin.UI.Controls;

public class DataGridTimePickerColumn : DataGridBoundColumn
{
    public string Format { get; set; } = "HH:mm:ss";

    protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
    {
        return GenerateElement();
    }

    protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
    {
        return GenerateElement();
    }

    private FrameworkElement GenerateElement()
    {
        FrameworkElement element;

        // Only the exact string "mm:ss" selects MinuteTimePicker; every other format, including
        // the default "HH:mm:ss", uses TimePicker.
        if (this.Format == "mm:ss")
        {
            element = new MinuteTimePicker
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FormatString = this.Format
            };
        }
        else
        {
            element = new TimePicker
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                FormatString = this.Format
            };

        }

        // Bind time picker value
        BindingOperations.SetBinding(element, ValueUpDown<TimeOnly>.ValueProperty, Binding);
        return element;
    }
}
