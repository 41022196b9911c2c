/*
 * A DataGrid column that shows and edits each cell with a DateTimePicker. Display and editing
 * cells get the same freshly built picker. The column's Binding drives the picker's Value. The
 * optional DefaultValue binding feeds both the picker's default value and its watermark.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelreLin.UI.Controls;

public class DataGridDateTimePickerColumn : DataGridBoundColumn
{
    public Binding DefaultValue { get; set; }

    /// <summary>
    /// Copied into each picker only when a cell element is built, so changing it later leaves
    /// existing cells untouched.
    /// </summary>
    public string FormatString { get; set; } = "yyyy-MM-dd HH:mm";

    public string TimeFormatString { get; set; } = "HH:mm";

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
        var dateTimePicker = new DateTimePicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            FormatString = FormatString,
            TimeFormatString = TimeFormatString,
        };
        // With no Binding the picker is left unbound and its value lives only in that element.
        if (Binding != null)
        {
            BindingOperations.SetBinding(dateTimePicker, ValueUpDown<DateTime>.ValueProperty, Binding);
        }
        if (DefaultValue != null)
        {
            // The same DefaultValue binding also goes to the watermark on the next line, so the
            // hint text and the default come from one source.
            BindingOperations.SetBinding(dateTimePicker, ValueUpDown<DateTime>.DefaultValueProperty, DefaultValue);
            BindingOperations.SetBinding(dateTimePicker, UpDownBase.WatermarkProperty, DefaultValue);
        }
        return dateTimePicker;
    }
}
