/*
 * Converts room modes to display labels through the shared ModeNames table, and labels back to
 * modes.
 */
using Fennodex.WPF.Dashboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Fennodex.WPF.PreRoom
{
    [ValueConversion(typeof(RoomModes), typeof(String))]
    public class RoomModeToStringConverter : IValueConverter
    {
        public static readonly SortedDictionary<RoomModes, String> ModeNames = new SortedDictionary<RoomModes, String>()
        {
            { RoomModes.Conference, "Conference" },
            { RoomModes.StreamOnly, "Stream only" }
        };

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var label = value as string;
            // A label that is not in the table, or a value that is not a string, gives
            // default(RoomModes), the enum's zero value.
            return ModeNames.Where(p => p.Value == label).Select(p => p.Key).FirstOrDefault();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var roomModes = (RoomModes)value;
            // A mode missing from ModeNames throws KeyNotFoundException.
            return ModeNames[roomModes];
        }
    }
}
