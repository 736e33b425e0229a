/*
 * Edits a frame rate held as a string, which is chosen from a popup list of presets, typed into a
 * custom text box, or reset to "0.0". Each path writes Framerate first and only then raises the
 * parameterless OnFramerateUpdated, so listeners read the new value themselves. Once the control
 * is loaded, any mouse press in the host window pushes the custom box's text binding to its
 * source, so a typed value is committed on any click in that window.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Fennodex.WPF.NativeStream.Controls
{
    public partial class FramerateSelector 
    {
        public static readonly DependencyProperty FramerateProperty =
            DependencyProperty.Register(nameof(Framerate), typeof(string), typeof(FramerateSelector));
        
        public delegate void OnFramerateUpdatedHandler();
        public event OnFramerateUpdatedHandler OnFramerateUpdated;
        public FramerateSelector()
        {
            InitializeComponent();
        }

        public string Framerate
        {
            get => (string)GetValue(FramerateProperty);
            set => SetValue(FramerateProperty, value);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^(\\d)*(\\.\\d*)?$"); //regex that matches allowed text
            TextBox textBox = (TextBox)sender;
            string text = textBox.Text.Insert(textBox.CaretIndex, e.Text);
            e.Handled = !regex.IsMatch(text);
        }

        private void FrameRateInput_Focus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text that the key filter still lets through but that is not a number, such as an
            // empty box or ".", is replaced with "0.0" before listeners are told.
            if (!double.TryParse(((TextBox)sender).Text, out _))
            {
                ((TextBox)sender).Text = "0.0";
            }

            OnFramerateUpdated?.Invoke();
        }

        private void ResetButton_OnClick(object sender, MouseButtonEventArgs e)
        {
            Framerate = "0.0";
            OnFramerateUpdated?.Invoke();   // Call after the stream object's content updates so that it can read the new value
        }

        private void ExpandIcon_OnClick(object sender, MouseButtonEventArgs e)
        {
            SelectionPopup.IsOpen = true;
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            // Preset items carry their frame rate in Tag; clearing SelectedItem afterwards lets
            // the same preset be picked again, and the SelectionChanged raised by that clearing
            // finds no item and only closes the popup.
            if (listBox?.SelectedItem is ListBoxItem item)
            {
                Framerate = item.Tag as string;
                OnFramerateUpdated?.Invoke();   // Call after the stream object's content updates so that it can read the new value
            }
            SelectionPopup.IsOpen = false;
            if (listBox != null) listBox.SelectedItem = null;
        }

        private void FramerateSelector_OnLoaded(object sender, RoutedEventArgs e)
        {   
            Window window = Window.GetWindow(this);
            if (window != null) window.MouseDown += (o, args) =>
            {
                BindingExpression expression =
                    BindingOperations.GetBindingExpression(CustomFramerateInput, TextBox.TextProperty);
                expression?.UpdateSource();
            };
        }
    }
}
