/*
 * Confirms removing a room from the user's dashboard, together with their invites to it, and
 * performs the removal. ShowPopup wraps the control in a modal PopupWindow. Confirmed triggers the
 * native GraphQL call with the room id, and the dialog result carries whether that call returned
 * 0. Canceled just closes the window with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Interaction logic for RemoveRoomFromDashboard.xaml
    /// </summary>
    public partial class RemoveRoomFromDashboard : UserControl
    {
        public RemoveRoomFromDashboard(string roomName)
        {
            InitializeComponent();
            RoomName.Text = $"You are about to remove {roomName} from your dashboard and delete any invites you may have to the room.";
         }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        /// <summary>
        /// roomName only fills the message text, while roomId is what goes to the removal call.
        /// Returns true only when the call ran and returned 0.
        /// </summary>
        public static bool ShowPopup(string roomName, string roomId)
        {
            var popup = new PopupWindow(false);
            var message = new RemoveRoomFromDashboard(roomName)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            message.Confirmed += (sender, e) =>
            {
                var result = GraphQL.GraphQLClient_RemoveRoomFromDashboard(roomId);
                // For example, a return of 0 sets DialogResult true and ShowPopup returns true.
                // Any nonzero code yields false, the same as cancelling.
                popup.DialogResult = result == 0;
                popup.Close();
            };
            message.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };

            popup.MainGrid.Children.Insert(0, message);
            popup.Title = "Remove Room From Dashboard";
            popup.Width = 600;
            popup.Height = 377;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return popup.ShowDialog() == true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
