/*
 * Holds the live room view's UI state for data binding. The two toggle flags and the sidebar
 * context raise PropertyChanged whenever they are set. The room, streaming and room-access
 * contexts are built once in the constructor and exposed read-only. The constructor reads
 * connection info from the native configuration so the room-access context can use its host name.
 */
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Dashboard.RoomAccessDialog;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;

namespace Fennodex.WPF.LiveRoom
{
    public class LiveroomContext : INotifyPropertyChanged
    {
        //UI State
        private bool sidebarOpen;
        private bool drawToolOpen;
        private SidebarContext sidebar;
        private StreamingContext streaming;
        private Room room;
        private RoomAccessContext roomAccess;

        public LiveroomContext(Dispatcher dispatcher, Room room)
        {
            // Connection info is fetched before anything else because RoomAccessContext needs its
            // host name; the same room object is shared by the sidebar and room-access contexts.
            var connectionInfo = Fennodex.UI.NativeMethods.Configuration.GetConnectionInfo();
            // This goes through the property setter, so it raises PropertyChanged during
            // construction, before any handler can be attached.
            Sidebar = new SidebarContext(dispatcher, room);
            streaming = new StreamingContext();
            this.room = room;
            this.roomAccess = new RoomAccessContext(connectionInfo.HostName, room);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the room passed to the constructor; there is no setter and no change
        /// notification.
        /// </summary>
        public Room Room => room;
        
        public bool SidebarOpen
        {
            get { return sidebarOpen; }
            // The notification fires on every set, even when the value is unchanged.
            set { sidebarOpen = value; OnPropertyChanged("SidebarOpen"); }
        }
        public bool DrawToolOpen
        {
            get { return drawToolOpen; }
            set { drawToolOpen = value; OnPropertyChanged("DrawToolOpen"); }
        }

        public SidebarContext Sidebar
        {
            get { return sidebar; }
            set { sidebar = value; OnPropertyChanged("Sidebar"); }
        }
        public StreamingContext Streaming 
        {
            get => streaming;
        }
        public RoomAccessContext RoomAccess
        {
            get => roomAccess;
        }

        private void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local before the null check, so a handler removed on
            // another thread cannot cause a null call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
