/*
 * Confirms and performs permanent deletion of a room. ShowPopup places a DeleteRoom control in a
 * modal PopupWindow. The confirm button raises Confirmed, whose handler calls the native GraphQL
 * delete for the room id and reports success through the dialog result. Cancel raises Canceled and
 * yields false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Interaction logic for DeleteRoom.xaml
    /// </summary>
    public partial class DeleteRoom : UserControl
    {
        public DeleteRoom(string roomName)
        {
            InitializeComponent();
            Message.Text = $"This room will be permanently deleted: {roomName}";
         }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        public static bool ShowPopup(string roomName, string roomId)
        {
            var popup = new PopupWindow(false);
            var message = new DeleteRoom(roomName)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            message.Confirmed += (sender, e) =>
            {
                // The call runs on the UI thread while the dialog is open. A return code of 0
                // counts as success, and any other value makes ShowPopup return false.
                var result = GraphQL.GraphQLClient_DeleteRoom(roomId);
                popup.DialogResult = result == 0;
                popup.Close();
            };
            message.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };

            popup.MainGrid.Children.Insert(0, message);
            popup.Title = "Delete room";
            popup.Width = 600;
            popup.Height = 215;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog returns bool?, so only an explicit true counts; null and false both
            // return false.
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
