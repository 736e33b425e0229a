using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Dashboard;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Shown after a fatal connection drop, once the live room has been unloaded and has quit
    /// its native video room. It connects to the same room again, as the lobby transition does;
    /// a status of 0 enters the live room, anything else goes back to the dashboard.
    /// </summary>
    public partial class LiveRoomReconnection : UserControl
    {
        private readonly Room room;
        private bool connectStarted = false;

        /// <summary>
        /// Kept in a field because native code calls it after LiveRoom_ConnectToVideoRoom returns.
        /// </summary>
        private LiveRoomInterface.SdlConnectedToRoomCallback connectedToRoomCallback;

        /// <summary>
        /// The room name handed to native code as UTF-8, released once the connection reports back.
        /// </summary>
        private MarshallingHelper.UTF8String roomName;

        public LiveRoomReconnection(Room room, bool wasRoomReallocated)
        {
            InitializeComponent();
            this.room = room;
            connectedToRoomCallback = OnConnectedToRoom;
            MessageText.Text = wasRoomReallocated
                ? "The room was moved to another server. Reconnecting..."
                : "Connection lost. Reconnecting...";
        }

        private void LiveRoomReconnection_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the view is re-parented; the room is joined once.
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
            Logger.Debug("Reconnecting: LiveRoom_ConnectToVideoRoom returned {0}", result);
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
                    Logger.Info("Reconnected to room {0}, session {1}", room.Id, sessionId);
                    CustomCommands.EnterRoom.Execute(room, this);
                }
                else
                {
                    Logger.Error("Could not reconnect to room {0}, status {1}", room.Id, statusCode);
                    CustomCommands.TryExecute(CustomCommands.GoToDashboard, null, this);
                }
            }));
        }
    }
}
