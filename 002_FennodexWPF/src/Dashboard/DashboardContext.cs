/*
 * Holds the dashboard's bindable state: version text, room info, a room link and a processing
 * flag, each setter raising PropertyChanged so WPF bindings refresh. Initialize fills that state
 * by reading the version from a text file, asking the native GraphQL client for the display name
 * and each room, and then merging the rooms into the existing RoomInfo.Rooms collection. The
 * constructor must run first because Initialize writes through the roomInfo field it creates. Any
 * exception during Initialize is logged and turned into a false return, so callers get no
 * partial-failure detail.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Policy;

namespace Fennodex.WPF.Dashboard
{
    public class DashboardContext : INotifyPropertyChanged
    {
        public string VersionInfo {
            get => version;
            set {
                version = value;
                OnPropertyChanged("VersionInfo");
            }
        }

        public RoomContext RoomInfo
        {
            get => roomInfo;
            set
            {
                roomInfo = value;
                OnPropertyChanged("RoomInfo");
            }
        }

        public bool ShowPostLoginAnimation {
            get => showPostLoginAnimation;
            set
            {
                showPostLoginAnimation = value;
                OnPropertyChanged("ShowPostLoginAnimation");
            }
        }

        public string RoomLink
        {
            get => roomLink;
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
                // InteractivityEnabled is computed from this flag and has no setter of its own, so
                // its change must be announced here or bound controls would keep a stale enabled
                // state.
                OnPropertyChanged("InteractivityEnabled");
            }
        }

        public bool InteractivityEnabled => !ProcessingRoomLink;

        RoomContext roomInfo;
        string version;
        bool showPostLoginAnimation;
        string roomLink;
        bool processingRoomLink;

        public DashboardContext()
        {
            this.RoomInfo = new RoomContext();
        }

        /// <summary>
        /// Returns true only if every step succeeds; a failure partway leaves the values already
        /// assigned in place. The flags and credits are written straight to roomInfo, so no
        /// RoomInfo change notification is raised by this method.
        /// </summary>
        public bool Initialize(bool canCreateRoom, int roomCount, int roomCredits)
        {
            try
            {
                // The path is relative, so it resolves against the process working directory; a
                // missing file throws and sends the method to the catch block. The text is
                // appended unchanged, including any trailing newline.
                VersionInfo = "Version " + File.ReadAllText("desktop-current-version.txt");
                Logger.Info("Using Fennodex desktop client version " + version);

                roomInfo.UserName = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetDisplayName(), true);
                roomInfo.CanCreateRoom = canCreateRoom;
                roomInfo.RoomCredits = roomCredits;

                var managedRooms = DeserializeRooms(roomCount);

                ConditionallyUpdateRooms(roomCount, managedRooms);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());

                return false;
            }
        }

        /// <summary>
        /// Builds exactly roomCount rooms, one native query per index; a count of zero or less
        /// yields an empty list. New char arrays start as all '\0', so TrimEnd('\0') strips
        /// whatever tail the native call did not write and leaves only the returned text.
        /// </summary>
        static List<Room> DeserializeRooms(int roomCount)
        {
            var managedRooms = new List<Room>();

            for (int ix = 0; ix < roomCount; ++ix)
            {
                char[] name = new char[1024];
                char[] hash = new char[1024];
                char[] id = new char[1024];
                char[] ownerId = new char[1024];
                char[] owner = new char[1024];
                char[] orgId = new char[1024];

                int participantCount;
                bool isPublic;
                bool isYourRoom;
                bool canRecord;
                bool canInvite;

                GraphQL.GraphQLClient_GetRoomData(ix, name, hash, id, ownerId, owner, orgId, out participantCount, out isPublic, out isYourRoom, out canRecord, out canInvite);

                string roomId = new string(id).TrimEnd('\0');

                // NOTE: determined as an interim solution to not updating the room permissions in this project
                canInvite = RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomInviteCreate, roomId);

                // The canInvite passed here is the REST permission result from just above, not the
                // value the native call returned.
                Room managedRoom = new Room
                (
                    new string(name).TrimEnd('\0'),
                    new string(hash).TrimEnd('\0'),
                    roomId,
                    new string(ownerId).TrimEnd('\0'),
                    new string(owner).TrimEnd('\0'),
                    new string(orgId).TrimEnd('\0'),
                    participantCount,
                    isPublic,
                    canInvite,
                    isYourRoom,
                    isYourRoom
                )
                {
                    IsYourRoom = isYourRoom,
                    CanRecord = canRecord
                };

                managedRooms.Add(managedRoom);
            }

            return managedRooms;
        }

        /// <summary>
        /// Keeps existing Room objects when the server list matches by position. Example: current
        /// [A,B] and new [A,B] copy fields in place; new [B,A] or [A,B,C] clear and rebuild the
        /// list. Updating in place keeps the same instances, so anything already holding them keeps
        /// working.
        /// </summary>
        void ConditionallyUpdateRooms(int roomCount, List<Room> managedRooms)  // shuffles or updates the rooms in place instead.
        {
            // The loop below indexes both lists up to roomCount, which is safe only because counts
            // are checked equal first and DeserializeRooms returns exactly roomCount items.
            bool shouldShuffle = managedRooms.Count != this.roomInfo.Rooms.Count;

            if (!shouldShuffle)
            {
                for (int ix = 0; ix < roomCount; ++ix)
                {
                    Room currentRoom = this.roomInfo.Rooms[ix];
                    Room serverUpdateRoom = managedRooms[ix];

                    if (currentRoom.Id != serverUpdateRoom.Id)
                    {
                        shouldShuffle = true;
                        break;
                    }
                }
            }

            if (shouldShuffle)
            {
                // Clear then re-add replaces the contents without replacing the collection
                // instance that RoomInfo exposes.
                this.roomInfo.Rooms.Clear();
                foreach (Room room in managedRooms)
                {
                    this.roomInfo.Rooms.Add(room);
                }
            }
            else
            {
                // update rooms
                for (int ix = 0; ix < roomCount; ++ix)
                {
                    Room currentRoom = this.roomInfo.Rooms[ix];
                    Room serverUpdateRoom = managedRooms[ix];

                    currentRoom.Name = serverUpdateRoom.Name;
                    currentRoom.Hash = serverUpdateRoom.Hash;
                    currentRoom.Id = serverUpdateRoom.Id;
                    currentRoom.OwnerId = serverUpdateRoom.OwnerId;
                    currentRoom.Owner = serverUpdateRoom.Owner;
                    currentRoom.OrganizationId = serverUpdateRoom.OrganizationId;
                    currentRoom.ParticipantCount = serverUpdateRoom.ParticipantCount;
                    currentRoom.IsPublic = serverUpdateRoom.IsPublic;
                    currentRoom.IsYourRoom = serverUpdateRoom.IsYourRoom;
                    currentRoom.CanRecord = serverUpdateRoom.CanRecord;
                    currentRoom.CanInvite = serverUpdateRoom.CanInvite;
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the event to a local first means an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        void OnPropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
