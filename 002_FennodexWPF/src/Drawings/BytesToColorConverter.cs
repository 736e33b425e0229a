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
        /// Always returns a new adapter, e.g. 0xFFFFA500 gives A=255, R=255, G=165, B=0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (uint)value;
            return new ColorAdapter
            {
                A = (byte)(color >> 24),
                R = (byte)(color >> 16),
                G = (byte)(color >> 8),
                B = (byte)color
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = (ColorAdapter)value;
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }
    }
}
