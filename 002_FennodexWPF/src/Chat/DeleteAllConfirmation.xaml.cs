/*
 * A confirmation dialog that guards clearing chats. The user first sees a warning and presses
 * Continue to reveal a confirmation section. The confirm button is enabled only once the typed
 * text matches the room name, ignoring case. ShowPopup hosts the control in a modal PopupWindow
 * owned by the main window. It returns true only if the Confirmed event fired before the window
 * closed.
 */
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Chat
{
    public partial class DeleteAllConfirmation : UserControl
    {
        private Button confirmationButton;
        private String roomName;

        public DeleteAllConfirmation(String roomName)
        {
            InitializeComponent();
            this.roomName = roomName;
            this.confirmationButton = this.FindName("ConfirmationButton") as Button;

            var confirmationMessageTextBlock = this.FindName("ConfirmationMessage") as TextBlock;
            // The room name is shown in upper case, but the match check ignores case, so any
            // casing is accepted.
            confirmationMessageTextBlock.Text = "To confirm this action, please type \"" + roomName.ToUpper() + "\"."; 
        }

        public static bool ShowPopup(String roomName)
        {
            var popup = new PopupWindow(false);
            var deleteAllConfirmation = new DeleteAllConfirmation(roomName);
            deleteAllConfirmation.HorizontalAlignment = HorizontalAlignment.Stretch;
            deleteAllConfirmation.VerticalAlignment = VerticalAlignment.Stretch;

            popup.MainGrid.Children.Insert(0, deleteAllConfirmation);
            popup.Title = "Clear chats";
            popup.Width = 600;
            popup.SizeToContent = SizeToContent.Height;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The closure sets this flag. If the window is closed any other way it stays false.
            bool result = false;

            deleteAllConfirmation.Confirmed += (object sender, EventArgs e) =>
            {
                result = true;
                popup.Close();
            };

            // ShowDialog blocks until the popup closes, so result has its final value when it is
            // returned below.
            popup.ShowDialog();

            return result;
        }

        public event EventHandler Confirmed;

        private void RoomName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            
            // Both sides are upper-cased before comparing, and the button is disabled again as
            // soon as the text stops matching.
            if (this.roomName.ToUpper().Equals(textBox.Text.ToUpper()))
            {
                this.confirmationButton.IsEnabled = true;
            } 
            else
            {
                this.confirmationButton.IsEnabled = false;
            }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            var warningSection = this.FindName("WarningSection") as StackPanel;
            var confirmationSection = this.FindName("ConfirmationSection") as StackPanel;
            warningSection.Visibility = Visibility.Collapsed;
            confirmationSection.Visibility = Visibility.Visible;    
        }

        private void Confirmation_Click(object sender, RoutedEventArgs e)
        {
            // Raises Confirmed for whoever subscribed. In ShowPopup this sets the result and
            // closes the window.
            this.Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
