/*
 * A DataGrid column that edits time text in a MaskedTextBox, as hours:minutes:seconds with an
 * optional tenths digit. Display and editing cells get the same element. The constructor loads its
 * cell style from application resources, so Application.Current must exist and hold that resource
 * key before any column is created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SelreLin.UI.Converters;

namespace SelreLin.UI.Controls;

public class DataGridMaskedTimeColumn : DataGridBoundColumn
{
    public DataGridMaskedTimeColumn()
    {
        CellStyle = Application.Current.FindResource("DataGridMaskedTimeColumnCellStyle") as Style;
    }

    public Binding TextBinding { get; set; }

    public Binding IsEnabled { get; set; }

    public bool UseDeciSeconds { get; set; }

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
        // With UseDeciSeconds the mask gains a fourth field, for example 12:34:56.7 instead of
        // 12:34:56.
        var textBox = new MaskedTextBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            Mask = UseDeciSeconds ? "00\\:00\\:00\\.0" : "00\\:00\\:00",
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent

        };
        if (this.IsEnabled != null)
        {
            BindingOperations.SetBinding(textBox, UIElement.IsEnabledProperty, this.IsEnabled);
        }
        if (this.TextBinding != null)
        {
            // A TargetNullValue set by the caller is kept; otherwise a null source shows an
            // all-underscore placeholder as long as the mask.
            if (this.TextBinding.TargetNullValue == DependencyProperty.UnsetValue)
            {
                this.TextBinding.TargetNullValue = UseDeciSeconds ? "__:__:__._" : "__:__:__";
            }
            // This writes to the shared Binding object, so the converter and placeholder set here
            // persist for every later cell of this column.
            this.TextBinding.Converter ??= new MaskedTimeConverter();
            BindingOperations.SetBinding(textBox, TextBox.TextProperty, this.TextBinding);
        }
        return textBox;
    }
}
