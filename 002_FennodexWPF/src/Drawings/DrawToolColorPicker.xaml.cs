/*
 * Shows a colour picker in a popup dialog and writes the chosen colour back through a
 * caller-supplied binding. Pick builds the dialog, places a new picker inside it, anchors it to
 * the target and opens it. The constructor binds SelectedColor to that binding and listens for
 * changes on the bound adapter, so each change is pushed back to the binding source. Colour
 * buttons copy their background's ARGB channels into the adapter.
 */
namespace Fennodex.WPF.Drawings
{
    using Fennodex.WPF.Controls;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows;
    using System.ComponentModel;
    using Microsoft.Web.WebView2.Core;
    using System.Windows.Automation;
    using System.Windows.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Interaction logic for DrawToolColorPicker.xaml
    /// </summary>
    public partial class DrawToolColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(ColorAdapter), typeof(DrawToolColorPicker));

        /// <summary>
        /// Returns the already open dialog, so the caller can keep a handle to it.
        /// </summary>
        public static DismissibleDialog Pick(UIElement target, Binding propertyBinding)
        {
            var dialog = new DismissibleDialog();
            var picker = new DrawToolColorPicker(propertyBinding);
            dialog.MainGrid.Children.Add(picker);

            dialog.PlacementTarget = target;
            dialog.IsOpen = true;

            return dialog;
        }

        public DrawToolColorPicker(Binding propertyBinding)
        {
            this.InitializeComponent();
            // SelectedColor must resolve to a non-null adapter here, because the next lines
            // subscribe to its events.
            SetBinding(SelectedColorProperty, propertyBinding);
            // Lets the XAML bind to the picker's own properties.
            DataContext = this;
            this.SelectedColor.PropertyChanged += SelectedColor_PropertyChanged;
        }

        private void SelectedColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var expression = this.GetBindingExpression(DrawToolColorPicker.SelectedColorProperty);
            expression.UpdateSource();
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Any non-digit blocks the whole input, so "7" passes but "-" or "1a" is rejected.
            e.Handled = regex.IsMatch(e.Text); // verify input; only allow digits
        }

        public ColorAdapter SelectedColor
        {
            get { return (ColorAdapter)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var brush = (button.Background as SolidColorBrush);
            // Buttons whose background is not a solid brush, such as a gradient, are ignored.
            if (brush != null)
            {
                // For example, a background of #80FF0000 gives A=128, R=255, G=0, B=0.
                var nativeColor = brush.Color;
                this.SelectedColor.R = nativeColor.R;
                this.SelectedColor.G = nativeColor.G;
                this.SelectedColor.B = nativeColor.B;
                this.SelectedColor.A = nativeColor.A;
                this.GetBindingExpression(DrawToolColorPicker.SelectedColorProperty)?.UpdateSource();
            }
        }
    }
}
