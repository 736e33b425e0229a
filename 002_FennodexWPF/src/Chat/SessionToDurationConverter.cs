/*
 * A one-way binding converter that formats a count of seconds as hh:mm:ss. For example, 3725 gives
 * hour 1, minute 62 - 60 = 2 and second 5, so "01:02:05". A value that is not a boxed int gives an
 * empty string. ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Fennodex.WPF.Chat
{
    [ValueConversion(typeof(int), typeof(string))]
    public class SessionToDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var val = (int)value;
                var hour = val / 3600;
                var min = (val / 60) - (hour * 60);
                var sec = val - (hour * 3600) - (min * 60);
                return String.Format(@"{0:00}:{1:00}:{2:00}", hour, min, sec);
            }
            catch
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
