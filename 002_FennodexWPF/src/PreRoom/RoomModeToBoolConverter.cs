/*
 * Binds a room mode to a boolean for a toggle: every mode other than StreamOnly converts to true,
 * and converting back maps true to Conference and false to StreamOnly.
 */
using Fennodex.WPF.Dashboard;
using System;
using System.Windows.Data;

namespace Fennodex.WPF.PreRoom
{
    [ValueConversion(typeof(RoomModes), typeof(bool))]
    public class RoomModeToBoolConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool) value? RoomModes.Conference : RoomModes.StreamOnly;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var roomModes = (RoomModes)value;
            return roomModes != RoomModes.StreamOnly;

        }
    }
}
