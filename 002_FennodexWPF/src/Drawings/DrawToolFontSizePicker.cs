using System.Windows;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Lists the font sizes for the text tool
    /// </summary>
    public static class DrawToolFontSizePicker
    {
        public delegate void OnFontSizeSelected(double fontSize);

        /// <summary>
        /// Opens the list under target. Choosing a size hands it to onFontSizeSelected and closes
        /// the dialog.
        /// </summary>
        public static DismissibleDialog Pick(OnFontSizeSelected onFontSizeSelected, UIElement target)
        {
            return DrawToolFontPicker.PickFrom(new double[] { 8, 10, 12, 14, 18, 24, 32, 48, 72 }, item => onFontSizeSelected((double)item), target);
        }
    }
}
