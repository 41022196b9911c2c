/*
 * One-way converter that turns a landing value from 1 to 6 into the matching LandingDescription
 * entry's Get() text; any other number, or a value that is not an int, shows as an empty string.
 */
using SelreLin.Core.Properties;
using System.Globalization;
using System.Windows.Data;

namespace SelreLin.Core.Converters;

public class LandingDescriptionConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int landing)
        {
            return landing switch
            {
                1 => R.LandingDescription1.Get(),
                2 => R.LandingDescription2.Get(),
                3 => R.LandingDescription3.Get(),
                4 => R.LandingDescription4.Get(),
                5 => R.LandingDescription5.Get(),
                6 => R.LandingDescription6.Get(),
                _ => ""
            };

        }
        return "";
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only display is supported, so any binding that uses this converter must be one-way.
        throw new NotSupportedException();
    }
}
