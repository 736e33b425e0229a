/*
 * Popup asking the user to accept or deny an Apple TV's access request. Show creates the control,
 * stores the device name and code in dependency properties, and hosts it in a non-modal
 * PopupWindow centred over the main window. Both buttons funnel into AnswerRequest. That method
 * sends the device code and the decision through a native GraphQL call. It then shows the first
 * returned error or a success toast, releases the error list and closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVRequestAccess.xaml
    /// </summary>
    public partial class AppleTVRequestAccess : UserControl
    {
        public static void Show(string code, string name)
        {
            var popup = new PopupWindow(false);

            AppleTVRequestAccess modalControl = new AppleTVRequestAccess();
            modalControl.DeviceName = name;
            modalControl.DeviceCode = code;

            popup.MainGrid.Children.Insert(0, modalControl);
            popup.Title = "Apple TV Request Access";
            popup.Width = 400;
            popup.Height = 330;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.Show();
        }

        // Using a DependencyProperty as the backing store for DeviceName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(AppleTVRequestAccess));

        // Using a DependencyProperty as the backing store for DeviceCode.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DeviceCodeProperty =
            DependencyProperty.Register("DeviceCode", typeof(string), typeof(AppleTVRequestAccess));

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public string DeviceCode
        {
            get { return (string)GetValue(DeviceCodeProperty); }
            set { SetValue(DeviceCodeProperty, value); }
        }

        public AppleTVRequestAccess()
        {
            InitializeComponent();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            AnswerRequest(true);
        }

        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            AnswerRequest(false);
        }

        private void AnswerRequest(bool accept)
        {
            // DeviceCode is the value Show stored; the same code is sent for both accept and deny,
            // and only the flag differs.
            var errorsPtr = GraphQL.GraphQLClient_ApproveAppleTV(DeviceCode, accept);
            int size = GraphQL.GraphQLClient_GraphQLErrorListSize(errorsPtr);

            if (size > 0)
            {
                // Only the first error is reported; with three errors, only the message at index 0
                // reaches the toast.
                var error = GraphQL.GraphQLClient_GraphQLErrorAt(errorsPtr, 0);
                string messages = GraphQL.CStringToString(error.message, false);
                ToastPopup.Error(messages, useAltPopup: true, timeout: 3);
            }
            else
            {
                ToastPopup.Success("Success!", useAltPopup: true, timeout: 3);
            }

            // The error was read out of this list, so its message must be turned into a managed
            // string before this release.
            GraphQL.GraphQLClient_GraphQLErrorListDealloc(errorsPtr);

            // The window closes on both outcomes, unlike the sign-in dialog, which stays open
            // after a failure.
            Window window = Window.GetWindow((DependencyObject)this);
            window?.Close();
        }
    }
}
