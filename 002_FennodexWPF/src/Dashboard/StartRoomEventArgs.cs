/*
 * Event arguments that carry the ID of a room to start, given at construction.
 */
using System;

namespace Fennodex.WPF.Dashboard
{
	public class StartRoomEventArgs : EventArgs
	{
        public StartRoomEventArgs(string roomID)
        {
            RoomID = roomID;
        }

        public string RoomID { get; set; }
    }
}
