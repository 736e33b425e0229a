using System;
using System.Globalization;
using System.Windows.Data;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Converts a drawing colour held as 0xAARRGGBB to the four channels the colour picker edits,
    /// and back.
    /// </summary>
    [ValueConversion(typeof(uint), typeof(ColorAdapter))]
    public class BytesToColorConverter : IValueConverter
    {
        /// <summary>
        /// The adapter last handed out, which the colour picker watches for edits.
        /// </summary>
        private ColorAdapter adapter;

        /// <summary>
        /// E.g. 0xFFFFA500 gives A=255, R=255, G=165, B=0. While the colour equals the last
        /// adapter's, that adapter is returned again, so the picker keeps watching the instance it
        /// edits when the binding re-reads the source after writing it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (uint)value;
            if (adapter == null || (uint)ConvertBack(adapter, typeof(uint), null, culture) != color)
            {
                adapter = new ColorAdapter
                {
                    A = (byte)(color >> 24),
                    R = (byte)(color >> 16),
                    G = (byte)(color >> 8),
                    B = (byte)color
                };
            }

            return adapter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (ColorAdapter)value;
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }
    }
}
