/*
 * Decides whether a channel-layout selection is multichannel by checking whether its display text
 * contains the "5.1" or "7.1" label. A null value yields false. ConvertBack ignores its input and
 * always returns the default layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    [ValueConversion(typeof(StreamAudioChannelLayout), typeof(bool))]
    public class MultiChannelToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Labels searched for in the property's Message; they match the display names given to the
        /// same layouts in ChannelLayoutValues.
        /// </summary>
        public static readonly SortedDictionary<StreamAudioChannelLayout, string> multiAudioChannelLayouts = new SortedDictionary<StreamAudioChannelLayout, string>() {
            {StreamAudioChannelLayout.Layout5Point1, "5.1"},
            {StreamAudioChannelLayout.Layout7Point1, "7.1"}
        };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return StreamAudioChannelLayout.LayoutDefault;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            var propertyValue = value as NativeStreamProperty<StreamAudioChannelLayout>;
            var s = propertyValue.Message;
            // Substring match on the display text, so "7.1" or "5.1" gives true and "Mono" or
            // "Stereo" gives false.
            return s.Contains(multiAudioChannelLayouts[StreamAudioChannelLayout.Layout7Point1]) || s.Contains(multiAudioChannelLayouts[StreamAudioChannelLayout.Layout5Point1]);
        }
    }
}
