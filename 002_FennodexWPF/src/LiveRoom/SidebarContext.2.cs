/*
 * Holds which sidebar pane is showing, along with the chat and notes view models behind it, for
 * WPF binding. A single selectedPane field backs three boolean properties, so exactly one of them
 * reads true at a time. The constructor creates both child contexts for the room, works out which
 * features are enabled and picks the starting pane. OnSidebarToggled then passes open and close
 * changes to both children.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace Fennodex.WPF.LiveRoom
{
    public class SidebarContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Chat.ChatContext chats;
        private Notes.NotesContext notes;
        /// <summary>
        /// This default is always overwritten by the constructor's choice of pane.
        /// </summary>
        private SidebarPanes selectedPane = SidebarPanes.Chat;
        public bool NotesSelected
        {
            get { return (selectedPane == SidebarPanes.Notes); }
            set
            {
                // Assigning false is ignored, so a pane is left only by selecting another one.
                // Setting true raises notifications for all three flags, because switching panes
                // changes what the other two getters return.
                if (value is true)
                {
                    selectedPane = SidebarPanes.Notes;
                    OnPropertyChanged("NotesSelected");
                    OnPropertyChanged("ChatSelected");
                    OnPropertyChanged("FileStreamerSelected");
                }
            }
        }
        public bool ChatSelected
        {
            get { return (selectedPane == SidebarPanes.Chat); }
            set
            {
                if (value is true)
                {
                    selectedPane = SidebarPanes.Chat;
                    OnPropertyChanged("NotesSelected");
                    OnPropertyChanged("ChatSelected");
                    OnPropertyChanged("FileStreamerSelected");
                }
            }
        }
        public bool FileStreamerSelected
        {
            get { return (selectedPane == SidebarPanes.FileStreamer); }
            set
            {
                if (value is true)
                {
                    selectedPane = SidebarPanes.FileStreamer;
                    OnPropertyChanged("NotesSelected");
                    OnPropertyChanged("ChatSelected");
                    OnPropertyChanged("FileStreamerSelected");
                }
            }
        }
        public Chat.ChatContext Chats
        {
            get
            {
                return chats;
            }
            set
            {
                chats = value;
                OnPropertyChanged("Chats");
            }
        }
        public Notes.NotesContext Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
                OnPropertyChanged("Notes");
            }
        }
        /// <summary>
        /// These flags are set only in the constructor and raise no change notification, so later
        /// assignments would not refresh bound UI.
        /// </summary>
        public bool ChatEnabled { get; set; } = false;
        public bool NotesEnabled { get; set; } = false;

        public SidebarContext(Dispatcher dispatcher, Dashboard.Room room)
        {
            Chats = new Chat.ChatContext(dispatcher, room);
            this.Notes = new Notes.NotesContext(dispatcher, room);
            // StreamOnly rooms turn chat off whatever the room's features are; in other modes the
            // matching feature flag decides.
            ChatEnabled = (room.Mode == Dashboard.RoomModes.StreamOnly) ? false : room.Features.HasFeature(UI.NativeMethods.RESTApi.Feature.AllowRoomChat);
            NotesEnabled = (room.Mode == Dashboard.RoomModes.StreamOnly) ? false : room.Features.HasFeature(UI.NativeMethods.RESTApi.Feature.AllowRoomNotes);
            // Falls back to Notes whenever chat is off, even when notes is off as well.
            selectedPane = ChatEnabled ? SidebarPanes.Chat : SidebarPanes.Notes;
        }

        public void OnSidebarToggled(bool sidebarOpen)
        {
            Chats.OnSidebarToggled(sidebarOpen);
            Notes.OnSidebarToggled(sidebarOpen);
        }

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
