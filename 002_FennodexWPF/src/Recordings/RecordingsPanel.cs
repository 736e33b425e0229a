/*
 * Side panel that lists a room's recorded sessions and their chat, and opens a native playback
 * connection for the chosen session. Selecting a card marks it active and sets SelectedRecording
 * on the shared data context, which lets the Recordings control start native rendering. It then
 * closes any previous connection and connects over a websocket URL built from the configured host.
 * When the session list arrives, the panel hides its loading indicator, shows an empty-state
 * message if needed and auto-selects the starting session once. It also sizes itself by window
 * width, deletes recordings after confirmation, switches between list and chat tabs, and seeks
 * playback on chat requests.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennodex.UI;
using NativeMethods = Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Interaction logic for RecordingsPanel.xaml
    /// </summary>
    public partial class RecordingsPanel : UserControl
    {
        /// <summary>
        /// -1 until a connection is opened; this value is what the first disconnect and an unload
        /// before any selection pass to native code.
        /// </summary>
        private int connectionIndex;
        /// <summary>
        /// Kept in a field so the delegate stays referenced while native code may call it.
        /// </summary>
        private NativeMethods.LiveRoomInterface.RecordingConnectionStateCallback connectionStateCallback;

        public RecordingsPanel()
        {
            InitializeComponent();

            connectionIndex = -1;
            connectionStateCallback = new NativeMethods.LiveRoomInterface.RecordingConnectionStateCallback(OnRecordingConnectionStatus);
        }

        private void RecordingsPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            NativeMethods.SDL.SDLinterface_DisconnectFromRecording(connectionIndex);
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each card's StackPanel has the session item it displays as its DataContext.
            ManagedSessionData data = (ManagedSessionData)((StackPanel)sender).DataContext;
            Card_Select(data);
        }

        /// <summary>
        /// SelectedRecording is raised before loading so the host control can create the native
        /// view first. All sessions are deactivated so that only the chosen one ends up Active.
        /// </summary>
        private void Card_Select(ManagedSessionData data)
        {
            var context = DataContext as RecordingsDataContext;

            if (context != null)
            {
                context.SelectedRecording = true;
            }

            foreach (ManagedSessionData session in context.Sessions)
            {
                session.Active = false;
            }

            Load_Recording(data);
        }

        private void Load_Recording(ManagedSessionData session)
        {
            session.Active = true;

            try
            {
                // The previous connection is closed before opening the new one; a failure here is
                // logged and does not stop the new connection.
                NativeMethods.SDL.SDLinterface_DisconnectFromRecording(connectionIndex);
            }
            catch (Exception ex)
            {
                NativeMethods.Logger.Error("Error while closing recording connection: " + ex.ToString());
            }

            try
            {
                NativeMethods.Configuration.ConnectionInfo info = NativeMethods.Configuration.GetConnectionInfo();

                string hostName = info.HostName;
                string hostPort = info.HostPort;

                string websocketTarget = $"wss://{hostName}:{hostPort}/websockets?sessionId={session.Id}";

                // The duration is stop minus start, for example 10:00:00 to 10:05:30 gives 330000
                // ms. Unparseable timestamps throw and end up in the logged catch.
                var start = DateTime.Parse(session.StartedAt);
                var stop = DateTime.Parse(session.StoppedAt);
                var t = stop - start;

                // The returned index is kept for the next disconnect, whether on reselection or on
                // unload.
                connectionIndex = NativeMethods.SDL.SDLinterface_ConnectToRecording(websocketTarget, session.RecordingId, session.DisplayName, t.TotalMilliseconds, connectionStateCallback);

                Chats.SessionId = session.Id;

                var context = DataContext as RecordingsDataContext;

                // Only the session named as the starting one is seeked; its time is multiplied by
                // 1000, so 90 becomes 90000.
                if (session.Id == context.StartingSessionId)
                {
                    NativeMethods.SDL.SDLinterface_RecordingViewSetTimeOffset(context.StartingSessionTime * 1000);
                }
            }
            catch (Exception ex)
            {
                NativeMethods.Logger.Error("Error while connecting to recording: " + ex.ToString());
            }
        }

        /// <summary>
        /// Called by native code, possibly off the UI thread, when the playback connection changes state.
        /// The codes are the native side's own; they are logged.
        /// </summary>
        private void OnRecordingConnectionStatus(int status)
        {
            NativeMethods.Logger.Info("Recording connection status: {0}", status);
        }

        /// <summary>
        /// Width breakpoints on the window's actual width: 1920 and above gives 480, 860 and above
        /// gives 380, anything smaller gives 320. A 1280-wide window therefore gives 380.
        /// </summary>
        private void Resize()
        {
            Window window = Window.GetWindow(this);

            if (window != null)
            {
                double w = window.ActualWidth;
                if (w >= 1920)
                {
                    this.Width = 480;
                } else if (w >= 860)
                {
                    this.Width = 380;
                } else
                {
                    this.Width = 320;
                }
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the RecordingId. Marking the click handled stops it being
            // processed further up the element tree.
            var id = (sender as Button).Tag as string;
            e.Handled = true;
            var context = DataContext as RecordingsDataContext;

            var session = Array.Find<ManagedSessionData>(context.Sessions, (ManagedSessionData s) => s.RecordingId == id);
         
            if (session != null)
            {
                var confirmed = DeleteRecordingConfirmation.ShowPopup(session.DisplayName);
             
                if (confirmed)
                {
                    // Sends the session update with the current UTC time in round-trip ISO 8601
                    // format, then drops every session with that recording id from the local list.
                    NativeMethods.GraphQL.GraphQLClient_UpdateSessionMutation(context.RoomId, session.Id, System.DateTime.UtcNow.ToString("o"));

                    context.Sessions = (from s in context.Sessions where s.RecordingId != id select s).ToArray();
                }
            }
        }

        private void RecordingsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            Resize();

            Window window = Window.GetWindow(this);

            if (window != null)
            {
                window.SizeChanged += (object s, SizeChangedEventArgs _e) => Resize();
            }

            RecordingsDataContext context = DataContext as RecordingsDataContext;
            // Calls the DataContextChanged handler directly, so the panel subscribes to a context
            // that was already set before it loaded.
            RecordingsPanel_DataContextChanged(context, default(DependencyPropertyChangedEventArgs));
        }

        private void RecordingsPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var context = DataContext as RecordingsDataContext;
            
            if (context != null)
            {
                context.PropertyChanged += Context_PropertyChanged;
            }
        }

        private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Sessions")
            {
                LoadingContainer.Visibility = Visibility.Hidden;
                
                var context = sender as RecordingsDataContext;
                if (context != null) { 
                    NoSavedRecordingMessage.Visibility = (context.Sessions.Length == 0) ? Visibility.Visible : Visibility.Collapsed;

                    // Auto-selection waits until the card list has items. StartingSessionId is
                    // then cleared so the starting session is selected only once.
                    if (Cards.Items.Count > 0)
                    {
                        var targetSession = Array.Find<ManagedSessionData>(context.Sessions, (ManagedSessionData s) => s.Id == context.StartingSessionId);
                      
                        if (targetSession != null)
                        {
                            Card_Select(targetSession);
                            context.StartingSessionId = "";
                        }
                    }
                }
            }
        }

        private void RecordingListButton_Click(object sender, RoutedEventArgs e)
        {
            var context = DataContext as RecordingsDataContext;

            context.RecordingsListOpened = true;

            RecordingListButton.Content = FindResource("CameraRed");
            ChatButton.Content = FindResource("BubbleGray");
        }

        private void ChatButton_Click(object sender, RoutedEventArgs e)
        {
            var context = DataContext as RecordingsDataContext;

            // The chat tab opens only when there is at least one session. Icon resources are
            // swapped to mark the active tab.
            if (context.Sessions.Length != 0) {
                context.ChatsOpened = true;

                RecordingListButton.Content = FindResource("CameraGray");
                ChatButton.Content = FindResource("BubbleRed");
            }
        }

        private void Chats_OnSeekRecording(object sender, Chat.SeekRecordingEventArgs e)
        {
            // The chat's seek time is multiplied by 1000, the same scaling used for the starting
            // time in Load_Recording.
            NativeMethods.SDL.SDLinterface_RecordingViewSetTimeOffset(e.SeekTime * 1000);
        }
    }
}
