/*
 * Shows special judge counts as localized words and leaves other values unchanged. Conversion back
 * is not supported.
 */
using SelreLin.Localization.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelreLin.MVVM.Converters
{
    public class NumJudgesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is int v)
            {
                // -1 is shown as the collective label and 0 as the automatic label.
                if (v == -1)
                    return R.Collective.Get();
                if (v == 0)
                    return R.Auto.Get();
            }
            // Any other number, such as 5, or any non-integer value is returned unchanged for
            // default display.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
