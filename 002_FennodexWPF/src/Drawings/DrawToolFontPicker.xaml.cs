using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Lists the system fonts for the text tool
    /// </summary>
    public partial class DrawToolFontPicker : UserControl
    {
        public delegate void OnFontSelected(string fontFamilyName);

        private readonly OnFontSelected onFontSelected;
        private readonly DismissibleDialog dialog;

        /// <summary>
        /// Opens the list under target. Choosing a font hands its name to onFontSelected and
        /// closes the dialog.
        /// </summary>
        public static DismissibleDialog Pick(OnFontSelected onFontSelected, UIElement target)
        {
            var dialog = new DismissibleDialog();
            dialog.MainGrid.Children.Add(new DrawToolFontPicker(onFontSelected, dialog));

            dialog.PlacementTarget = target;
            dialog.IsOpen = true;

            return dialog;
        }

        public DrawToolFontPicker(OnFontSelected onFontSelected, DismissibleDialog dialog)
        {
            InitializeComponent();
            this.onFontSelected = onFontSelected;
            this.dialog = dialog;
        }

        private void FontList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var fontFamily = (FontFamily)FontList.SelectedItem;
            onFontSelected(fontFamily.Source);
            dialog.IsOpen = false;
        }
    }
}
