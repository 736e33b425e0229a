using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Dashboard;

namespace Fennodex.WPF.Transitions
{
    /// <summary>
    /// Shown between the lobby (or an automatic rejoin) and the live room while the video room
    /// connection is made. Once loaded, it connects to Room; when the native side reports
    /// back, a status of 0 enters the live room with the room, anything else goes back to the
    /// dashboard.
    /// </summary>
    public partial class LobbyToLiveRoom : UserControl
    {
        /// <summary>
        /// Kept in a field because native code calls it after LiveRoom_ConnectToVideoRoom returns.
        /// </summary>
        private LiveRoomInterface.SdlConnectedToRoomCallback connectedToRoomCallback;

        /// <summary>
        /// The room name handed to native code as UTF-8, released once the connection reports back.
        /// </summary>
        private MarshallingHelper.UTF8String roomName;

        public LobbyToLiveRoom()
        {
            InitializeComponent();
            connectedToRoomCallback = OnConnectedToRoom;
        }

        /// <summary>
        /// The room to connect to. Callers set it right after creating the control or putting it
        /// in the window, so it is set before Loaded is raised.
        /// </summary>
        public Dashboard.Room Room { get; set; }

        private void LobbyToLiveRoom_Loaded(object sender, RoutedEventArgs e)
        {
            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            string profileId = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
            bool isRoomMFA = Room.Features.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA);
            roomName = new MarshallingHelper.UTF8String(Room.Name);

            int result = LiveRoomInterface.LiveRoom_ConnectToVideoRoom(connectionInfo.HostName, connectionInfo.HostPort,
                Room.Id, roomName.Data, Room.IsPublic, Room.OwnerId == profileId, isRoomMFA,
                connectedToRoomCallback, Room.Mode == RoomModes.StreamOnly);
            Logger.Debug("LiveRoom_ConnectToVideoRoom returned {0}", result);
        }

        /// <summary>
        /// Called by native code, possibly off the UI thread, so the outcome is handled on the
        /// dispatcher.
        /// </summary>
        private void OnConnectedToRoom(int statusCode, long sessionId)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                roomName?.Dispose();

                if (statusCode == 0)
                {
                    Logger.Info("Connected to room {0}, session {1}", Room.Id, sessionId);
                    CustomCommands.EnterRoom.Execute(Room, this);
                }
                else
                {
                    Logger.Error("Could not connect to room {0}, status {1}", Room.Id, statusCode);
                    CustomCommands.TryExecute(CustomCommands.GoToDashboard, null, this);
                }
            }));
        }
    }
}
