/*
 * Makes a bound element visible only when the color-space option is Custom, and collapses it
 * otherwise.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Fennodex.WPF.LiveRoom
{
	[ValueConversion(typeof(PredefinedColorSpace), typeof(Visibility))]
	public class PredefinedColorSpaceToVisibilityConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value of another type makes this cast throw; null gives Collapsed.
			var property = (NativeStreamProperty<PredefinedColorSpace>)value;
			if (property == null)
				return Visibility.Collapsed;
			return ((property.Value == PredefinedColorSpace.Custom) ? Visibility.Visible : Visibility.Collapsed);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion is one-way only.
			throw new NotSupportedException();
		}

	}
}
