/*
 * Displays enum values through GetDescription and other values through ToString. Values pass back
 * through unchanged.
 */
using SelreLin.Localization;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelreLin.MVVM.Converters
{
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null instead of being turned into text.
            return value is System.Enum @enum ? @enum.GetDescription() :
                   value == null ? null :
                   value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
