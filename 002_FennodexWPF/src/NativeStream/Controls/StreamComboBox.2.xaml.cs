/*
 * ComboBox that greys its text when the selected option is flagged invalid. SelectedIsInvalid is a
 * dependency property whose change callback swaps Foreground between two shared brushes. The
 * constructor applies the valid brush itself, because a flag left at its false default raises no
 * callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic for StreamComboBox.xaml
    /// </summary>
    public partial class StreamComboBox : ComboBox
    {
        /// <summary>
        /// These brushes are parsed once and shared by every instance rather than built per
        /// control.
        /// </summary>
        private static readonly SolidColorBrush InvalidOptionForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#757575");
        private static readonly SolidColorBrush ValidOptionForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#DEFFFFFF");

        public static readonly DependencyProperty SelectedIsInvalidProperty = DependencyProperty.Register(
            "SelectedIsInvalid", typeof(bool),
            typeof(StreamComboBox), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedIsInvalidChanged));

        private static void OnSelectedIsInvalidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (StreamComboBox) d;
            // For example, setting the flag to true picks the grey invalid brush, and setting it
            // back to false restores the valid one.
            comboBox.Foreground = (bool) e.NewValue ? InvalidOptionForeground : ValidOptionForeground;
        }

        public bool SelectedIsInvalid
        {
            get => (bool)GetValue(SelectedIsInvalidProperty);
            set => SetValue(SelectedIsInvalidProperty, value);
        }

        public StreamComboBox()
        {
            InitializeComponent();
            Foreground = ValidOptionForeground;
        }
    }
}
