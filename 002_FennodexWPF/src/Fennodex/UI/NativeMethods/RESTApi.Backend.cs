/*
 * Exposes operations of the native FennodexBackend library to managed code. The P/Invoke
 * declarations pass strings as BSTRs and get back opaque handles to native response objects. The
 * async wrappers run each blocking native call on a Task and hand the returned handle to a
 * Response subclass. The constructor of that subclass reads data out of the handle through further
 * native getters, stored in its base as _response. Some data is copied once at construction, while
 * most properties call the native getter again on every read, so a wrapper depends on its handle
 * staying usable for as long as it is read.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods {

	public static partial class RESTApi {

		#region RESTApi

		/// <summary>
		/// The login entry point takes the email, password, two-factor code and tracking id as
		/// BSTRs and returns a pointer to a native response object rather than a managed result.
		/// </summary>
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_Login(
			[MarshalAs(UnmanagedType.BStr)] string email,
			[MarshalAs(UnmanagedType.BStr)] string password,
			[MarshalAs(UnmanagedType.BStr)] string code2fa,
			[MarshalAs(UnmanagedType.BStr)] string trackingId
		);
		/// <summary>
		/// Returns a native response handle, which GuestLogin wraps in a LoginResponse on a worker
		/// thread.
		/// </summary>
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GuestLogin(
			[MarshalAs(UnmanagedType.BStr)] string email,
			[MarshalAs(UnmanagedType.BStr)] string displayName
		);
		/// <summary>
		/// U1 makes the marshaler read a one-byte bool; without it the default bool return
		/// marshaling expects a four-byte Win32 BOOL and could misread the value.
		/// </summary>
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool BackendAPI_Logout();
		/// <summary>
		/// Unlike the Task wrappers below, these public externs run synchronously on whatever
		/// thread calls them.
		/// </summary>
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool BackendAPI_IsLoggedIn();
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool BackendAPI_RefreshPermissions();

		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_FeaturesByOrganizationID(
			[MarshalAs(UnmanagedType.BStr)] string organizationID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_FeaturesByRoomID(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		/// <summary>
		/// Public and returns the raw handle, so the caller does the wrapping itself;
		/// RoomWebSocketResponse is built from an IntPtr and reads a signaling URL through a
		/// connection-info getter.
		/// </summary>
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr BackendAPI_GetRoomConnectionInfo(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool BackendAPI_UpdatePermissionsByRoomID(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_GetCurrentAccount();
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_EditCurrentAccount(
			[MarshalAs(UnmanagedType.BStr)] string displayName
		);
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_GetUnusedCredits();
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_RequestPasswordReset();
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_RequestMFAActivation();
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_RequestMFADeactivation();
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GetRoomByID(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GetRoomAccessByHash(
			[MarshalAs(UnmanagedType.BStr)] string roomHash
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_SSOAuthorizationRequest(
			[MarshalAs(UnmanagedType.BStr)] string idp,
			[MarshalAs(UnmanagedType.BStr)] string username
		);
		/// <summary>
		/// No CharSet is given here, but the parameter is explicitly marshaled as a BSTR, which is
		/// always UTF-16, so the string is passed the same way as in the other declarations.
		/// </summary>
		[DllImport("FennodexBackend.dll")]
		private static extern IntPtr BackendAPI_SSOLogin(
			[MarshalAs(UnmanagedType.BStr)] string trackingId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GenerateSpecialInvite(
			[MarshalAs(UnmanagedType.BStr)] string roomId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_ActivateSpecialInvite(
			[MarshalAs(UnmanagedType.BStr)] string roomId,
			[MarshalAs(UnmanagedType.BStr)] string specialInviteCode
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_ValidateSpecialInvite(
			[MarshalAs(UnmanagedType.BStr)] string roomId,
			[MarshalAs(UnmanagedType.BStr)] string specialInviteCode
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_AcceptSpecialInvite(
			[MarshalAs(UnmanagedType.BStr)] string roomId,
			[MarshalAs(UnmanagedType.BStr)] string specialInviteCode
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GetDashboardRooms();
		/// <summary>
		/// isPublic is marshaled as a single byte to match the native bool parameter, the same as
		/// in EditRoom.
		/// </summary>
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_CreateRoom(
			[MarshalAs(UnmanagedType.BStr)] string creditAssignmentId,
			[MarshalAs(UnmanagedType.BStr)] string displayName,
			[MarshalAs(UnmanagedType.U1)] bool isPublic
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_EditRoom(
			[MarshalAs(UnmanagedType.BStr)] string roomId,
			[MarshalAs(UnmanagedType.BStr)] string displayName,
			[MarshalAs(UnmanagedType.U1)] bool isPublic
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_DeleteRoom(
			[MarshalAs(UnmanagedType.BStr)] string roomId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_RemoveRoomFromDashboard(
			[MarshalAs(UnmanagedType.BStr)] string roomId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_VerifyRoomMFA(
			[MarshalAs(UnmanagedType.BStr)] string roomIdOrHash,
			[MarshalAs(UnmanagedType.BStr)] string codeMfa,
			[MarshalAs(UnmanagedType.BStr)] string trackingId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GetActiveAlerts();
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_DismissAlert(
			[MarshalAs(UnmanagedType.BStr)] string alertId
		);

		#endregion

		#region Asynchronous RESTApi

		/// <summary>
		/// StartNew runs the blocking native call on a thread-pool thread, which keeps it off the
		/// caller's thread. The LoginResponse constructor also runs on that worker. Any exception
		/// from the interop call or the constructor is stored in the task and surfaces when it is
		/// awaited.
		/// </summary>
		public static Task<LoginResponse> GuestLogin(string email, string displayName) {
			return Task<LoginResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GuestLogin(email, displayName);
				return new LoginResponse(response);
			});
		}

		/// <summary>
		/// Sends the new display name and wraps the returned handle in an AccountResponse.
		/// </summary>
		public static Task<AccountResponse> EditCurrentAccount(string displayName) {
			return Task<AccountResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_EditCurrentAccount(displayName);
				return new AccountResponse(response);
			});
		}

		/// <summary>
		/// The request methods here and below take no arguments and return only a base Response, so
		/// any outcome is read through the base class.
		/// </summary>
		public static Task<Response> RequestPasswordReset() {
			return Task<Response>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_RequestPasswordReset();
				return new Response(response);
			});
		}

		public static Task<Response> RequestMFAActivation() {
			return Task<Response>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_RequestMFAActivation();
				return new Response(response);
			});
		}

		public static Task<Response> RequestMFADeactivation() {
			return Task<Response>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_RequestMFADeactivation();
				return new Response(response);
			});
		}

		/// <summary>
		/// The RoomAccessByHashResponse constructor makes several more native calls, including
		/// copying the info struct and optionally wrapping the features. All of them run inside
		/// this task as well.
		/// </summary>
		public static Task<RoomAccessByHashResponse> GetRoomAccessByHash(string roomHash) {
			return Task<RoomAccessByHashResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GetRoomAccessByHash(roomHash);
				return new RoomAccessByHashResponse(response);
			});
		}

		/// <summary>
		/// Same pattern as above, written as one expression; DashboardRoomsResponse enumerates
		/// every room in its constructor, so the whole list is built before the task completes.
		/// </summary>
		public static Task<DashboardRoomsResponse> GetDashboardRooms() {
			return Task<DashboardRoomsResponse>.Factory.StartNew(() => new DashboardRoomsResponse(BackendAPI_GetDashboardRooms()));
		}

		public static Task<CreateRoomResponse> CreateRoom(string creditAssignmentId, string displayName, bool isPublic) {
			return Task<CreateRoomResponse>.Factory.StartNew(() => new CreateRoomResponse(BackendAPI_CreateRoom(creditAssignmentId, displayName, isPublic)));
		}

		/// <summary>
		/// EditRoom, DeleteRoom and RemoveRoomFromDashboard return only a base Response, so no room
		/// data comes back from them.
		/// </summary>
		public static Task<Response> EditRoom(string roomId, string displayName, bool isPublic) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_EditRoom(roomId, displayName, isPublic)));
		}

		public static Task<Response> DeleteRoom(string roomId) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_DeleteRoom(roomId)));
		}

		public static Task<Response> RemoveRoomFromDashboard(string roomId) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_RemoveRoomFromDashboard(roomId)));
		}

		/// <summary>
		/// The ActiveAlertsResponse constructor builds the full alert list on the worker thread.
		/// </summary>
		public static Task<ActiveAlertsResponse> GetActiveAlerts() {
			return Task<ActiveAlertsResponse>.Factory.StartNew(() => new ActiveAlertsResponse(BackendAPI_GetActiveAlerts()));
		}

		public static Task<Response> DismissAlert(string alertId) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_DismissAlert(alertId)));
		}
		#endregion

		#region Response implementations

		/// <summary>
		/// The base constructor runs first and sets _response, which is why the signaling URL can
		/// be read in this constructor body.
		/// </summary>
		public class RoomWebSocketResponse : Response {
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomConnectionInfoGetSignalingURL(IntPtr instance);

			/// <summary>
			/// The URL is read once at construction and cached, unlike the property getters on the
			/// other wrappers, which query native code on each read.
			/// </summary>
			public readonly string url;
			public RoomWebSocketResponse(IntPtr response) : base(response) {
				url = BackendAPI_RoomConnectionInfoGetSignalingURL(_response);
			}
		}

		#endregion

		#region Room access by hash implementation

		/// <summary>
		/// PtrToStructure copies the native memory into this struct field by field, in declaration
		/// order, with default sequential layout and each bool as one byte. That makes ten
		/// consecutive bytes, so reordering, adding or re-marshaling a field would shift every
		/// later flag.
		/// </summary>
		public struct RoomAccessInfo {
			[MarshalAs(UnmanagedType.U1)]
			public bool isUserLoggedIn;
			[MarshalAs(UnmanagedType.U1)]
			public bool userHasAccessToRoom;
			[MarshalAs(UnmanagedType.U1)]
			public bool userHasMFASetUp;
			[MarshalAs(UnmanagedType.U1)]
			public bool didUserSignInWithSSO;
			[MarshalAs(UnmanagedType.U1)]
			public bool canUserJoinRoom;
			[MarshalAs(UnmanagedType.U1)]
			public bool isRoomPublic;
			[MarshalAs(UnmanagedType.U1)]
			public bool isRoomMFAProtected;
			[MarshalAs(UnmanagedType.U1)]
			public bool isRoomDndActive;
			[MarshalAs(UnmanagedType.U1)]
			public bool isRoomViewOnlyMode;
			[MarshalAs(UnmanagedType.U1)]
			public bool isUserMFAValid;
		}

		/// <summary>
		/// Reads room-access details for a room identified by its hash: a copied flag struct, an
		/// optional features wrapper, and live getters for the room id and name.
		/// </summary>
		public class RoomAccessByHashResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_RoomAccessResponseGetInfo(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomAccessResponseGetRoomId(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomAccessResponseGetRoomDisplayName(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_RoomAccessResponseHasRoomFeatures(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			private static extern IntPtr BackendAPI_RoomAccessResponseGetRoomFeatures(IntPtr instance);

			/// <summary>
			/// This is a managed copy taken in the constructor, so it does not change if the native
			/// object changes afterwards.
			/// </summary>
			public readonly RoomAccessInfo roomAccessInfo;
			/// <summary>
			/// This stays null when the native response reports no room features, so callers must
			/// null-check it before use.
			/// </summary>
			public readonly FeaturesResponse featuresResponse = null;

			public RoomAccessByHashResponse(IntPtr response) : base(response) {
				// The getter returns a pointer to the native flag block, and the next line copies
				// it into roomAccessInfo.
				var intPtr = BackendAPI_RoomAccessResponseGetInfo(_response);
				roomAccessInfo = (RoomAccessInfo)Marshal.PtrToStructure(intPtr, typeof(RoomAccessInfo));

				// The presence check comes first, so the features getter is only called when the
				// native side reports features.
				if (BackendAPI_RoomAccessResponseHasRoomFeatures(_response)) {
					featuresResponse = new FeaturesResponse(BackendAPI_RoomAccessResponseGetRoomFeatures(_response));
				}
			}

			/// <summary>
			/// RoomId and RoomDisplayName are not cached; each read makes a fresh native call and
			/// allocates a new managed string from the returned BSTR.
			/// </summary>
			public string RoomId {
				get => BackendAPI_RoomAccessResponseGetRoomId(_response);
			}

			public string RoomDisplayName {
				get => BackendAPI_RoomAccessResponseGetRoomDisplayName(_response);
			}
		}

		#endregion

		#region Dashboard Rooms

		/// <summary>
		/// Wraps one room handle taken from a dashboard or create-room response and stores only
		/// that pointer. Every property forwards to a native getter, so values reflect the native
		/// object at the time of the read.
		/// </summary>
		public class DashboardRoom {

			protected readonly IntPtr _dashboardRoom;

			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetId(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetDisplayName(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetHash(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetCreatorId(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetCreatorDisplayName(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetOrganizationId(IntPtr instance);
			/// <summary>
			/// The participant count arrives as a string, not a number, and ParticipantCount parses
			/// it.
			/// </summary>
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetParticipantCount(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetCreatedAt(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_DashboardRoomGetJoinedAt(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_DashboardRoomGetIsPublic(IntPtr instance);

			public DashboardRoom(IntPtr dashboardRoom) {
				_dashboardRoom = dashboardRoom;
			}

			public string Id {
				get => BackendAPI_DashboardRoomGetId(_dashboardRoom);
			}

			public string DisplayName {
				get => BackendAPI_DashboardRoomGetDisplayName(_dashboardRoom);
			}

			public string Hash {
				get => BackendAPI_DashboardRoomGetHash(_dashboardRoom);
			}

			public string CreatorId {
				get => BackendAPI_DashboardRoomGetCreatorId(_dashboardRoom);
			}

			public string CreatorDisplayName {
				get => BackendAPI_DashboardRoomGetCreatorDisplayName(_dashboardRoom);
			}

			public string OrganizationId {
				get => BackendAPI_DashboardRoomGetOrganizationId(_dashboardRoom);
			}

			/// <summary>
			/// The getter returns the parsed value when the string is a valid Int32. A null, empty,
			/// non-numeric or out-of-range string yields 0; for example, "12" gives 12 and "n/a"
			/// gives 0. A real zero therefore cannot be told apart from a parse failure.
			/// </summary>
			public int ParticipantCount {
				get {
					int parsedCount;
					if (Int32.TryParse(BackendAPI_DashboardRoomGetParticipantCount(_dashboardRoom), out parsedCount)) {
						return parsedCount;
					}

					return 0;
				}
			}

			/// <summary>
			/// CreatedAt and JoinedAt are returned as the raw strings from the backend, with no
			/// date parsing.
			/// </summary>
			public string CreatedAt {
				get => BackendAPI_DashboardRoomGetCreatedAt(_dashboardRoom);
			}

			public string JoinedAt {
				get => BackendAPI_DashboardRoomGetJoinedAt(_dashboardRoom);
			}

			/// <summary>
			/// The native getter's bool is marshaled as one byte, like the other U1 returns.
			/// </summary>
			public bool IsPublic {
				get => BackendAPI_DashboardRoomGetIsPublic(_dashboardRoom);
			}
		}

		/// <summary>
		/// Turns a native list of dashboard rooms into a managed List of DashboardRoom wrappers.
		/// </summary>
		public class DashboardRoomsResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern int BackendAPI_DashboardRoomsResponseGetLength(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_DashboardRoomsResponseGetRoomAt(IntPtr instance, int index);
			
			/// <summary>
			/// The constructor asks for the length first and then fetches each index from 0 to size
			/// - 1. A length of 3 gives indices 0, 1 and 2, and a length of zero or less leaves the
			/// list empty. Each DashboardRoom points into this response's native data.
			/// </summary>
			public DashboardRoomsResponse(IntPtr response) : base(response) {
				Rooms = new System.Collections.Generic.List<DashboardRoom>();
				int size = BackendAPI_DashboardRoomsResponseGetLength(_response);
				for (int i = 0; i < size; i++) {
					Rooms.Add(new DashboardRoom(BackendAPI_DashboardRoomsResponseGetRoomAt(_response, i)));
				}
			}

			/// <summary>
			/// The property is get-only, so it can be assigned only in the constructor, but the
			/// list it returns can still be modified by callers.
			/// </summary>
			public System.Collections.Generic.List<DashboardRoom> Rooms {
				get;
			}
		}

		/// <summary>
		/// Wraps the response to CreateRoom and exposes the new room through the same DashboardRoom
		/// accessors used for the dashboard list.
		/// </summary>
		public class CreateRoomResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_CreatedRoomsResponseGetRoom(IntPtr instance);

			public CreateRoomResponse(IntPtr response) : base(response) {
				// The room handle is taken from this response's native object and wrapped right
				// away, so CreatedRoom is never null after construction.
				CreatedRoom = new DashboardRoom(BackendAPI_CreatedRoomsResponseGetRoom(_response));
			}

			public DashboardRoom CreatedRoom {
				get;
			}
		}

		#endregion

		#region Alerts

		/// <summary>
		/// Like DashboardRoom, it keeps only a native alert handle and calls the matching native
		/// getter on each property read.
		/// </summary>
		public class Alert {
			protected readonly IntPtr _alert;

			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AlertGetId(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AlertGetMessage(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AlertGetBeginsAt(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AlertGetExpiresAt(IntPtr instance);

			public Alert(IntPtr alert) {
				_alert = alert;
			}

			public string Id {
				get => BackendAPI_AlertGetId(_alert);
			}

			public string Message {
				get => BackendAPI_AlertGetMessage(_alert);
			}

			/// <summary>
			/// BeginsAt and ExpiresAt come back as raw strings, and any time comparison is left to
			/// the caller.
			/// </summary>
			public string BeginsAt {
				get => BackendAPI_AlertGetBeginsAt(_alert);
			}

			public string ExpiresAt {
				get => BackendAPI_AlertGetExpiresAt(_alert);
			}
		}

		public class ActiveAlertsResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern int BackendAPI_ActiveAlertsResponseGetLength(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_ActiveAlertsResponseGetAlertAt(IntPtr instance, int index);

			/// <summary>
			/// The constructor uses the same length-then-index loop as DashboardRoomsResponse: it
			/// reads the count once and wraps each alert handle in order, and a non-positive count
			/// gives an empty list.
			/// </summary>
			public ActiveAlertsResponse(IntPtr response) : base(response) {
				this.Alerts = new System.Collections.Generic.List<Alert>();
				int size = BackendAPI_ActiveAlertsResponseGetLength(_response);
				for (int i = 0; i < size; i++) {
					this.Alerts.Add(new Alert(BackendAPI_ActiveAlertsResponseGetAlertAt(_response, i)));
				}
			}

			/// <summary>
			/// The list is assigned only in the constructor through the get-only auto-property.
			/// </summary>
			public System.Collections.Generic.List<Alert> Alerts {
				get;
			}
		}
		#endregion
	}

}
