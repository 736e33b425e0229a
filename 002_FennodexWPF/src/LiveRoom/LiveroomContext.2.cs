/*
 * View model for a live room that holds the room, a sidebar view model built from the same
 * dispatcher and room, and two flags for whether the sidebar and the drawing tool are open. Each
 * setter stores its value and raises PropertyChanged with the property's name so WPF bindings
 * refresh. Opening or closing the sidebar also forwards the new state to the sidebar view model.
 */
using Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom.LiveRoomComponents;
using System.ComponentModel;
using System.Windows.Threading;

namespace Fennodex.WPF.LiveRoom
{
    public class LiveroomContext : INotifyPropertyChanged
    {
        private bool sidebarOpen;
        private bool drawToolOpen;
        private SidebarContext sidebar;
        private Room room;

        public LiveroomContext(Dispatcher dispatcher, Room room)
        {
            var connection = Fennodex.UI.NativeMethods.Configuration.GetConnectionInfo();
            this.Sidebar = new SidebarContext(dispatcher, room);
            this.room = room;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Room Room
        {
            get => this.room;
        }
        public bool SidebarOpen
        {
            get { return sidebarOpen; }
            set
            {
                sidebarOpen = value;
                OnPropertyChanged("SidebarOpen");
                // This runs after the change notification, so bound views already hold the new
                // flag when the sidebar reacts; it also runs when the value is unchanged.
                this.Sidebar.OnSidebarToggled(value);
            }
        }

        public bool DrawToolOpen
        {
            get { return drawToolOpen; }
            set
            {
                drawToolOpen = value;
                OnPropertyChanged("DrawToolOpen");
            }
        }

        public SidebarContext Sidebar
        {
            get { return sidebar; }
            set
            {
                sidebar = value;
                OnPropertyChanged("Sidebar");
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
