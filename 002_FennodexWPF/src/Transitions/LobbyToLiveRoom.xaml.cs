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
    /// connection is made. Once Room is set and the control is loaded, it connects once; when the
    /// native side reports back, a status of 0 enters the live room with the room, anything else
    /// goes back to the dashboard.
    /// </summary>
    public partial class LobbyToLiveRoom : UserControl
    {
        private Dashboard.Room room;
        private bool connectStarted = false;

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
        /// The room to connect to. Callers put the control in the window first and then set this.
        /// </summary>
        public Dashboard.Room Room
        {
            get { return room; }
            set
            {
                room = value;
                if (IsLoaded)
                {
                    Connect();
                }
            }
        }

        private void LobbyToLiveRoom_Loaded(object sender, RoutedEventArgs e)
        {
            if (room != null)
            {
                Connect();
            }
        }

        private void Connect()
        {
            if (connectStarted)
            {
                return;
            }
            connectStarted = true;

            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            string profileId = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
            bool isRoomMFA = room.Features.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA);
            roomName = new MarshallingHelper.UTF8String(room.Name);

            int result = LiveRoomInterface.LiveRoom_ConnectToVideoRoom(connectionInfo.HostName, connectionInfo.HostPort,
                room.Id, roomName.Data, room.IsPublic, room.OwnerId == profileId, isRoomMFA,
                connectedToRoomCallback, room.Mode == RoomModes.StreamOnly);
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
                    Logger.Info("Connected to room {0}, session {1}", room.Id, sessionId);
                    CustomCommands.EnterRoom.Execute(room, this);
                }
                else
                {
                    Logger.Error("Could not connect to room {0}, status {1}", room.Id, statusCode);
                    CustomCommands.TryExecute(CustomCommands.GoToDashboard, null, this);
                }
            }));
        }
    }
}
