/*
 * Holds the dashboard's bindable state: a version label, a post-login animation flag, a room link
 * with its processing flag, and a RoomContext with the user's rooms. Initialize fills it from a
 * list of REST dashboard rooms, a user name and a room credit count. It reads the version file,
 * sets the user fields on the room context, converts the REST rooms into Room objects in a fixed
 * order, and then merges them into the existing collection. The merge either rebuilds the
 * collection or updates the existing Room objects in place. Every property setter raises
 * PropertyChanged so WPF bindings refresh.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Fennodex.WPF.Dashboard
{
    public class DashboardContext : INotifyPropertyChanged
	{
		/// <summary>
		/// Created in the constructor and read directly by Initialize and the merge, not through
		/// RoomInfo, so replacing it through the RoomInfo setter changes which context they write
		/// to.
		/// </summary>
		RoomContext roomInfo;
        string version;
        bool showPostLoginAnimation;
        string roomLink;
        bool processingRoomLink = false;

		public DashboardContext()
		{
			RoomInfo = new RoomContext();
		}

		#region Members

		public string VersionInfo
        {
            get
            {
                return version;
            }
            set
            {
                // The setter stores the value with a "Version " prefix, so setting "1.2" reads
                // back as "Version 1.2", and the getter never returns the raw input.
                version = "Version " + value;
                OnPropertyChanged("VersionInfo");
            }
        }

        public RoomContext RoomInfo
        {
            get
            {
                return roomInfo;
            }
            set
            {
                roomInfo = value;
                OnPropertyChanged("RoomInfo");
            }
        }

        public bool ShowPostLoginAnimation
        {
            get
            {
                return showPostLoginAnimation;
            }
            set
            {
                showPostLoginAnimation = value;
                OnPropertyChanged("ShowPostLoginAnimation");
            }
        }

        public string RoomLink
        {
            get
            {
                return roomLink;
            }
            set
            {
                roomLink = value;
                OnPropertyChanged("RoomLink");
            }
        }

        public bool ProcessingRoomLink
        {
            get => processingRoomLink;
            set
            {
                processingRoomLink = value;
                OnPropertyChanged("ProcessingRoomLink");
                // InteractivityEnabled is derived from this flag and has no setter of its own, so
                // its change notification has to be raised here.
                OnPropertyChanged("InteractivityEnabled");
            }
        }

        public bool InteractivityEnabled
        {
            get => !ProcessingRoomLink;
        }
		#endregion

        /// <summary>
        /// Returns true only if every step succeeds. Any exception is logged and turns into false,
        /// and the steps done before it, such as the version label, stay applied.
        /// </summary>
        public bool Initialize(List<RESTApi.DashboardRoom> dashboardRooms, string userName, int roomCredits)
        {
            try
            {
                // The path is relative, so the file is resolved against the process's current
                // directory. A missing file makes the read throw, and Initialize then returns
                // false.
                VersionInfo = System.IO.File.ReadAllText("current-version.txt");
                Logger.Info($"Using Fennodex desktop client version {VersionInfo}");

                roomInfo.UserName = userName;
                // Creating a room is allowed only with a positive credit count; 0 or a negative
                // count disables it.
                roomInfo.CanCreateRoom = roomCredits > 0;
                roomInfo.RoomCredits = roomCredits;

                var managedRooms = DeserializeRooms(dashboardRooms);
                ConditionallyUpdateRooms(managedRooms);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                return false;
            }

        }

        private static List<Room> DeserializeRooms(List<RESTApi.DashboardRoom> dashboardRooms)
        {
            // Sorts descending by JoinedAt, falling back to CreatedAt when JoinedAt is the empty
            // string; the comparison is between strings, not parsed dates. For example, a room
            // with JoinedAt "b" sorts before a room with an empty JoinedAt and CreatedAt "a".
            var rooms = dashboardRooms.OrderByDescending(o => o.JoinedAt != "" ? o.JoinedAt : o.CreatedAt);
            var managedRooms = new List<Room>();
            foreach (var room in rooms)
            {
                // The three permission flags are looked up per room ID through
                // RESTApi.HasPermissionForRoom, so they reflect whatever permissions RESTApi holds
                // when this runs.
                var managedRoom = new Room(
                    room.DisplayName,
                    room.Hash,
                    room.Id,
                    room.CreatorId,
                    room.CreatorDisplayName,
                    room.OrganizationId,
                    room.ParticipantCount,
                    room.IsPublic,
                    RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomInviteCreate, room.Id),
                    RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomDelete, room.Id),
                    RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomUpdate, room.Id));
                managedRooms.Add(managedRoom);
            }
            return managedRooms;
        }

        /// <summary>
        /// If the list of rooms in <paramref name="managedRooms"/> is different from the list of rooms
        /// in this RoomContext, this method updates the rooms.
        /// - If the list of rooms is of a different length, or if at least one room at the same index
        /// has a different ID, the list of rooms is considered to be different.
        /// - If there is no change in ID of rooms at each index, the attributes of the rooms in
        /// the room context are updated to match the rooms in <paramref name="managedRooms"/>.
        /// </summary>
        /// <param name="managedRooms">The updated list of rooms.</param>
        private void ConditionallyUpdateRooms(List<Room> managedRooms)
        {
            // For example, existing IDs [A, B] with new IDs [A, B] update in place, while new IDs
            // [B, A] or [A, B, C] rebuild the collection. Two empty lists count as equal and leave
            // the collection untouched.
            var updateRequired = managedRooms.Count != roomInfo.Rooms.Count;

            if (!updateRequired)
            {
                for (var i = 0; i < managedRooms.Count; i++)
                {
                    var room = roomInfo.Rooms[i];
                    var managedRoom = managedRooms[i];
                    if (room.Id != managedRoom.Id)
                    {
                        updateRequired = true;
                        break;
                    }
                }
            }

            if (updateRequired)
            {
                // Rebuilding clears the collection and adds the rooms back, so the
                // ObservableCollection raises a reset followed by one add per room.
                roomInfo.Rooms.Clear();
                foreach (var room in managedRooms)
                {
                    roomInfo.Rooms.Add(room);
                }
            }
            else
            {
                // Updating in place keeps the same Room instances, so anything bound to them gets
                // per-property notifications instead of a new item. State that is set after
                // construction, such as Mode, SkipLobby, Features, IsYourRoom and CanRecord, is
                // not copied and keeps its old value.
                for (var i = 0; i < managedRooms.Count; i++)
                {
                    var room = roomInfo.Rooms[i];
                    var managedRoom = managedRooms[i];
                    room.Name = managedRoom.Name;
                    room.Hash = managedRoom.Hash;
                    room.Id = managedRoom.Id;
                    room.OwnerId = managedRoom.OwnerId;
                    room.Owner = managedRoom.Owner;
                    room.OrganizationId = managedRoom.OrganizationId;
                    room.ParticipantCount = managedRoom.ParticipantCount;
                    room.IsPublic = managedRoom.IsPublic;
                    room.CanInvite = managedRoom.CanInvite;
                    room.CanDelete = managedRoom.CanDelete;
                    room.CanUpdate = managedRoom.CanUpdate;
                }
            }
            // Raised in both branches, even when nothing changed.
            OnPropertyChanged("RoomInfo");
        }

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied to a local before the null check, so a subscriber removed between
		/// the check and the call does not lead to a null invocation.
		/// </summary>
		private void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
