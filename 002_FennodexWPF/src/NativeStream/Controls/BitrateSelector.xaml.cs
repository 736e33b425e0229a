/*
 * Lets the user pick a bit rate between MinBitRate and MaxBitRate from a slider and the TextInput
 * box. UserModifiedBitRate is raised only when an edit finishes, not on every change: on mouse
 * release over the slider it carries the current BitRate, and when the box loses focus it carries
 * the parsed text. Keystrokes are filtered so the box holds only digits with at most one decimal
 * point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic for BitrateSelector.xaml
    /// </summary>
    public partial class BitrateSelector
    {
        public static readonly DependencyProperty BitRateProperty =
            DependencyProperty.Register(nameof(BitRate), typeof(int), typeof(BitrateSelector));

        /// <summary>
        /// MinBitRate and MaxBitRate register no default metadata, so both start at 0 until they
        /// are set or bound.
        /// </summary>
        public static readonly DependencyProperty MaxBitRateProperty =
            DependencyProperty.Register(nameof(MaxBitRate), typeof(int), typeof(BitrateSelector));

        public static readonly DependencyProperty MinBitRateProperty =
            DependencyProperty.Register(nameof(MinBitRate), typeof(int), typeof(BitrateSelector));

        public static readonly DependencyProperty TextBackgroundProperty =
            DependencyProperty.Register(nameof(TextBackground), typeof(SolidColorBrush), typeof(BitrateSelector), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0x1F,0x1F,0x1F))));
        
        public BitrateSelector()
        {
            InitializeComponent();
        }

        public int BitRate
        {
            get => (int)GetValue(BitRateProperty);
            set => SetValue(BitRateProperty, value);
        }

        public int MaxBitRate
        {
            get => (int)GetValue(MaxBitRateProperty);
            set => SetValue(MaxBitRateProperty, value);
        }

        public int MinBitRate
        {
            get => (int)GetValue(MinBitRateProperty);
            set => SetValue(MinBitRateProperty, value);
        }

        public SolidColorBrush TextBackground
        {
            get => (SolidColorBrush)GetValue(TextBackgroundProperty);
            set => SetValue(TextBackgroundProperty, value);
        }

        /// <summary>
        /// The typed text is inserted at the caret to test what the box would then contain; "12.5"
        /// and an empty box pass, while "1.2.3" or "1a" is blocked by marking the input handled.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^(\\d)*(\\.\\d*)?$"); //regex that matches allowed text
            TextBox textBox = (TextBox)sender;
            string text = textBox.Text.Insert(textBox.CaretIndex, e.Text);
            e.Handled = !regex.IsMatch(text);
        }

        public event EventHandler<int> UserModifiedBitRate;

        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            UserModifiedBitRate?.Invoke(this, BitRate);
        }

        private void TextInput_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // A value with a decimal part such as "12.5" passes the key filter but fails int
            // parsing, so no event is raised for it.
            if (int.TryParse(TextInput.Text, out int parsedBitRate))
            {
                UserModifiedBitRate?.Invoke(this, parsedBitRate);
            }
        }
    }
}
