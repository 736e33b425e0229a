/*
 * Lets a user link an Apple TV to a room by entering a sign-in code. Show builds a non-modal popup
 * that hosts the control with the room id, and the button handler sends the code with that room id
 * through the native GraphQL client. If the client returns any error, the popup stays open with a
 * generic message; a clean result closes the host window and reports success.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVLoginDialog.xaml
    /// </summary>
    public partial class AppleTVLoginDialog : UserControl
    {
        /// <summary>
        /// Captured at construction; every sign-in attempt sends it along with the typed code.
        /// </summary>
        string roomId;
        public AppleTVLoginDialog(string roomId)
        {
            InitializeComponent();
            this.roomId = roomId;
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var invalidCodeMessage = "Please enter a valid sign-in code";
            var successMessage = "Success! Waiting for approval.";

            var input = CodeInput.Input;
            
            // An empty code stops here before any native call, so there is no error list to free
            // on this path.
            if (string.IsNullOrEmpty(input))
            {
                ToastPopup.Error(invalidCodeMessage);
                return;
            }
            
            var error = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_ConnectAppleTV(input, roomId);
            // Only the count is checked; the text of a specific error is replaced by the generic
            // invalid-code message.
            var errors = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GraphQLErrorListSize(error);
            if (errors > 0)
            {
                ToastPopup.Error(invalidCodeMessage);
            }
            else
            {
                var window = Window.GetWindow(this);
                window?.Close();
                ToastPopup.Success(successMessage);
            }
            
            // Frees the error list on both branches, after its size has been read.
            Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GraphQLErrorListDealloc(error);
        }

        public static void Show(string roomId)
        {
            var popup = new PopupWindow(false);
            var control = new AppleTVLoginDialog(roomId);
            popup.MainGrid.Children.Insert(0, control);
            popup.Title = "Apple TV sign-in";
            popup.Width = 600;
            popup.Height = 430;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Show rather than ShowDialog, so this returns at once and the caller carries on while
            // the popup is open.
            popup.Show();
        }
    }
}
