/*
 * Represents one room card as a bindable object: each settable property stores its value and
 * raises PropertyChanged, and a derived value is notified together with the field it depends on. A
 * room is built in one of three ways: directly from dashboard data through the constructor, from a
 * room-access response, or from a native room view read through GraphQL accessors, which is freed
 * after reading. The background image is chosen once, in the constructor, from the last characters
 * of the room ID. Features are cached when supplied and otherwise fetched synchronously on first
 * access.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.ComponentModel;

namespace Fennodex.WPF.Dashboard
{
    public class Room : INotifyPropertyChanged
    {
        string name;
		string hash;
        string id;
        string ownerId;
		string owner;
		string organizationId;
		int participantCount;
        bool isPublic;
        bool canInvite;
        bool canDelete;
        bool canUpdate;
        RoomModes mode;
        RESTApi.FeaturesResponse features;
        bool canJoinRoom;
        bool isYourRoom;
        bool canRecord;

        bool skipLobby = false;

        public Room(string name, string hash, string id, string ownerId, string owner, string organizationId, int participantCount, bool isPublic, bool canInvite, bool canDelete, bool canUpdate)
		{
            this.name = name;
            this.hash = hash;
			this.id = id;
			this.ownerId = ownerId;
			this.owner = owner;
			this.organizationId = organizationId;
			this.participantCount = participantCount;
            this.isPublic = isPublic;
            this.canInvite = canInvite;
            this.canDelete = canDelete;
            this.canUpdate = canUpdate;
            // The image is picked only here, from the constructor's id. Assigning Id later does
            // not change BackgroundImageSource, which has a private setter.
            this.BackgroundImageSource = new Uri(getBackgroundImageFromId(id));
		}

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Hash
		{
			get
			{
				return hash;
			}
			set
			{
				hash = value;
				OnPropertyChanged("Hash");
			}
		}

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string OwnerId
        {
            get
            {
                return ownerId;
            }
            set
            {
                ownerId = value;
                OnPropertyChanged("OwnerId");
            }
        }

        public string Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
                OnPropertyChanged("Owner");
            }
        }

        public string OrganizationId
        {
            get
            {
                return organizationId;
            }
            set
            {
                organizationId = value;
                OnPropertyChanged("OrganizationId");
            }
        }

        public int ParticipantCount
        {
            get
            {
                return participantCount;
            }
            set
            {
                participantCount = value;
                OnPropertyChanged("ParticipantCount");
                // SessionInProgress is computed from participantCount, so it is notified whenever
                // the count changes.
                OnPropertyChanged("SessionInProgress");
            }
        }

        public bool SessionInProgress
        {
            // True for any count above zero; zero or a negative count means no session.
            get { return participantCount > 0; }
        }

        public bool IsPublic
        {
            get
            {
                return isPublic;
            }
            set
            {
                isPublic = value;
                OnPropertyChanged("IsPublic");
            }
        }

        public bool CanInvite
        {
            get => canInvite;
            set
            {
                canInvite = value;
                OnPropertyChanged("CanInvite");
            }
        }

        public bool CanDelete
        {
            get => canDelete;
            set
            {
                canDelete = value;
                OnPropertyChanged("CanDelete");
            }
        }

        public bool CanUpdate
        {
            get => canUpdate;
            set
            {
                canUpdate = value;
                OnPropertyChanged("CanUpdate");
            }
        }

        public RoomModes Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public bool SkipLobby
        {
            get => skipLobby;
            set
            {
                skipLobby = value;
                OnPropertyChanged("SkipLobby");
            }
        }

        public bool CanJoinRoom
        {
            get => canJoinRoom;
            set
            {
                canJoinRoom = value;
                OnPropertyChanged("CanJoinRoom");
            }
        }

        public RESTApi.FeaturesResponse Features
        {
            get
            {
                // Filled lazily: a null cache triggers a fetch by Id, and .Result blocks the
                // calling thread until the REST call completes. If the fetch returns null, the
                // next access fetches again.
                if (features == null)
                {
                    Logger.Warn($"Tried accessing room features but they weren't cached (Room: {Name}). Fetching synchronously...");
                    features = RESTApi.FeaturesByRoomID(Id).Result;
                }

                return features;
            }
            // Unlike the other properties, this setter only stores the value and raises no
            // PropertyChanged.
            set => features = value;
        }

        public bool IsYourRoom
        {
            get => isYourRoom;
            set
            {
                isYourRoom = value;
                OnPropertyChanged("IsYourRoom");
            }
        }

        public bool CanRecord
        {
            get => canRecord;
            set
            {
                canRecord = value;
                OnPropertyChanged("CanRecord");
            }
        }

        /// <summary>
        /// Set once the user has passed this room's MFA code, so the lobby and recordings don't ask again.
        /// </summary>
        public bool UserVerifiedRoomMFA { get; set; }

        public Uri BackgroundImageSource { get; private set; }

        /// <summary>
        /// getBackgroundImageFromId uses this array's length as its modulus, so adding an entry
        /// changes which image each ID gets.
        /// </summary>
        private static string[] imageUrls = 
        {
            "pack://application:,,,/Resources/room-card-bg-gold.jpg",
            "pack://application:,,,/Resources/room-card-bg-green.jpg",
            "pack://application:,,,/Resources/room-card-bg-purple.jpg"
        };

        private string getBackgroundImageFromId(string roomId)
        {
            int reducedHash = 0;
            // Reads at most the last four characters. Because the loop also stops at the ID's
            // length, the first character is skipped for IDs of four characters or fewer, and a
            // one-character ID sums to 0.
            for (int i = 1; i < 5 && i < roomId.Length; i++)
            {
                var c = roomId[roomId.Length - i];
                // Each character adds its code minus 48, which equals its digit value for '0' to
                // '9'; letters add more, for example 'a' adds 49.
                reducedHash += ((int)c - 48); // Subtract ascii code to get a digit
            }

            // For example, an ID ending in "1234" sums 4+3+2+1 = 10, and 10 % 3 = 1 picks the
            // green image.
            return imageUrls[reducedHash % imageUrls.Length];
        }

        // This creates a Room object from an API response DTO, so it can
        // have common logic.
        public static Room RoomFromAccessResponseHack(string hash, RESTApi.RoomAccessByHashResponse response)
        {
            // Owner, owner ID and organization ID are empty, the participant count is 0 and all
            // three permission flags are false. The features are stored straight into the field,
            // so the Features getter does not fetch them later.
            return new Room(response.RoomDisplayName, hash, response.RoomId, "", "", "", 0, response.roomAccessInfo.isRoomPublic, false, false, false)
            {
                features = response.featuresResponse,
            };
        }

        /// <summary>
        /// Builds a Room from a native room view (join sequence or room view query) and frees the view.
        /// </summary>
        public static Room RoomFromPtr(IntPtr roomData)
        {
            // Read first because one value feeds three places: canDelete, canUpdate and
            // IsYourRoom.
            bool isYourRoom = GraphQL.GraphQLClient_RoomDataGetIsYourRoom(roomData);
            Room room = new Room(
                GraphQL.CStringToStringUni(GraphQL.GraphQLClient_RoomDataGetRoomName(roomData), false),
                GraphQL.CStringToString(GraphQL.GraphQLClient_RoomDataGetRoomHash(roomData), false),
                GraphQL.CStringToString(GraphQL.GraphQLClient_RoomDataGetRoomId(roomData), false),
                GraphQL.CStringToString(GraphQL.GraphQLClient_RoomDataGetCreatorId(roomData), false),
                GraphQL.CStringToStringUni(GraphQL.GraphQLClient_RoomDataGetOwnerName(roomData), false),
                GraphQL.CStringToString(GraphQL.GraphQLClient_RoomDataGetOrganizationId(roomData), false),
                GraphQL.GraphQLClient_RoomDataGetParticipantCount(roomData),
                GraphQL.GraphQLClient_RoomDataGetIsPublic(roomData),
                GraphQL.GraphQLClient_RoomDataGetCanInvite(roomData),
                isYourRoom,
                isYourRoom)
            {
                // These two are set through the object initializer, so they go through the
                // notifying setters, but no handler can be attached yet at this point.
                IsYourRoom = isYourRoom,
                CanRecord = GraphQL.GraphQLClient_RoomDataGetCanRecord(roomData),
            };
            // Deallocation happens only after every accessor has read from roomData, and the
            // pointer must not be used after this method returns.
            GraphQL.GraphQLClient_RoomDataDealloc(roomData);
            return room;
        }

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
