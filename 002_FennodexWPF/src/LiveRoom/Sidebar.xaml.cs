/*
 * Hosts the live room's chat and notes panes in a sidebar a quarter as wide as the main window.
 * The constructor opens the GraphQL websocket to the configured host before the XAML loads. On
 * load, the columns are sized from the SidebarContext flags, and handlers are attached for window
 * resizing, new messages or notes, and visibility. New items that arrive while the sidebar is
 * hidden turn on a notification, and showing the sidebar turns it off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for Sidebar.xaml
    /// </summary>
    public partial class Sidebar : UserControl
    {
        public delegate void CloseRequestedHandler(bool open);
        public event CloseRequestedHandler CloseRequested;
        public event EventHandler<Chat.SeekRecordingEventArgs> OnSeekRecording;

        public Sidebar()
        {
            UI.NativeMethods.Configuration.ConnectionInfo connectionInfo = UI.NativeMethods.Configuration.GetConnectionInfo();
            UI.NativeMethods.GraphQL.GraphQLClient_WebsocketInit("wss://" + connectionInfo.HostName + ":" + connectionInfo.HostPort + "/api/graphql");
            InitializeComponent();
        }

        public SidebarContext SidebarContext
        {
            get { return DataContext as SidebarContext; }
            set { DataContext = value; }
        }

        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            ColumnDefinition chat = FindName("ChatColumn") as ColumnDefinition;
            ColumnDefinition notes = FindName("NotesColumn") as ColumnDefinition;

            // A disabled pane gets a zero-width column and an enabled one a star share, so with
            // both enabled they split the width evenly.
            chat.Width = SidebarContext.ChatEnabled ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            notes.Width = SidebarContext.NotesEnabled ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

            // Example: a main window 1600 pixels wide gives a 400-pixel sidebar.
            // MainWindow_SizeChanged keeps the same ratio afterwards.
            Root.Width = Application.Current.MainWindow.ActualWidth / 4;

            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
            // SidebarContext must already be set when the control loads, since it is dereferenced
            // here and above.
            SidebarContext.Chats.NewMessageReceived += NewMessageOrNoteReceived;
            SidebarContext.Notes.NewNoteReceived += NewMessageOrNoteReceived;
            IsVisibleChanged += UserControl_VisibilityChanged;

        }

        /// <summary>
        /// Detaches from the main window, so a sidebar that has left the screen is not kept alive
        /// by it. Root_Loaded attaches again if the sidebar comes back.
        /// </summary>
        private void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.SizeChanged -= MainWindow_SizeChanged;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Root.Width = e.NewSize.Width / 4;
        }

        private void UserControl_VisibilityChanged(
            object sender,
            DependencyPropertyChangedEventArgs e
            )
        {
            if (IsVisible)
            {
                // Showing the sidebar clears the pending notification.
                UI.NativeMethods.LiveRoomInterface.LiveRoom_VideoRoomSetShowSidebarNotification(false);
            }
        }

        private void NewMessageOrNoteReceived(object sender, EventArgs e)
        {
            if (!IsVisible)
            {
                // A message or note that arrives while hidden turns on the notification, because
                // the user cannot see it.
                UI.NativeMethods.LiveRoomInterface.LiveRoom_VideoRoomSetShowSidebarNotification(true);
            }
        }

        private void ChatPane_OnSeekRecording(object sender,
            Chat.SeekRecordingEventArgs e
            )
        {
            // Forwards seek requests from the chat pane, unchanged, to this control's listeners.
            OnSeekRecording?.Invoke(sender, e);
        }

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Releases the options button in the room, then tells listeners to close the sidebar
            // by passing false.
            UI.NativeMethods.LiveRoomInterface.LiveRoom_VideoRoomUntoggleOptionsButton(true);
            CloseRequested?.Invoke(false);
        }
    }
}
