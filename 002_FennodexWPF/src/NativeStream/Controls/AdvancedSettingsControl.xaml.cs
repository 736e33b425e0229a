/*
 * Collapsible panel that shows or hides extra settings content when its button is pressed. The
 * button toggles the Expanded dependency property. The property's change callback flips the arrow
 * and the hidden content's visibility, so setting Expanded from code or a binding has the same
 * effect as a click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedSettingsControl.xaml
    /// </summary>
    public partial class AdvancedSettingsControl : UserControl
    {
        /// <summary>
        /// The false default matches the collapsed state set in the constructor. The callback fires
        /// only on an actual change, so that initial state has to be set by hand.
        /// </summary>
        public static readonly DependencyProperty ExpandedProperty =
            DependencyProperty.Register("Expanded", typeof(bool), typeof(AdvancedSettingsControl), new UIPropertyMetadata(false, ExpandedChanged));

        public static readonly DependencyProperty AdvancedControlsProperty =
            DependencyProperty.Register("AdvancedControls", typeof(object), typeof(AdvancedSettingsControl));

        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set { SetValue(ExpandedProperty, value); }
        }

        public object AdvancedControls
        {
            get { return GetValue(AdvancedControlsProperty); }
            set { SetValue(AdvancedControlsProperty, value); }
        }

        public AdvancedSettingsControl()
        {
            InitializeComponent();
            HiddenContent.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Expanded = !Expanded;
        }

        private static void ExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (d as AdvancedSettingsControl);
            var val = (bool)e.NewValue;

            if (val)
            {
                // A ScaleY of -1 mirrors the arrow vertically, so it points the other way while
                // the panel is expanded.
                control.ArrowDirection.ScaleY = -1;
                control.HiddenContent.Visibility = Visibility.Visible;
            }
            else
            {
                control.ArrowDirection.ScaleY = 1;
                control.HiddenContent.Visibility = Visibility.Collapsed;
            }
        }
    }
}
