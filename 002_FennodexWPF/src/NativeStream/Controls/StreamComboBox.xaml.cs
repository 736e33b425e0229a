/*
 * A ComboBox that changes its text brush when the current selection is flagged invalid: changing
 * SelectedIsInvalid swaps Foreground between two static brushes shared by every instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fennodex.WPF.NativeStream.Controls
{
    /// <summary>
    /// Interaction logic, for StreamComboBox.xaml
    /// </summary>
    public partial class StreamComboBox : ComboBox
    {
        private static readonly SolidColorBrush InvalidOptionForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#757575");
        private static readonly SolidColorBrush ValidOptionForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#DEFFFFFF");

        public static readonly DependencyProperty SelectedIsInvalidProperty = 
            DependencyProperty.Register("SelectedIsInvalid", typeof(bool), typeof(StreamComboBox), 
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedIsInvalidChanged));

        public StreamComboBox()
        {
            InitializeComponent();
            // The property defaults to false and the change callback does not run for a default
            // value, so the valid brush has to be set here.
            Foreground = ValidOptionForeground;
        }

        private static void OnSelectedIsInvalidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StreamComboBox comboBox = (StreamComboBox)d;
            // A Foreground set by the caller is overwritten whenever the flag changes.
            comboBox.Foreground = (bool)e.NewValue ? InvalidOptionForeground : ValidOptionForeground;
        }

        public bool SelectedIsInvalid
        {
            get => (bool)GetValue(SelectedIsInvalidProperty);
            set => SetValue(SelectedIsInvalidProperty, value);
        }
    }
}
