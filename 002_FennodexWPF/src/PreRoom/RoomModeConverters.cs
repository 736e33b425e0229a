/*
 * These WPF value converters map a RoomModes value to a blur radius or to disabled-camera and
 * disabled-mic image paths for bindings. Each Convert tests only for StreamOnly, and every other
 * mode gets the second result. Each ConvertBack maps the StreamOnly result back to StreamOnly and
 * anything else to RoomWithBothFeeds, so any other mode is lost on a round trip.
 */
using Fennodex.WPF.Dashboard;
using System;
using System.Windows.Data;

namespace Fennodex.WPF.PreRoom
{
    [ValueConversion(typeof(RoomModes), typeof(int))]
    public class RoomModeToBlurRadiusConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a value that is not a boxed int throws
            // InvalidCastException, and null throws NullReferenceException.
            var intValue = (int)value;
            return (intValue == 0) ? RoomModes.StreamOnly : RoomModes.RoomWithBothFeeds;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var roomMode = (RoomModes)value;
            // For example, StreamOnly gives 0 and any other mode gives 100; ConvertBack maps only
            // 0 back to StreamOnly.
            return (roomMode == RoomModes.StreamOnly) ? 0 : 100;
        }
    }

    [ValueConversion(typeof(RoomModes), typeof(string))]
    public class RoomModeToDisabledCameraImageConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = (string)value;
            // The comparison is exact and case-sensitive, so the path must match Convert's
            // StreamOnly literal character for character.
            return (stringValue == @"..\Resources\cam-stream-only.png") ? RoomModes.StreamOnly : RoomModes.RoomWithBothFeeds;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var roomMode = (RoomModes)value;
            // This literal must stay identical to the one tested in ConvertBack, or round trips
            // will yield RoomWithBothFeeds.
            var imageUrl = (roomMode == RoomModes.StreamOnly) ? @"..\Resources\cam-stream-only.png" : @"..\Resources\none-camera.png";
            return imageUrl;
        }
    }

    [ValueConversion(typeof(RoomModes), typeof(string))]
    public class RoomModeToDisabledMicImageConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = (string)value;
            return (stringValue == @"..\Resources\mic-stream-only.png") ? RoomModes.StreamOnly : RoomModes.RoomWithBothFeeds;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var roomMode = (RoomModes)value;
            // As with the camera converter, this literal must match ConvertBack's comparison
            // string exactly.
            var imageUrl = (roomMode == RoomModes.StreamOnly) ? @"..\Resources\mic-stream-only.png" : @"..\Resources\none-mic.png";
            return imageUrl;
        }
    }
}
