/*
 * Holds the sidebar state for a live room as a bindable object. It creates the chat and notes
 * contexts for the room on the given dispatcher, and uses the room's mode and feature flags to
 * decide whether chat and notes are available. The pane on show is kept in one enum field, and
 * three boolean selection properties are views of it. Setting any of them to true switches the
 * pane and raises change notices for all three.
 */
using Fennodex.WPF.Chat;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Notes;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Fennodex.WPF.LiveRoom
{
    public class SidebarContext : INotifyPropertyChanged
    {
        public SidebarContext(Dispatcher dispatcher, Room room)
        {
            Chats = new ChatContext(dispatcher, room);
            Notes = new NotesContext(dispatcher, room);

            // Stream-only rooms never enable chat, whatever their features; other modes take the
            // answer from the AllowRoomChat feature flag.
            ChatEnabled = room.Mode != RoomModes.StreamOnly ?
                room.Features.HasFeature(UI.NativeMethods.RESTApi.Feature.AllowRoomChat) :
                false;

            NotesEnabled = room.Mode != RoomModes.StreamOnly ?
                room.Features.HasFeature(UI.NativeMethods.RESTApi.Feature.AllowRoomNotes) :
                false;

            // Chat opens first when enabled; otherwise Notes is chosen, even when NotesEnabled is
            // false, so a stream-only room starts on Notes.
            selectedPane = ChatEnabled
                ? SidebarPanes.Chat
                : SidebarPanes.Notes;
        }

        /// <summary>
        /// The initializer runs before the constructor body, which always overwrites it.
        /// </summary>
        private SidebarPanes selectedPane = SidebarPanes.Chat;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool NotesSelected
        {
            get { return this.selectedPane == SidebarPanes.Notes; }

            set
            {
                // Setting false is ignored; a pane is left only by setting another pane's property
                // true, which keeps exactly one of the three true, like a radio group.
                if (value == true)
                {
                    this.selectedPane = SidebarPanes.Notes;
                    // All three names are raised because changing the one field can flip each
                    // selection getter.
                    this.OnPropertyChanged("NotesSelected");
                    this.OnPropertyChanged("ChatSelected");
                    this.OnPropertyChanged("FileStreamerSelected");
                }
            }
        }

        public bool ChatSelected
        {
            get { return this.selectedPane == SidebarPanes.Chat; }

            set
            {
                if (value == true)
                {
                    this.selectedPane = SidebarPanes.Chat;
                    this.OnPropertyChanged("NotesSelected");
                    this.OnPropertyChanged("ChatSelected");
                    this.OnPropertyChanged("FileStreamerSelected");
                }
            }
        }

        public bool FileStreamerSelected
        {
            get { return this.selectedPane == SidebarPanes.FileStreamer; }
            set
            {
                if (value == true)
                {
                    this.selectedPane = SidebarPanes.FileStreamer;
                    this.OnPropertyChanged("NotesSelected");
                    this.OnPropertyChanged("ChatSelected");
                    this.OnPropertyChanged("FileStreamerSelected");
                }
            }
        }

        private ChatContext chats;
        public ChatContext Chats
        {
            get { return this.chats; }
            set
            {
                this.chats = value;
                this.OnPropertyChanged("Chats");
            }
        }

        private NotesContext notes;
        public NotesContext Notes
        {
            get { return this.notes; }
            set
            {
                this.notes = value;
                this.OnPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// These are set in the constructor, and as auto-properties they raise no change notice.
        /// </summary>
        public bool ChatEnabled { get; set; }
        public bool NotesEnabled { get; set; }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
