/*
 * Code-behind for one chat message row, whose DataContext must be a MessageWrapper. Its menu sends
 * edit and delete requests for the wrapped ChatMessage through CustomCommands and then unchecks
 * the menu toggle. When the menu popup is open, a left-button release anywhere in the main window
 * also closes it. A recording timestamp is shown when the message has a session time. It is
 * clickable only when there is also a session id, and a click raises OnSeekRecording. The
 * timestamp is laid out again whenever the width changes.
 */
using static Fennodex.UI.NativeMethods.GraphQL;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Fennodex.WPF.Chat
{
    public partial class Message : UserControl
    {
        /// <summary>
        /// A static field, so changing it affects every Message instance. It is the width at or
        /// below which the compact timestamp layout is used.
        /// </summary>
        public static double MinimumWidth = 320;

        public Message()
        {
            InitializeComponent();
        }

        public event EventHandler<SeekRecordingEventArgs> OnSeekRecording;

        void Edit_Click(object sender, RoutedEventArgs e)
        {
            ChatMessage message = ((MessageWrapper)this.DataContext).Message;
            CustomCommands.TryExecute(CustomCommands.BeginEditChatMessage, message);
            MenuToggle.IsChecked = false;
        }

        void Delete_Click(object sender, RoutedEventArgs e)
        {
            ChatMessage message = ((MessageWrapper)this.DataContext).Message;
            CustomCommands.TryExecute(CustomCommands.DeleteChatMessage, message);
            MenuToggle.IsChecked = false;
        }

        void EditPopup_Opened(object sender, EventArgs e)
        {
            // Hooks the main window for as long as the popup is open. EditPopup_Closed removes the
            // hook, so the handler does not stay attached to the long-lived window.
            Application.Current.MainWindow.MouseLeftButtonUp += MainWindow_MouseLeftButtonUp;
        }

        void MainWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuToggle.IsChecked = false;
        }

        void EditPopup_Closed(object sender, EventArgs e)
        {
            Application.Current.MainWindow.MouseLeftButtonUp -= MainWindow_MouseLeftButtonUp;
        }

        private void RecordingTimestamp_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            MessageWrapper message = (MessageWrapper)this.DataContext;
            EventHandler<SeekRecordingEventArgs> handler = this.OnSeekRecording;

            // The handler is copied to a local first, so that an unsubscribe between the null
            // check and the call cannot raise a null reference.
            if(handler != null)
            {
                ChatMessage chatMessage = message.Message;
                handler(this, new SeekRecordingEventArgs { SeekTime = chatMessage.sessionTime, SessionId = chatMessage.sessionId });
            }
        }

        private void Message_Loaded(object sender, RoutedEventArgs e)
        {
            MessageWrapper message = (MessageWrapper)this.DataContext;
            ChatMessage chatMessage = message.Message;
            // A session time of 0 means the message has no recording timestamp, so both timestamp
            // elements keep their XAML visibility.
            if (chatMessage.sessionTime != 0)
            {
                string sessionId = chatMessage.sessionId;
                if (String.IsNullOrEmpty(sessionId))
                {
                    RecordingTimestampNotClickable.Visibility = Visibility.Visible;
                }
                else
                {
                    RecordingTimestampClickable.Visibility = Visibility.Visible;
                }
            }

            // Lays out once with the current width, then subscribes to SizeChanged so that later
            // resizes lay it out again.
            Refresh_Layout(ActualWidth);
            SizeChanged += Message_SizeChanged;
        }

        private void Message_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Refresh_Layout(e.NewSize.Width);
        }

        private void Refresh_Layout(double width)
        {
            StackPanel timestampSection = this.FindName("TimestampSection") as StackPanel;
            TextBlock timeCompact = this.FindName("TimeCompact") as TextBlock;
            TextBlock timeExtended = this.FindName("TimeExtended") as TextBlock;

            MessageWrapper message = (MessageWrapper)this.DataContext;
            ChatMessage chatMessage = message.Message;

            // The compact layout needs all three conditions. For example, at a width of 300 with a
            // session id and a session time of 42, the timestamp moves to column 0, row 1 and
            // shows the compact time. Otherwise it goes to column 1, row 0 with the extended time.
            if (width <= MinimumWidth && !String.IsNullOrEmpty(chatMessage.sessionId) && chatMessage.sessionTime != 0)
            {
                Grid.SetColumn(timestampSection, 0);
                Grid.SetRow(timestampSection, 1);
                timeCompact.Visibility = Visibility.Visible;
                timeExtended.Visibility = Visibility.Collapsed;
            }
            else
            {
                Grid.SetColumn(timestampSection, 1);
                Grid.SetRow(timestampSection, 0);
                timeCompact.Visibility = Visibility.Collapsed;
                timeExtended.Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Carries the message's session time and session id to OnSeekRecording subscribers.
    /// </summary>
    public class SeekRecordingEventArgs : EventArgs
    {
        public int SeekTime;
        public string SessionId;
    }
}
