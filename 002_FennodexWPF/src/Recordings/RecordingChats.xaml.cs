/*
 * Shows the chat messages of a recording session. Setting SessionId clears the list, waits for any
 * earlier query thread to end, hides both placeholder messages, shows the loading animation and
 * starts a new thread for the native chat query. That thread hands the native list handle to
 * DeserializeMessages, which moves to the UI thread to read and wrap the messages, publish them
 * through Messages and show the no-chats message when there are none. Seek requests from messages
 * are re-raised as OnSeekRecording.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Chat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Interaction logic for RecordingChats.xaml
    /// </summary>
    public partial class RecordingChats : UserControl
    {
        /// <summary>
        /// Holds the thread of the latest chat query, so the next session change can Join it before
        /// starting another.
        /// </summary>
        private Thread queryThread = null;
        public RecordingChats()
        {
            InitializeComponent();
        }

        public event EventHandler<SeekRecordingEventArgs> OnSeekRecording;

        /// <summary>
        /// Any change to this value, including one from a binding, runs SessionIdChangedCallback,
        /// which starts the chat load.
        /// </summary>
        public static readonly DependencyProperty SessionIdProperty = DependencyProperty.Register(
      "SessionId",
      typeof(string),
      typeof(RecordingChats),
      new UIPropertyMetadata("", new PropertyChangedCallback(SessionIdChangedCallback)));
        public string SessionId
        {
            get { return (string)GetValue(SessionIdProperty); }
            set { SetValue(SessionIdProperty, value); }
        }

        public static readonly DependencyProperty MessagesProperty = DependencyProperty.Register(
      "Messages",
      typeof(List<MessageWrapper>),
      typeof(RecordingChats),
      new UIPropertyMetadata(new List<MessageWrapper>()));
        public List<MessageWrapper> Messages
        {
            get { return (List<MessageWrapper>)GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }

        private static void SessionIdChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as RecordingChats;

            // Clears the shown chats at once, so the old session's messages are not displayed
            // while the new query runs.
            sender.Messages = new List<MessageWrapper>();

            // Join blocks the calling thread until the previous query has finished, so only one
            // query thread runs at a time.
            sender.queryThread?.Join();
            var id = sender.SessionId;
            sender.NoRecordingSelectedMessage.Visibility = Visibility.Collapsed;
            sender.NoChatsAvailableMessage.Visibility = Visibility.Collapsed;
            sender.AnimationContainer.Visibility = Visibility.Visible;
            // Only the native query runs off the UI thread; id is read beforehand because a WPF
            // dependency property can only be read on its owning thread.
            sender.queryThread = new Thread(() =>
            {
                var nativeMessages = GraphQL.GraphQLClient_PlaybackChatContainerQuery(id);

                // Loop through, convert, and add each message to our list
                sender.DeserializeMessages(nativeMessages);
            });
            sender.queryThread.Start();
        }

        private void DeserializeMessages(IntPtr nativeMessages)
        {
            // BeginInvoke queues this work on the UI thread, so the native list is read and the
            // controls are changed there; the query thread does not wait for it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var messages = new List<MessageWrapper>();
                var listSize = GraphQL.GraphQLClient_ChatListSize(nativeMessages);
                // Walks from the last index down to 0, so the messages are stored in reverse
                // order: with three messages, indices 2, 1 and 0 are added in that order.
                for (int i = listSize - 1; i >= 0; i--)
                {
                    var msg = GraphQL.GraphQLClient_ChatListMessageAt(nativeMessages, i);
                    var msgWrapper = new MessageWrapper(new GraphQL.ChatMessage(msg), "no");
                    messages.Add(msgWrapper);
                }

                // Assigning a new list instead of adding to the old one changes the property
                // value, which raises the change that bindings react to.
                this.Messages = messages; // Update property
                this.AnimationContainer.Visibility = Visibility.Collapsed;
                if (listSize == 0)
                {
                    this.NoChatsAvailableMessage.Visibility = Visibility.Visible;
                }
            }));
        }

        private void Message_OnSeekRecording(object sender, SeekRecordingEventArgs e)
        {
            OnSeekRecording?.Invoke(sender, e); // Emits event to the window that is loading the user control
        }
    }
}
