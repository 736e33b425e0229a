/*
 * Shows the outcome of an Apple TV sign-in. Show sets the Successful flag and the device name on a
 * new control inside a non-modal popup. UpdateText uses the flag to pick a header and a sentence
 * naming the device, and writes them into the two text elements. It runs from the property-changed
 * callback and again on Loaded, so once the control is displayed the text matches the current
 * values; the close button shuts the hosting window.
 */
using Fennodex.WPF.Controls;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVResultDialog.xaml
    /// </summary>
    public partial class AppleTVResultDialog : UserControl
    {
        /// <summary>
        /// Defaults to true, and WPF calls SuccessfulChanged only when the value actually changes,
        /// so assigning true never triggers the callback; the Loaded handler covers that case.
        /// </summary>
        public static readonly DependencyProperty SuccessfulProperty = DependencyProperty.Register("Successful", typeof(bool), typeof(AppleTVResultDialog), new UIPropertyMetadata(true, SuccessfulChanged));
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(AppleTVResultDialog));
        
        public static void Show(bool success, string deviceName)
        {
            var popup = new PopupWindow(false);
            var control = new AppleTVResultDialog();
            // Successful is set before DeviceName, so a change to false fires the callback while
            // the name is still null; Loaded later rewrites the text with the name.
            control.Successful = success;
            control.DeviceName = deviceName;
            popup.MainGrid.Children.Insert(0, control);
            popup.Title = "Apple TV sign-in";
            popup.Width = 600;
            popup.Height = 430;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.Show();
        }

        public AppleTVResultDialog()
        {
            InitializeComponent();
        }

        public bool Successful { get => (bool)GetValue(SuccessfulProperty); set => SetValue(SuccessfulProperty, value); }
        public string DeviceName { get => (string)GetValue(DeviceNameProperty); set => SetValue(DeviceNameProperty, value); }
        
        private static void SuccessfulChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered only on this type, so d is always an instance of this
            // control.
            var obj = d as AppleTVResultDialog;
            var value = (bool)e.NewValue;
            obj.UpdateText(value);
        }

        /// <summary>
        /// Runs after Show has set both properties, refreshing the text with the final flag and
        /// name.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateText(Successful);
        }
        
        private void UpdateText(bool wasSuccessfull)
        {
            if (wasSuccessfull)
            {
                MessageHeader.Text = "SUCCESS!";
                // A null DeviceName concatenates as an empty string, which leaves just " is now
                // entering the room."
                MessageText.Text = DeviceName + " is now entering the room.";
            } else
            {
                MessageHeader.Text = "CONNECTION FAILED!";
                MessageText.Text = DeviceName + " has been denied access.";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window?.Close();
        }
    }
}
