using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Drawings
{
    /// <summary>
    /// Lists the system fonts for the text tool
    /// </summary>
    public static class DrawToolFontPicker
    {
        public delegate void OnFontSelected(string fontFamilyName);

        /// <summary>
        /// Opens the list under target. Choosing a font hands its name to onFontSelected and
        /// closes the dialog.
        /// </summary>
        public static DismissibleDialog Pick(OnFontSelected onFontSelected, UIElement target)
        {
            return PickFrom(Fonts.SystemFontFamilies.Select(family => family.Source), item => onFontSelected((string)item), target);
        }

        /// <summary>
        /// Opens a list of items under target, for the font and the font-size pickers. Choosing
        /// one hands it to onSelected and closes the dialog.
        /// </summary>
        internal static DismissibleDialog PickFrom(IEnumerable items, Action<object> onSelected, UIElement target)
        {
            var dialog = new DismissibleDialog();
            var list = new ListBox { ItemsSource = items, MaxHeight = 300, Background = Brushes.White };
            list.SelectionChanged += (sender, e) =>
            {
                onSelected(list.SelectedItem);
                dialog.IsOpen = false;
            };
            dialog.MainGrid.Children.Add(list);

            dialog.PlacementTarget = target;
            dialog.IsOpen = true;

            return dialog;
        }
    }
}
