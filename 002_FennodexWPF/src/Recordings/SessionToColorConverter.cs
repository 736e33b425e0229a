/*
 * Turns a selection flag into a highlight brush. Convert casts the bound value to bool and returns
 * a new white brush for false or a new orange brush for true. ConvertBack returns null, so the
 * conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Fennodex.WPF.Recordings
{
    [ValueConversion(typeof(ManagedSessionData), typeof(System.Windows.Media.SolidColorBrush))]
    public class SessionToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var white = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            var fennodexOrange = new SolidColorBrush(Color.FromRgb(252, 44, 3));
            var highlight = white;

            // A value that is not a bool throws an InvalidCastException here, and nothing in this
            // method catches it.
            var isSelected = (bool)value;
            if (isSelected)
            {
                highlight = fennodexOrange;
            }

            return highlight;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
