/*
 * Pairs the XAML-defined color space selector with a one-way converter that shows a bound element
 * only when the bound NativeStreamProperty holds PredefinedColorSpace.Custom. Every other input,
 * including null or a value of another type, collapses the element.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Fennodex.WPF.LiveRoom;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// ColorSpaceSelector.xaml
    /// </summary>
    public partial class ColorSpaceSelector : UserControl
    {
        public ColorSpaceSelector()
        {
            InitializeComponent();
        }
    }

    [ValueConversion(typeof(PredefinedColorSpace), typeof(Visibility))]
    public class PredefinedColorSpaceToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast yields null for anything other than this exact generic property type,
            // and that case falls through to Collapsed.
            var selector = value as NativeStreamProperty<PredefinedColorSpace>;
            if (selector != null)
            {
                return selector.Value == PredefinedColorSpace.Custom ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility cannot be turned back into a color space, so any two-way binding through
            // this converter throws.
            throw new NotSupportedException();
        }
    }
}
