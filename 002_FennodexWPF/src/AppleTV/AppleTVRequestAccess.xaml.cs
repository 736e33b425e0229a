/*
 * Lets the user accept or deny an Apple TV's request to join. Show stores the device's name and
 * code in dependency properties on a fresh control inside a non-modal popup, and both buttons call
 * AnswerRequest. That method sends the code and the decision to the native GraphQL client and
 * toasts either the first error's message or a success note. It then frees the error list and
 * closes the hosting window, whatever the outcome.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.AppleTV;
using Fennodex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVRequestAccess.xaml
    /// </summary>
    public partial class AppleTVRequestAccess : UserControl 
    {
        public AppleTVRequestAccess()
        {
            InitializeComponent();
        }
        
        public static void Show(string code, string name)
        {
            var popup = new PopupWindow(false);
            var control = new AppleTVRequestAccess();
            control.DeviceName = name;
            // DeviceCode is the value AnswerRequest later sends with the decision.
            control.DeviceCode = code;
            popup.MainGrid.Children.Insert(0, control);
            popup.Title = "Apple TV Request Access";
            popup.Width = 400;
            popup.Height = 330;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.Show();
        }
        
        /// <summary>
        /// Both are registered without metadata, so they start as null until Show assigns them.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(AppleTVRequestAccess));
        public static readonly DependencyProperty DeviceCodeProperty = DependencyProperty.Register("DeviceCode", typeof(string), typeof(AppleTVRequestAccess));

        public string DeviceName { get => (string)GetValue(DeviceNameProperty); set => SetValue(DeviceNameProperty, value); }
        public string DeviceCode { get => (string)GetValue(DeviceCodeProperty); set => SetValue(DeviceCodeProperty, value); }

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
            var error = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_ApproveAppleTV(DeviceCode, accept);
            var errors = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GraphQLErrorListSize(error);
            if (errors > 0)
            {
                // Only the first entry, at index 0, is shown, even when the list holds several
                // errors; its message is converted before the list is freed below.
                var errorData = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GraphQLErrorAt(error, 0);
                var message = Fennodex.UI.NativeMethods.GraphQL.CStringToString(errorData.message, false);
                ToastPopup.Error(message);
            }
            else
            {
                ToastPopup.Success("Success!");
            }

            // Freed on both branches, after any message has been read from it.
            Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GraphQLErrorListDealloc(error);
            
            // The window also closes on failure, so a failed answer cannot be retried from this
            // popup.
            var window = Window.GetWindow(this);
            window?.Close();
        }
    }
}
