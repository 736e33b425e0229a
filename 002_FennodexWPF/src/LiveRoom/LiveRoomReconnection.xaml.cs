using System.Windows.Controls;
using Fennodex.WPF.Dashboard;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Shown after a fatal connection drop, once the live room has been unloaded and has quit
    /// its native video room. Its LobbyToLiveRoom connects to the same room again as the lobby's
    /// transition does: the live room on success, the dashboard otherwise.
    /// </summary>
    public partial class LiveRoomReconnection : UserControl
    {
        public LiveRoomReconnection(Room room, bool wasRoomReallocated)
        {
            InitializeComponent();
            MessageText.Text = wasRoomReallocated
                ? "The room was moved to another server. Reconnecting..."
                : "Connection lost. Reconnecting...";
            Connection.Room = room;
        }
    }
}
