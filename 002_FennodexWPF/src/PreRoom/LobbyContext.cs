/*
 * Exposes a room's participant count and a device context to data binding, with occupancy flags
 * and text derived from the count, and raises change notifications so bound views refresh; the
 * video view id is kept in step with the device context.
 */
using System.ComponentModel;
using System.Windows.Threading;
using Fennodex.WPF.Dashboard;

namespace Fennodex.WPF.PreRoom
{
    public class LobbyContext : INotifyPropertyChanged
    {
        private double micVolume;
        private int viewId;
        private Room room;

        public Room Room
        {
            get { return room; }
            set { room = value; OnPropertyChanged("Room"); }
        }

        public LobbyContext(int viewId, Room room, DispatcherObject parent)
        {
            // Device must exist before VideoViewId is assigned, because that setter writes through
            // to Device.VideoViewId.
            Device = new DeviceContext(viewId, parent);
            VideoViewId = viewId;
            this.room = room;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public int RoomParticipantCount
        {
            get => room.ParticipantCount;
            // SessionInProgress and OccupancyText are computed from this count, so they are
            // notified too; reading it needs a non-null room.
            set { room.ParticipantCount = value; OnPropertyChanged("RoomParticipantCount"); OnPropertyChanged("SessionInProgress"); OnPropertyChanged("OccupancyText"); }
        }
        public bool SessionInProgress => RoomParticipantCount > 0;
        public string OccupancyText
        {
            get
            {
                // A count of 1 yields "Currently 1 participant here"; a count of 3 yields
                // "Currently 3 participants here".
                if (RoomParticipantCount > 0)
                    return $"Currently {RoomParticipantCount} " + (RoomParticipantCount == 1 ? "participant " : "participants ") + "here";
                else
                    return $"No one's in the room";
            }
        }
        public DeviceContext Device { get; private set; }
        public int VideoViewId
        {
            get { return viewId; }
            set
            {
                viewId = value;
                Device.VideoViewId = value;
            }
        }
        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
