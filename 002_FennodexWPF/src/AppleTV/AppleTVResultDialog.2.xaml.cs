/*
 * Popup that reports whether an Apple TV got into the room, naming the device. Show sets
 * Successful and DeviceName on a new control and hosts it in a non-modal PopupWindow. UpdateText
 * writes the header and message from two places: the Successful change callback and
 * UserControl_Loaded. The second covers the default of true, which raises no callback, and a
 * DeviceName set after Successful.
 */
using System.Windows;
using System.Windows.Controls;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVResultDialog.xaml
    /// </summary>
    public partial class AppleTVResultDialog : UserControl
    {
        public static void Show(bool success, string deviceName)
        {
            PopupWindow popup = new PopupWindow(false);
            AppleTVResultDialog tvControl = new AppleTVResultDialog();
            // Successful is set before DeviceName, so when success is false the callback builds
            // its text while DeviceName is still null. That gives " has been denied access." until
            // UserControl_Loaded reruns UpdateText with the name in place.
            tvControl.Successful = success;
            tvControl.DeviceName = deviceName;
            popup.MainGrid.Children.Insert(0, tvControl);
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

        // Using a DependencyProperty as the backing store for Successful.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SuccessfulProperty =
            DependencyProperty.Register("Successful", typeof(bool), typeof(AppleTVResultDialog), new UIPropertyMetadata(true, SuccessfulChanged));

        // Using a DependencyProperty as the backing store for DeviceName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(AppleTVResultDialog));

        public bool Successful
        {
            get { return (bool)GetValue(SuccessfulProperty); }
            set { SetValue(SuccessfulProperty, value); }
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true on a fresh control,
        /// whose default is already true, never reaches it.
        /// </summary>
        private static void SuccessfulChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AppleTVResultDialog control = (d as AppleTVResultDialog);
            bool wasSuccessfull = (bool)e.NewValue;

            control.UpdateText(wasSuccessfull);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The current Successful value is reapplied here, so the text also reflects a true
            // result and the final DeviceName.
            UpdateText(Successful);
        }

        private void UpdateText(bool wasSuccessfull)
        {
            if(wasSuccessfull)
            {
                MessageHeader.Text = "SUCCESS!";
                // The text captures DeviceName at call time; DeviceNameProperty has no change
                // callback, so a later name change does not refresh it.
                MessageText.Text = $"{DeviceName} is now entering the room.";
            }
            else
            {
                MessageHeader.Text = "CONNECTION FAILED!";
                MessageText.Text = $"{DeviceName} has been denied access.";
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow finds the hosting popup; if the control is not in a window, the null check
            // skips the close.
            Window window = Window.GetWindow((DependencyObject)this);
            window?.Close();
        }
    }
}
