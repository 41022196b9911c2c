/*
 * One-way converter for a judge count: -1 shows the Landing text and 0 the DistanceOnly text,
 * while every other value, int or not, passes through unchanged, so 5 still displays as 5.
 */
using System.Globalization;
using System.Windows.Data;
using SelreLin.Core.Properties;

namespace SelreLin.Core.Converters;

public class NumJudgesConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int jNum)
        {
            if (jNum == -1) return R.Landing.Get();
            if (jNum ==  0) return R.DistanceOnly.Get();
        }

        return value;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
