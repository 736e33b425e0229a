using System;
using System.Security;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods {

	public static class RESTApi {

		/// <summary>
		/// Values cross the native boundary as plain integers and must stay in step with the
		/// backend's numbering. Renumbering or inserting a member changes what the backend reports.
		/// Undefined is 0, so default(StatusCode) is never Success.
		/// </summary>
		public enum StatusCode {
			Undefined = 0,
			Success = 1,
			ConnectionError = 2,
			BadRequestError = 3,
			AuthenticationError = 4,
			AuthorizationError = 5,
			NotFoundError = 6,
			ClientError = 7,
			NetworkError = 8,
			ServerError = 9,
			JSONError = 10,
		}

		/// <summary>
		/// Passed to the backend by numeric value; the numbers must match the backend's feature
		/// list.
		/// </summary>
		public enum Feature {
			UnknownFeature = 0,
			AllowPublicRooms = 1,
			AllowRecording = 2,
			AllowRecordingDl = 3,
			AllowRoomChat = 4,
			AllowRoomChatDl = 5,
			AllowRoomNotes = 6,
			AllowRoomNotesDl = 7,
			AllowScreenshare2k = 8,
			AllowScreenshare4k = 9,
			AllowWatermark = 10,
			MuteUponEntry = 11,
			AllowRequiredRoomMFA = 12,
			AllowBoxIntegration = 13,
			AllowRoomDoNotDisturb = 14
		}

		/// <summary>
		/// Passed to the backend by numeric value; inserting a member in the middle would shift
		/// every later permission.
		/// </summary>
		public enum Permission {
			Unknown = 0,
			AdminPortalView = 1,
			AlertCreate = 2,
			OrgCreate = 3,
			OrgDelete = 4,
			OrgList = 5,
			PlanCreate = 6,
			PlanCreateDefault = 7,
			AccountCreate = 8,
			AccountDelete = 9,
			AccountDisable = 10,
			RoomAssign = 11,
			RoomCreate = 12,
			RoomDelete = 13,
			RoomDnd = 14,
			RoomChatDelete = 15,
			RoomChatDownload = 16,
			RoomInviteCreate = 17,
			RoomSessionCreate = 18,
			RoomSessionDelete = 19,
			RoomSessionList = 20,
			RoomSessionWatch = 21,
			RoomDrawingsClearAll = 22,
			CreditAssign = 23,
			CreditUnassign = 24,
			CreditCreate = 25,
			CreditDelete = 26,
			CreditList = 27,
			OrgUpdate = 28,
			OrgView = 29,
			OrgUpdateDeal = 30,
			OrgViewDeal = 31,
			OrgUpdateRevType = 32,
			OrgViewRevType = 33,
			OrgUpdateName = 34,
			PlanFeatureFlagUpdate = 35,
			RoomUpdate = 36,
			OrgNoteCreate = 37,
			OrgNoteList = 38
		}

		public enum Event {
			ForceUpdate = 0,
			CredentialsExpired = 1
		}

		/// <summary>
		/// The members have no explicit values, so Synchronous is 0 and Asynchronous is 1. The
		/// backend receives these integers; reordering the members swaps their meaning.
		/// </summary>
		public enum EventMode {
			Synchronous,
			Asynchronous,
		}

		/// <summary>
		/// A delegate handed to SetEventCallback is marshaled as a native function pointer, and
		/// that pointer does not keep the delegate alive. The caller must hold a reference for as
		/// long as the backend may invoke it; otherwise the collector can reclaim the delegate
		/// while the pointer is still in use.
		/// </summary>
		public delegate void EventCallback();

		/// <summary>
		/// Wraps a native response handle. Status, Error and every getter in the derived classes
		/// call into the library on each read, so nothing is cached and repeated reads repeat the
		/// native call.
		/// </summary>
		public class Response {
			protected readonly IntPtr _response;

			[DllImport("FennodexBackend.dll")]
			private static extern StatusCode BackendAPI_ResponseGetStatus(IntPtr instance);
			/// <summary>
			/// The returned BSTR is copied into a managed string and then freed by the marshaler.
			/// </summary>
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_ResponseGetError(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_ResponseDealloc(IntPtr instance);

			public StatusCode Status {
				get => BackendAPI_ResponseGetStatus(_response);
			}

			public string Error {
				get => BackendAPI_ResponseGetError(_response);
			}

			public Response(IntPtr response) {
				_response = response;
			}
			/// <summary>
			/// Releases the native response. This runs on the finalizer thread whenever the garbage
			/// collector decides, not when the caller stops using the object.
			/// </summary>
			~Response() {
				BackendAPI_ResponseDealloc(_response);
			}
		}

		#region RESTApi

		/// <summary>
		/// Strings are passed as BSTRs. The port travels as text, not as a number.
		/// </summary>
		[DllImport("FennodexBackend.dll", EntryPoint = "BackendAPI_Init", CharSet = CharSet.Unicode)]
		public static extern void Init(
			[MarshalAs(UnmanagedType.BStr)] string hostname,
			[MarshalAs(UnmanagedType.BStr)] string port);
		[DllImport("FennodexBackend.dll", EntryPoint = "BackendAPI_Quit")]
		public static extern void Quit();
		/// <summary>
		/// Returns a handle to a native response. The caller wraps it in LoginResponse, whose
		/// finalizer releases it.
		/// </summary>
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_Login(
			[MarshalAs(UnmanagedType.BStr)] string email,
			[MarshalAs(UnmanagedType.BStr)] string password,
			[MarshalAs(UnmanagedType.BStr)] string code2fa,
			[MarshalAs(UnmanagedType.BStr)] string trackingId
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_GuestLogin(
			[MarshalAs(UnmanagedType.BStr)] string email,
			[MarshalAs(UnmanagedType.BStr)] string displayName
		);
		/// <summary>
		/// U1 makes the marshaler read a one-byte bool. Without it, a bool return is read as a
		/// four-byte Win32 BOOL.
		/// </summary>
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool BackendAPI_Logout();
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool BackendAPI_IsLoggedIn();
		[DllImport("FennodexBackend.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool BackendAPI_RefreshPermissions();
		[DllImport("FennodexBackend.dll", EntryPoint = "BackendAPI_HasPermission")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool HasPermission(Permission permission);
		[DllImport("FennodexBackend.dll", EntryPoint = "BackendAPI_HasPermissionForRoom")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool HasPermissionForRoom(
			Permission permission,
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);

		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_FeaturesByOrganizationID(
			[MarshalAs(UnmanagedType.BStr)] string organizationID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr BackendAPI_FeaturesByRoomID(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr BackendAPI_GetRoomConnectionInfo(
			[MarshalAs(UnmanagedType.BStr)] string roomID
		);
		[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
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

		#region Callback

		/// <summary>
		/// The key is passed as a BSTR together with the event and the mode. The delegate must
		/// outlive the registration, as noted on EventCallback.
		/// </summary>
		[DllImport("FennodexBackend.dll", EntryPoint = "BackendAPI_SetEventCallback", CharSet = CharSet.Unicode)]
		public static extern void SetEventCallback(
			[MarshalAs(UnmanagedType.BStr)] string key,
			Event eventType,
			EventCallback callback,
			EventMode mode
		);

		#endregion

		#region Asynchronous RESTApi

		/// <summary>
		/// The native call blocks until the backend answers, so each wrapper in this region runs it
		/// in a task instead of on the caller's thread. Task.Factory.StartNew uses
		/// TaskScheduler.Current. Any exception from the call, including a missing
		/// FennodexBackend.dll, surfaces when the task is awaited rather than here.
		/// </summary>
		public static Task<LoginResponse> Login(string email, SecureString securePassword, string code2fa, string trackingId) {
			return Task<LoginResponse>.Factory.StartNew(() => {
				// The password leaves the SecureString only as an unmanaged Unicode buffer.
				// PtrToStringUni then copies that buffer into the string passed as the BSTR
				// argument.
				IntPtr bstrPassword = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
				IntPtr response = BackendAPI_Login(email, Marshal.PtrToStringUni(bstrPassword), code2fa, trackingId);
				// This zeroes the buffer before releasing it. It has to stay after PtrToStringUni,
				// which reads from the buffer; moved earlier, that read would see freed memory.
				Marshal.ZeroFreeGlobalAllocUnicode(bstrPassword);
				return new LoginResponse(response);
			});
		}

		public static Task<LoginResponse> GuestLogin(string email, string displayName) {
			return Task<LoginResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GuestLogin(email, displayName);
				return new LoginResponse(response);
			});
		}

		public static Task<bool> Logout() {
			return Task<bool>.Factory.StartNew(() => {
				return BackendAPI_Logout();
			});
		}

		public static Task<bool> RefreshPermissions() {
			// Passes the method group straight to StartNew, which behaves the same as the lambdas
			// used by the other wrappers.
			return Task<bool>.Factory.StartNew(BackendAPI_RefreshPermissions);
		}

		public static Task<FeaturesResponse> FeaturesByOrganizationID(string organizationID) {
			return Task<FeaturesResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_FeaturesByOrganizationID(organizationID);
				return new FeaturesResponse(response);
			});
		}

		public static Task<FeaturesResponse> FeaturesByRoomID(string roomID) {
			return Task<FeaturesResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_FeaturesByRoomID(roomID);
				return new FeaturesResponse(response);
			});
		}

		public static Task<bool> UpdatePermissionsByRoomID(string roomID) {
			return Task<bool>.Factory.StartNew(() => {
				return BackendAPI_UpdatePermissionsByRoomID(roomID);
			});
		}

		public static Task<AccountResponse> GetCurrentAccount() {
			return Task<AccountResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GetCurrentAccount();
				return new AccountResponse(response);
			});
		}

		public static Task<AccountResponse> EditCurrentAccount(string displayName) {
			return Task<AccountResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_EditCurrentAccount(displayName);
				return new AccountResponse(response);
			});
		}

		public static Task<CreditsResponse> GetUnusedCredits() {
			return Task<CreditsResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GetUnusedCredits();
				return new CreditsResponse(response);
			});
		}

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

		public static Task<RoomResponse> GetRoomByID(string roomID) {
			return Task<RoomResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GetRoomByID(roomID);
				return new RoomResponse(response);
			});
		}

		/// <summary>
		/// The room is identified by its hash here, not by its ID; RoomId on the response yields
		/// the ID.
		/// </summary>
		public static Task<RoomAccessByHashResponse> GetRoomAccessByHash(string roomHash) {
			return Task<RoomAccessByHashResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_GetRoomAccessByHash(roomHash);
				return new RoomAccessByHashResponse(response);
			});
		}

		public static Task<SSOAuthResponse> SSOAuthorizationRequest(string idp, string username) {
			return Task<SSOAuthResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_SSOAuthorizationRequest(idp, username);
				return new SSOAuthResponse(response);
			});
		}

		public static Task<SSOLoginResponse> SSOLogin(string trackingId) {
			return Task<SSOLoginResponse>.Factory.StartNew(() => {
				IntPtr response = BackendAPI_SSOLogin(trackingId);
				return new SSOLoginResponse(response);
			});
		}

		public static Task<GenerateSpecialInviteResponse> GenerateSpecialInvite(string roomId) {
			return Task<GenerateSpecialInviteResponse>.Factory.StartNew(() => new GenerateSpecialInviteResponse(BackendAPI_GenerateSpecialInvite(roomId)));
		}

		public static Task<Response> ActivateSpecialInvite(string roomId, string specialInviteCode) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_ActivateSpecialInvite(roomId, specialInviteCode)));
		}

		public static Task<ValidateSpecialInviteResponse> ValidateSpecialInvite(string roomId, string specialInviteCode) {
			return Task<ValidateSpecialInviteResponse>.Factory.StartNew(() => new ValidateSpecialInviteResponse(BackendAPI_ValidateSpecialInvite(roomId, specialInviteCode)));
		}

		public static Task<AcceptSpecialInviteResponse> AcceptSpecialInvite(string roomId, string specialInviteCode) {
			return Task<AcceptSpecialInviteResponse>.Factory.StartNew(() => new AcceptSpecialInviteResponse(BackendAPI_AcceptSpecialInvite(roomId, specialInviteCode)));
		}

		public static Task<DashboardRoomsResponse> GetDashboardRooms() {
			return Task<DashboardRoomsResponse>.Factory.StartNew(() => new DashboardRoomsResponse(BackendAPI_GetDashboardRooms()));
		}

		/// <summary>
		/// creditAssignmentId selects which credit the new room uses, for example an ID taken from
		/// GetUnusedCredits.
		/// </summary>
		public static Task<CreateRoomResponse> CreateRoom(string creditAssignmentId, string displayName, bool isPublic) {
			return Task<CreateRoomResponse>.Factory.StartNew(() => new CreateRoomResponse(BackendAPI_CreateRoom(creditAssignmentId, displayName, isPublic)));
		}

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
		/// Takes either a room ID or a room hash in the same argument.
		/// </summary>
		public static Task<VerifyRoomMFAResponse> VerifyRoomMFA(string roomIdOrHash, string codeMfa, string trackingId) {
			return Task<VerifyRoomMFAResponse>.Factory.StartNew(() => new VerifyRoomMFAResponse(BackendAPI_VerifyRoomMFA(roomIdOrHash, codeMfa, trackingId)));
		}

		public static Task<ActiveAlertsResponse> GetActiveAlerts() {
			return Task<ActiveAlertsResponse>.Factory.StartNew(() => new ActiveAlertsResponse(BackendAPI_GetActiveAlerts()));
		}

		public static Task<Response> DismissAlert(string alertId) {
			return Task<Response>.Factory.StartNew(() => new Response(BackendAPI_DismissAlert(alertId)));
		}
		#endregion

		#region Response implementations

		public class LoginResponse : Response {
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_LoginResponseGetToken(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_LoginResponseGetNeeds2fa(IntPtr instance);

			/// <summary>
			/// Compared as a substring of the error text, not parsed as a number.
			/// </summary>
			private const string NeedsSSOErrorCode = "07112";

			public LoginResponse(IntPtr response) : base(response) { }

			public string Token {
				get => BackendAPI_LoginResponseGetToken(_response);
			}

			public bool Needs2fa {
				get => BackendAPI_LoginResponseGetNeeds2fa(_response);
			}

			/// <summary>
			/// True only when the error text is non-empty and contains NeedsSSOErrorCode anywhere
			/// in it, so the code may sit inside a longer message. A null or empty error gives
			/// false without reaching Contains. Each use of Error is a separate native call, so
			/// this getter calls the backend twice.
			/// </summary>
			public bool NeedsSSO {
				get => !String.IsNullOrEmpty(Error) && Error.Contains(NeedsSSOErrorCode);
			}
		}

		public class FeaturesResponse : Response {
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_FeaturesResponseHasFeature(IntPtr instance, Feature feature);
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_FeaturesResponseIsFeatureConfigurable(IntPtr instance, Feature feature);

			public FeaturesResponse(IntPtr response) : base(response) { }

			public bool HasFeature(Feature feature) {
				return BackendAPI_FeaturesResponseHasFeature(_response, feature);
			}

			public bool IsFeatureConfigurable(Feature feature) {
				return BackendAPI_FeaturesResponseIsFeatureConfigurable(_response, feature);
			}
		}

		public class RoomWebSocketResponse : Response {
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomConnectionInfoGetSignalingURL(IntPtr instance);

			public readonly string url;
			public RoomWebSocketResponse(IntPtr response) : base(response) {
				// The signaling URL is read once, during construction. Unlike the other getters,
				// later reads of url do not call the backend again.
				url = BackendAPI_RoomConnectionInfoGetSignalingURL(_response);
			}
		}

		public class AccountResponse : Response {
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AccountResponseGetId(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AccountResponseGetEmail(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AccountResponseGetDisplayName(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern bool BackendAPI_AccountResponseGetIsUserAuthVerified(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern bool BackendAPI_AccountResponseGetIsUserGuest(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern bool BackendAPI_AccountResponseGetDidUserLogInWithSSO(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AccountResponseGetDeviceId(IntPtr instance);

			public AccountResponse(IntPtr response) : base(response) { }

			public string Id {
				get => BackendAPI_AccountResponseGetId(_response);
			}

			public string Email {
				get => BackendAPI_AccountResponseGetEmail(_response);
			}

			public string DisplayName {
				get => BackendAPI_AccountResponseGetDisplayName(_response);
			}

			public bool IsUserAuthVerified {
				get => BackendAPI_AccountResponseGetIsUserAuthVerified(_response);
			}

			public bool IsUserGuest {
				get => BackendAPI_AccountResponseGetIsUserGuest(_response);
			}

			public bool DidUserLogInWithSSO {
				get => BackendAPI_AccountResponseGetDidUserLogInWithSSO(_response);
			}

			public string DeviceId {
				get => BackendAPI_AccountResponseGetDeviceId(_response);
			}

		}

		public class CreditsResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern int BackendAPI_CreditsResponseGetCreditsLength(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_CreditsResponseGetCreditsAt(IntPtr instance, int index);

			/// <summary>
			/// Credits are read eagerly during construction, so the list is complete before the
			/// task finishes. A length of zero or less skips the loop and leaves the list empty
			/// rather than null.
			/// </summary>
			public CreditsResponse(IntPtr response) : base(response) {
				credits = new System.Collections.Generic.List<Credit>();
				int size = BackendAPI_CreditsResponseGetCreditsLength(_response);
				for (int i = 0; i < size; i++) {
					// Each Credit stores only the raw pointer returned for index i, and reads its
					// fields from it later.
					credits.Add(new Credit(BackendAPI_CreditsResponseGetCreditsAt(_response, i)));
				}
			}

			public System.Collections.Generic.List<Credit> credits {
				get;
			}
		}

		public class RoomResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_RoomResponseGetRoom(IntPtr instance);

			public RoomResponse(IntPtr response) : base(response) {
				// The Room wrapper is created during construction, so Room is never null, whatever
				// Status reports.
				Room = new Room(BackendAPI_RoomResponseGetRoom(_response));
			}

			public Room Room {
				get;
			}
		}

		public class SSOLoginResponse : Response {
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_SSOLoginResponseGetToken(IntPtr instance);

			public SSOLoginResponse(IntPtr response) : base(response) { }

			public string Token {
				get => BackendAPI_SSOLoginResponseGetToken(_response);
			}
		}

		public class SSOAuthResponse : Response {
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_SSOAuthResponseGetAuthURI(IntPtr instance);

			public SSOAuthResponse(IntPtr response) : base(response) { }

			public string AuthURI {
				get => BackendAPI_SSOAuthResponseGetAuthURI(_response);
			}
		}

		#endregion

		#region Class implementations

		/// <summary>
		/// Holds a raw pointer. Each property calls the backend on every read, and this class has
		/// no finalizer of its own.
		/// </summary>
		public class Credit {
			protected readonly IntPtr _credit;

			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_CreditGetID(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_CreditGetCustomerID(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_CreditGetCompanyName(IntPtr instance);

			public Credit(IntPtr credit) {
				_credit = credit;
			}

			public string ID {
				get => BackendAPI_CreditGetID(_credit);
			}

			public string CustomerID {
				get => BackendAPI_CreditGetCustomerID(_credit);
			}

			public string CompanyName {
				get => BackendAPI_CreditGetCompanyName(_credit);
			}
		}

		/// <summary>
		/// Holds a raw pointer. Each property calls the backend on every read, and this class has
		/// no finalizer of its own.
		/// </summary>
		public class Room {
			protected readonly IntPtr _room;

			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomGetDisplayName(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_RoomIsPublic(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_RoomGetOrganizationID(IntPtr instance);

			public Room(IntPtr room) {
				_room = room;
			}

			public string DisplayName {
				get => BackendAPI_RoomGetDisplayName(_room);
			}

			public bool IsPublic {
				get => BackendAPI_RoomIsPublic(_room);
			}

			public string OrganizationID {
				get => BackendAPI_RoomGetOrganizationID(_room);
			}
		}

		#endregion

		#region Room access by hash implementation

		/// <summary>
		/// PtrToStructure reads these fields in declaration order, using the sequential layout C#
		/// gives structs by default. Each flag is marshaled as one byte because of U1. Order and
		/// count must match the native struct exactly: reordering, adding or removing a field
		/// shifts every later flag onto the wrong byte.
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
			private static extern bool BackendAPI_RoomAccessResponseHasRoomFeatures(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			private static extern IntPtr BackendAPI_RoomAccessResponseGetRoomFeatures(IntPtr instance);

			public readonly RoomAccessInfo roomAccessInfo;
			/// <summary>
			/// Stays null when the backend reports no room features, so callers must test for null
			/// before calling HasFeature.
			/// </summary>
			public readonly FeaturesResponse featuresResponse = null;

			public RoomAccessByHashResponse(IntPtr response) : base(response) {
				var intPtr = BackendAPI_RoomAccessResponseGetInfo(_response);
				// The flags are copied into a managed value once, here, so later reads of
				// roomAccessInfo do not go back to native memory.
				roomAccessInfo = (RoomAccessInfo)Marshal.PtrToStructure(intPtr, typeof(RoomAccessInfo));

				// The features pointer is requested and wrapped only after HasRoomFeatures
				// confirms one exists.
				if (BackendAPI_RoomAccessResponseHasRoomFeatures(_response)) {
					featuresResponse = new FeaturesResponse(BackendAPI_RoomAccessResponseGetRoomFeatures(_response));
				}
			}

			public string RoomId {
				get => BackendAPI_RoomAccessResponseGetRoomId(_response);
			}

			public string RoomDisplayName {
				get => BackendAPI_RoomAccessResponseGetRoomDisplayName(_response);
			}
		}

		#endregion

		#region Room session verification

		/// <summary>
		/// IsVerified and RoomId are both read from the native response on each access.
		/// </summary>
		public class VerifyRoomMFAResponse : Response {
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_VerifiedRoomMFAResponseGetIsVerified(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_VerifiedRoomMFAResponseGetRoomId(IntPtr instance);

			public VerifyRoomMFAResponse(IntPtr response) : base(response) { }

			public bool IsVerified {
				get => BackendAPI_VerifiedRoomMFAResponseGetIsVerified(_response);
			}

			public string RoomId {
				get => BackendAPI_VerifiedRoomMFAResponseGetRoomId(_response);
			}
		}

		#endregion

		#region Special Invite

		public class ValidateSpecialInviteResponse : Response {
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_ValidateSpecialInviteResponseGetIsUsed(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_ValidateSpecialInviteResponseGetValid(IntPtr instance);

			public ValidateSpecialInviteResponse(IntPtr response) : base(response) {}

			/// <summary>
			/// Read independently of Valid; the backend reports the two separately.
			/// </summary>
			public bool IsUsed {
				get => BackendAPI_ValidateSpecialInviteResponseGetIsUsed(_response);
			}

			public bool Valid {
				get => BackendAPI_ValidateSpecialInviteResponseGetValid(_response);
			}
		}

		/// <summary>
		/// IsAccepted and RoomHash are separate native reads; RoomHash is what later room access by
		/// hash uses.
		/// </summary>
		public class AcceptSpecialInviteResponse : Response {
			[DllImport("FennodexBackend.dll")]
			[return: MarshalAs(UnmanagedType.U1)]
			private static extern bool BackendAPI_AcceptSpecialInviteResponseGetIsAccepted(IntPtr instance);
			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_AcceptSpecialInviteResponseGetRoomHash(IntPtr instance);

			public AcceptSpecialInviteResponse(IntPtr response) : base(response) {}

			public bool IsAccepted {
				get => BackendAPI_AcceptSpecialInviteResponseGetIsAccepted(_response);
			}
			public string RoomHash {
				get => BackendAPI_AcceptSpecialInviteResponseGetRoomHash(_response);
			}
		}

		public class GenerateSpecialInviteResponse : Response {

			[DllImport("FennodexBackend.dll", CharSet = CharSet.Unicode)]
			[return: MarshalAs(UnmanagedType.BStr)]
			private static extern string BackendAPI_GenerateSpecialInviteResponseGetSpecialInviteCode(IntPtr instance);

			public GenerateSpecialInviteResponse(IntPtr response) : base(response) {}

			public string SpecialInviteCode {
				get => BackendAPI_GenerateSpecialInviteResponseGetSpecialInviteCode(_response);
			}
		}

		#endregion

		#region Dashboard Rooms

		/// <summary>
		/// Holds a raw pointer. Each property calls the backend on every read, and this class has
		/// no finalizer of its own.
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
			/// The backend delivers the count as text. Int32.TryParse with default styles accepts
			/// surrounding whitespace and a sign: "12" gives 12, " 7" gives 7 and "-1" gives -1.
			/// Null, empty, "abc" or "3000000000" (beyond Int32.MaxValue) all fall through to 0.
			/// </summary>
			public int ParticipantCount {
				get {
					int parsedCount;
					if (Int32.TryParse(BackendAPI_DashboardRoomGetParticipantCount(_dashboardRoom), out parsedCount)) {
						return parsedCount;
					}

					// A count that cannot be parsed reads the same as an empty room.
					return 0;
				}
			}

			/// <summary>
			/// Returned as the backend's raw text; no date parsing happens here.
			/// </summary>
			public string CreatedAt {
				get => BackendAPI_DashboardRoomGetCreatedAt(_dashboardRoom);
			}

			/// <summary>
			/// Returned as the backend's raw text; no date parsing happens here.
			/// </summary>
			public string JoinedAt {
				get => BackendAPI_DashboardRoomGetJoinedAt(_dashboardRoom);
			}

			public bool IsPublic {
				get => BackendAPI_DashboardRoomGetIsPublic(_dashboardRoom);
			}
		}

		public class DashboardRoomsResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern int BackendAPI_DashboardRoomsResponseGetLength(IntPtr instance);
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_DashboardRoomsResponseGetRoomAt(IntPtr instance, int index);
			
			/// <summary>
			/// Rooms are collected eagerly. A length of zero or less leaves an empty list rather
			/// than null.
			/// </summary>
			public DashboardRoomsResponse(IntPtr response) : base(response) {
				Rooms = new System.Collections.Generic.List<DashboardRoom>();
				int size = BackendAPI_DashboardRoomsResponseGetLength(_response);
				for (int i = 0; i < size; i++) {
					Rooms.Add(new DashboardRoom(BackendAPI_DashboardRoomsResponseGetRoomAt(_response, i)));
				}
			}

			public System.Collections.Generic.List<DashboardRoom> Rooms {
				get;
			}
		}

		public class CreateRoomResponse : Response {
			[DllImport("FennodexBackend.dll")]
			private static extern IntPtr BackendAPI_CreatedRoomsResponseGetRoom(IntPtr instance);

			public CreateRoomResponse(IntPtr response) : base(response) {
				// The created room is returned in the same shape as a dashboard entry, so it can
				// be added to the dashboard list as is.
				CreatedRoom = new DashboardRoom(BackendAPI_CreatedRoomsResponseGetRoom(_response));
			}

			public DashboardRoom CreatedRoom {
				get;
			}
		}

		#endregion

		#region Alerts

		/// <summary>
		/// Holds a raw pointer. Each property calls the backend on every read, and this class has
		/// no finalizer of its own.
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
			/// Returned as the backend's raw text. Comparing it with the current time is left to
			/// the caller.
			/// </summary>
			public string BeginsAt {
				get => BackendAPI_AlertGetBeginsAt(_alert);
			}

			/// <summary>
			/// Returned as the backend's raw text, like BeginsAt.
			/// </summary>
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
			/// Alerts are collected eagerly. A length of zero or less leaves an empty list rather
			/// than null.
			/// </summary>
			public ActiveAlertsResponse(IntPtr response) : base(response) {
				this.Alerts = new System.Collections.Generic.List<Alert>();
				int size = BackendAPI_ActiveAlertsResponseGetLength(_response);
				for (int i = 0; i < size; i++) {
					this.Alerts.Add(new Alert(BackendAPI_ActiveAlertsResponseGetAlertAt(_response, i)));
				}
			}

			public System.Collections.Generic.List<Alert> Alerts {
				get;
			}
		}
		#endregion
	}

}
