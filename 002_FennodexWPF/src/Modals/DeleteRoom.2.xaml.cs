/*
 * Shows a modal confirmation popup and deletes a room through the REST API when the user confirms.
 * ShowPopup builds a PopupWindow, puts a DeleteRoom view first in its grid, and connects the
 * view's Confirmed and Canceled events, which the two button handlers raise, to handlers that set
 * DialogResult and close the popup. ShowPopup returns true only when a confirmed delete reports
 * Success. A failed delete is logged, and an error toast is queued on the dispatcher the caller
 * passed in.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennodex.WPF.Controls;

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
            // The room name is shown only in the message. The separate roomId passed to ShowPopup
            // is what the delete request uses.
            Message.Text = "This room will be permanently deleted: " + roomName;
        }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        public static bool ShowPopup(System.Windows.Threading.Dispatcher dispatcher, string roomName, string roomId)
        {
            var popup = new PopupWindow(false);
            var view = new DeleteRoom(roomName);
            view.HorizontalAlignment = HorizontalAlignment.Stretch;
            view.VerticalAlignment = VerticalAlignment.Stretch;
            view.Confirmed += (sender, e) =>
            {
                // Result waits for the request to finish, so the success check and DialogResult
                // below always see a completed response.
                var response = UI.NativeMethods.RESTApi.DeleteRoom(roomId).Result;
                bool success = response.Status == UI.NativeMethods.RESTApi.StatusCode.Success;
                if (!success)
                {
                    UI.NativeMethods.Logger.Error("Unable to remove room from dashboard: " + response.Error);
                    // The toast is queued on the caller's dispatcher rather than shown inline. The
                    // handler itself goes on to close the popup without waiting for it.
                    dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                    {
                        ToastPopup.Error("Error removing room from dashboard", true, 3);
                    });
                }
                // DialogResult becomes the value ShowDialog returns in ShowPopup, so a failed
                // delete makes ShowPopup return false even though the user confirmed.
                popup.DialogResult = response.Status == UI.NativeMethods.RESTApi.StatusCode.Success;
                popup.Close();
            };
            view.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };
            // The view is inserted at index 0, so any children the popup's grid already holds stay
            // after it and draw above it.
            popup.MainGrid.Children.Insert(0, view);
            popup.Title = "Delete room";
            popup.Width = 600;
            popup.Height = 215;
            // With the main window as owner, CenterOwner centers the popup over that window.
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
