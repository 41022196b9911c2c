/*
 * Display converter for enums: an enum value becomes its GetDescription() text, any other value
 * its ToString(), and null stays null; ConvertBack hands the value back unchanged.
 */
using SelreLin.Localization;
using System.Globalization;
using System.Windows.Data;

namespace SelreLin.Core.Converters;
public class EnumDescriptionConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Enum @enum)
        {
            return @enum.GetDescription();
        }
        return value?.ToString();
    }
    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
