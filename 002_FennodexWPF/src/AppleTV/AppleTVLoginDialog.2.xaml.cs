/*
 * Dialog that takes a sign-in code and links an Apple TV to a room. Show hosts a new dialog for
 * the given room id in a non-modal PopupWindow over the main window. On login, the code is
 * rejected if it is empty. Otherwise it goes, with the room id, through a native GraphQL call. The
 * returned error list decides between an error toast and closing with a success toast. The list is
 * then released.
 */
using System.Windows;
using System.Windows.Controls;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.AppleTV
{
    /// <summary>
    /// Interaction logic for AppleTVLoginDialog.xaml
    /// </summary>
    public partial class AppleTVLoginDialog : UserControl
    {
        private string roomId;

        public AppleTVLoginDialog(string roomId)
        {
            InitializeComponent();
            this.roomId = roomId; 
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = "Please enter a valid sign-in code";
            string successMessage = "Success! Waiting for approval.";
            string code = CodeInput.Input;

            // An empty or null code returns before any native call, so no error list exists to
            // release.
            if(string.IsNullOrEmpty(code))
            {
                ToastPopup.Error(errorMessage, useAltPopup: true, timeout: 3);
                return;
            }

            var errorListPtr = GraphQL.GraphQLClient_ConnectAppleTV(code, roomId);
            int size = GraphQL.GraphQLClient_GraphQLErrorListSize(errorListPtr);

            // Any error at all counts as failure; the messages are not read, and the generic text
            // is shown.
            if(size > 0)
            {
                ToastPopup.Error(errorMessage, useAltPopup: true, timeout: 3);
            }
            else
            {
                Window window = Window.GetWindow(this);
                window?.Close();

                ToastPopup.Success(successMessage, useAltPopup: true, timeout: 3);
            }

            // This runs on both branches and must stay after the last use of errorListPtr.
            GraphQL.GraphQLClient_GraphQLErrorListDealloc(errorListPtr);
        }

        public static void Show(string roomId)
        {
            PopupWindow popup = new PopupWindow(false);
            AppleTVLoginDialog tvControl = new AppleTVLoginDialog(roomId);
            // Index 0 puts the dialog first among MainGrid's children, so later children draw on
            // top of it.
            popup.MainGrid.Children.Insert(0, tvControl);
            popup.Title = "Apple TV sign-in";
            popup.Width = 600;
            popup.Height = 430;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.Show();
        }
    }
}
