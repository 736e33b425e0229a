using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Chat;
using Fennodex.WPF.Events;
using Fennodex.WPF.Recording;
using Fennodex.WPF.Theme;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for Sidebar.xaml
    /// </summary>
    public partial class Sidebar : UserControl
    {
        public delegate void CloseRequestedHandler(bool open);
        
        public event EventHandler<SeekRecordingEventArgs> OnSeekRecording;
        public event CloseRequestedHandler CloseRequested;

        public Sidebar()
        { 
            // Opens the GraphQL websocket client against the configured host on every
            // construction, before the XAML loads.
            var connectionInfo = Configuration.GetConnectionInfo();
            GraphQL.GraphQLClient_WebsocketInit($"wss://{connectionInfo.HostName}/api/graphql");

            InitializeComponent();
        }

        public SidebarContext SidebarContext
        {
            get { return this.DataContext as SidebarContext; }
            set { this.DataContext = value; }
        }

        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            // Choose not to show chat and/or notes based on state of SidebarContext.ChatEnabled and SidebarContext.NotesEnabled
            var chatColumn = this.FindName("ChatColumn") as ColumnDefinition;
            var notesColumn = this.FindName("NotesColumn") as ColumnDefinition;
            // SidebarContext must be set by the time Loaded fires. A zero width hides that pane,
            // and when both panes are enabled the star widths split the space evenly.
            chatColumn.Width = SidebarContext.ChatEnabled ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            notesColumn.Width = SidebarContext.NotesEnabled ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

            // When we are loaded, initially set the width of the sidebar to be 1/4 of the window width.  After that,
            // listen for size changes of the main window and adjust the sidebar width to match.
            Root.Width = (Application.Current.MainWindow.ActualWidth / 4);
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
            SidebarContext.Chats.NewMessageReceived += NewMessageOrNoteReceived;
            SidebarContext.Notes.NewNoteReceived += NewMessageOrNoteReceived;
            IsVisibleChanged += UserControl_VisibilityChanged;
        }

        /// <summary>
        /// Keeps the quarter-width rule on every resize, e.g. a 1600 px window gives a 400 px
        /// sidebar.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Root.Width = (e.NewSize.Width / 4);
        }

        // This is called when the visibility of the sidebar changes.
        private void UserControl_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event fires on both transitions; only the change to visible clears the
            // notification.
            if (IsVisible)
            {
                // Was recently set from HIDDEN to VISIBLE; clear sidebar notification.
                LiveRoomInterface.LiveRoom_VideoRoomSetShowSidebarNotification(false);
            }
        }

        // Respond to the parent asking us to update the native notification to indicate that we
        // received a new message or note.
        private void NewMessageOrNoteReceived(object sender, EventArgs e)
        {
            // Only indicate notification to parent if we are not currently visible because if we're visible no
            // notification is needed.
            if (IsVisible == false)
            {
                LiveRoomInterface.LiveRoom_VideoRoomSetShowSidebarNotification(true);
            }
        }

        private void ChatPane_OnSeekRecording(object sender, SeekRecordingEventArgs e)
        {
            OnSeekRecording?.Invoke(sender, e);
        }

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Untoggles the native options button before the parent is asked to close the sidebar.
            LiveRoomInterface.LiveRoom_VideoRoomUntoggleOptionsButton(true);

            // Send CloseRequested event back to parent to close the sidebar.
            CloseRequested?.Invoke(false);
        }
    }
}
