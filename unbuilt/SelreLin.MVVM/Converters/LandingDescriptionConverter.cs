/*
 * Turns landing codes 1 to 6 into localized names. Any other value shows an empty string, and
 * conversion back is not supported.
 */
using SelreLin.Localization.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelreLin.MVVM.Converters
{
    public class LandingDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int v)
            {
                // Unmapped integers such as 0 or 7 fall through to an empty string, as do
                // non-integer values below.
                return v switch
                {
                    1 => R.Telemark.Get(),
                    2 => R.ParallelStand.Get(),
                    3 => R.ParallelMovement.Get(),
                    4 => R.TeleRuns.Get(),
                    5 => R.PivotSlip.Get(),
                    6 => R.StarJump.Get(),
                    _ => ""
                };
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
