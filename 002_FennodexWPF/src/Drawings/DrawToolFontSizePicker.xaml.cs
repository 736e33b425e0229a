using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Lists the font sizes for the text tool
    /// </summary>
    public partial class DrawToolFontSizePicker : UserControl
    {
        public delegate void OnFontSizeSelected(double fontSize);

        private readonly OnFontSizeSelected onFontSizeSelected;
        private readonly DismissibleDialog dialog;

        /// <summary>
        /// Opens the list under target. Choosing a size hands it to onFontSizeSelected and closes
        /// the dialog.
        /// </summary>
        public static DismissibleDialog Pick(OnFontSizeSelected onFontSizeSelected, UIElement target)
        {
            var dialog = new DismissibleDialog();
            dialog.MainGrid.Children.Add(new DrawToolFontSizePicker(onFontSizeSelected, dialog));

            dialog.PlacementTarget = target;
            dialog.IsOpen = true;

            return dialog;
        }

        public DrawToolFontSizePicker(OnFontSizeSelected onFontSizeSelected, DismissibleDialog dialog)
        {
            InitializeComponent();
            this.onFontSizeSelected = onFontSizeSelected;
            this.dialog = dialog;
        }

        private void FontSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            onFontSizeSelected((double)FontSizeList.SelectedItem);
            dialog.IsOpen = false;
        }
    }
}
