/*
 * Asks the user to confirm deleting a recording and returns the answer synchronously. ShowPopup
 * hosts a new control in a modal popup and subscribes to its Confirmed and Closed events. It then
 * blocks in ShowDialog until one of those events closes the popup. The Yes and No buttons do
 * nothing but raise those events.
 */
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Interaction logic for DeleteRecordingConfirmation.xaml
    /// </summary>
    public partial class DeleteRecordingConfirmation : UserControl
    {
        /// <summary>
        /// Raised by the Yes button; ShowPopup treats it as confirmation.
        /// </summary>
        public event EventHandler Confirmed;
        public event EventHandler Closed;

        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(DeleteRecordingConfirmation));
        public static bool ShowPopup(string roomName)
        {
            PopupWindow popup = new PopupWindow(false);
            DeleteRecordingConfirmation control = new DeleteRecordingConfirmation
            {
                DisplayName = roomName,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            popup.MainGrid.Children.Insert(0, control);
            popup.Title = "Delete recording";
            popup.Width = 600;
            // The width stays fixed at 600 while the height follows the content.
            popup.SizeToContent = SizeToContent.Height;

            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Both handlers capture this; closing the window any other way leaves it false, so
            // only Yes returns true.
            bool result = false;
            control.Confirmed += (sender, e) =>
            {
                result = true;
                popup.Close();
            };
            control.Closed += (sender, e) =>
            {
                result = false;
                popup.Close();
            };

            // Blocks until the popup closes, so result is final by the next line.
            popup.ShowDialog();

            return result;
        }
        public DeleteRecordingConfirmation()
        {
            InitializeComponent();
        }

        public string DisplayName { get => (string)GetValue(DisplayNameProperty); set => SetValue(DisplayNameProperty, value); }
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
