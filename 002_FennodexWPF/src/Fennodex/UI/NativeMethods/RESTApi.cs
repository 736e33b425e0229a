/*
 * Exposes a native REST client library to managed code through P/Invoke, with every string
 * argument and string result marshalled as a BSTR. The asynchronous wrappers run their native call
 * on a task from Task.Factory.StartNew and wrap the returned native pointer in a Response
 * subclass. Property getters call into the native object on every access, except that
 * CreditsResponse and RoomResponse build their child wrappers once, in the constructor. A Response
 * owns its native handle and releases it from its finalizer. Credit and Room objects taken from a
 * response keep a reference to that response, so it stays reachable while they are in use. The
 * enums cross the boundary as their integer values.
 */
using System.Text.Json;
using System.Security;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Collections.Generic;


namespace Fennodex.UI.NativeMethods
{
    public static partial class RESTApi
    {
        /// <summary>
        /// Sets the host and port for the native client; both travel as BSTR strings, so the port
        /// is passed as text such as "443", not as a number.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", EntryPoint = "RESTApi_Init", CharSet = CharSet.Unicode)]
        public static extern void Init([MarshalAs(UnmanagedType.BStr)] string hostname, [MarshalAs(UnmanagedType.BStr)] string port);

        [DllImport("Fennodex.RESTfulAPI.dll", EntryPoint = "RESTApi_Quit")]
        public static extern void Quit();

        /// <summary>
        /// Returns an owned pointer to a native login response; only Login calls it, and Login
        /// wraps the pointer in LoginResponse so the Response finalizer frees it.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_Login([MarshalAs(UnmanagedType.BStr)] string email, [MarshalAs(UnmanagedType.BStr)] string password, [MarshalAs(UnmanagedType.BStr)] string code2fa, [MarshalAs(UnmanagedType.BStr)] string trackingId);
        /// <summary>
        /// Marshals the native one-byte boolean (I1) rather than the default four-byte Win32 BOOL;
        /// callers reach this private entry through the Logout task wrapper.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool RESTApi_Logout();

        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        public static extern void RESTApi_ReloadAuthCredentials();

        /// <summary>
        /// Public and synchronous, unlike most result-bearing calls here; RefreshPermissions below
        /// runs this same entry point on a task.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool RESTApi_RefreshPermissions();


        /// <summary>
        /// Runs synchronously on the caller's thread; the Permission crosses as its int, so
        /// HasPermission(Permission.RoomCreate) passes 12.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", EntryPoint = "RESTApi_HasPermission")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasPermission(Permission permission);

        /// <summary>
        /// Same check as HasPermission, scoped by a room identifier passed as a BSTR.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", EntryPoint = "RESTApi_HasPermissionForRoom")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HasPermissionForRoom(Permission permission, [MarshalAs(UnmanagedType.BStr)] string roomID);


        /// <summary>
        /// Both feature lookups return an owned native response pointer, which
        /// FeaturesByOrganizationID and FeaturesByRoomID wrap in FeaturesResponse.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_FeaturesByOrganizationID([MarshalAs(UnmanagedType.BStr)] string organizationID);

        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_FeaturesByRoomID([MarshalAs(UnmanagedType.BStr)] string roomID);

        /// <summary>
        /// Returns a plain one-byte bool rather than a response object, so callers of
        /// UpdatePermissionsByRoomID get no Status or Error text.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool RESTApi_UpdatePermissionsByRoomID([MarshalAs(UnmanagedType.BStr)] string roomID);


        /// <summary>
        /// These three return response pointers that become AccountResponse, CreditsResponse and
        /// RoomResponse; the latter two read their child objects right away, in their constructors.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll")]
        private static extern System.IntPtr RESTApi_GetCurrentAccount();
        [DllImport("Fennodex.RESTfulAPI.dll")]
        private static extern System.IntPtr RESTApi_GetUnusedCredits();
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_GetRoomByID([MarshalAs(UnmanagedType.BStr)] string roomID);

        /// <summary>
        /// Both idp and username cross as BSTR; the result is wrapped as SSOAuthResponse, whose
        /// AuthURI getter reads from it.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_SSOAuthorizationRequest([MarshalAs(UnmanagedType.BStr)] string idp, [MarshalAs(UnmanagedType.BStr)] string username);

        /// <summary>
        /// Takes only a tracking identifier; the result is wrapped as SSOLoginResponse so its Token
        /// can be read.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll")]
        private static extern System.IntPtr RESTApi_SSOLogin([MarshalAs(UnmanagedType.BStr)] string trackingId);

        /// <summary>
        /// The four special-invite calls all take the room id, and all but generation also take the
        /// invite code; each returns a native response pointer that the matching task method wraps.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_GenerateSpecialInvite([MarshalAs(UnmanagedType.BStr)] string roomId);
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_ActivateSpecialInvite([MarshalAs(UnmanagedType.BStr)] string roomId, [MarshalAs(UnmanagedType.BStr)] string specialInviteCode);
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_ValidateSpecialInvite([MarshalAs(UnmanagedType.BStr)] string roomId, [MarshalAs(UnmanagedType.BStr)] string specialInviteCode);
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_AcceptSpecialInvite([MarshalAs(UnmanagedType.BStr)] string roomId, [MarshalAs(UnmanagedType.BStr)] string specialInviteCode);

        /// <summary>
        /// A single string parameter carries either a room id or a room hash; VerifyRoomMFA takes
        /// the same form.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_GetRoomAuthorization([MarshalAs(UnmanagedType.BStr)] string roomIdOrHash);

        [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
        private static extern System.IntPtr RESTApi_VerifyRoomMFA([MarshalAs(UnmanagedType.BStr)] string roomIdOrHash, [MarshalAs(UnmanagedType.BStr)] string codeMfa, [MarshalAs(UnmanagedType.BStr)] string trackingId);

        //
        // Events
        //
        public delegate void EventCallback();


        /// <summary>
        /// The marshaller turns callback into a native function pointer that stays valid only while
        /// the delegate object is reachable, so the caller must hold a reference to the delegate
        /// for as long as the native side may invoke it. key is passed through as a BSTR, and
        /// eventType and mode cross as ints.
        /// </summary>
        [DllImport("Fennodex.RESTfulAPI.dll", EntryPoint = "RESTApi_SetEventCallback", CharSet = CharSet.Unicode)]
        public static extern void SetEventCallback([MarshalAs(UnmanagedType.BStr)] string key, Event eventType, EventCallback callback, EventMode mode);

        /// <summary>
        /// Returns a task that performs the blocking native login away from the calling thread.
        /// Task.Factory.StartNew schedules on TaskScheduler.Current, which is the thread pool
        /// unless this is invoked from a task running on another scheduler. Exceptions from the
        /// native call surface through the task.
        /// </summary>
        public static Task<LoginResponse> Login(string email, SecureString securePassword, string code2fa, string trackingId)
        {
            return Task.Factory.StartNew(() =>
            {
                // Copies the SecureString into an unmanaged, zero-terminated UTF-16 buffer.
                System.IntPtr bstr = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                // PtrToStringUni builds a managed string from that buffer, so the BSTR marshaller
                // can pass the password to the native call.
                System.IntPtr response = RESTApi_Login(email, Marshal.PtrToStringUni(bstr), code2fa, trackingId);
                // Zeroes the unmanaged copy's bytes before freeing it, after the native call has
                // returned.
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
                // LoginResponse takes ownership of the native pointer; its Status, Needs2fa and
                // NeedsSSO then describe the outcome.
                return new LoginResponse(response);
            });
        }

        /// <summary>
        /// Wraps the native logout in a task; the bool is the native result, passed through
        /// unchanged.
        /// </summary>
        public static Task<bool> Logout()
        {
            return Task.Factory.StartNew(() =>
            {
                return RESTApi_Logout();
            });
        }

        public static Task<bool> RefreshPermissions()
        {
            // The method group converts to Func<bool>, so the task's result is the native return
            // value.
            return Task.Factory.StartNew(RESTApi_RefreshPermissions);
        }

        /// <summary>
        /// The returned FeaturesResponse owns its native response; HasFeature and
        /// IsFeatureConfigurable query that object directly.
        /// </summary>
        public static Task<FeaturesResponse> FeaturesByOrganizationID(string organizationID)
        {
            return Task.Factory.StartNew(() =>
            {
                return new FeaturesResponse(RESTApi_FeaturesByOrganizationID(organizationID));
            });
        }

        public static Task<FeaturesResponse> FeaturesByRoomID(string roomID)
        {
            return Task.Factory.StartNew(() =>
            {
                return new FeaturesResponse(RESTApi_FeaturesByRoomID(roomID));
            });
        }

        public static Task<bool> UpdatePermissionsByRoomID(string roomID)
        {
            return Task.Factory.StartNew(() =>
            {
                return RESTApi_UpdatePermissionsByRoomID(roomID);
            });
        }


        /// <summary>
        /// The returned AccountResponse reads every field lazily from the native object, so each
        /// property access is another native call.
        /// </summary>
        public static Task<AccountResponse> GetCurrentAccount()
        {
            return Task.Factory.StartNew(() =>
            {
                return new AccountResponse(RESTApi_GetCurrentAccount());
            });
        }

        /// <summary>
        /// The CreditsResponse constructor runs inside the task, so the whole credit list has been
        /// read by the time the task completes.
        /// </summary>
        public static Task<CreditsResponse> GetUnusedCredits()
        {
            return Task.Factory.StartNew(() =>
            {
                return new CreditsResponse(RESTApi_GetUnusedCredits());
            });
        }

        /// <summary>
        /// RoomResponse fetches its Room pointer in its constructor, which also runs inside the
        /// task.
        /// </summary>
        public static Task<RoomResponse> GetRoomByID(string roomID)
        {
            return Task.Factory.StartNew(() =>
            {
                return new RoomResponse(RESTApi_GetRoomByID(roomID));
            });
        }

        /// <summary>
        /// Returns an SSOAuthResponse whose AuthURI and Status are read from the native response.
        /// </summary>
        public static Task<SSOAuthResponse> SSOAuthorizationRequest(string idp, string username)
        {
            return Task.Factory.StartNew(() =>
            {
                return new SSOAuthResponse(RESTApi_SSOAuthorizationRequest(idp, username));
            });
        }

        public static Task<SSOLoginResponse> SSOLogin(string trackingId)
        {
            return Task.Factory.StartNew(() =>
            {
                return new SSOLoginResponse(RESTApi_SSOLogin(trackingId));
            });
        }

        /// <summary>
        /// The invite wrappers below use expression bodies but follow the same pattern: run the
        /// native call on a task and wrap its pointer.
        /// </summary>
        public static Task<GenerateSpecialInviteResponse> GenerateSpecialInvite(string roomId) =>
            Task.Factory.StartNew(() => new GenerateSpecialInviteResponse(RESTApi_GenerateSpecialInvite(roomId)));

        /// <summary>
        /// Activation exposes only the base Status and Error, so its result is wrapped in a plain
        /// Response.
        /// </summary>
        public static Task<Response> ActivateSpecialInvite(string roomId, string specialInviteCode) =>
            Task.Factory.StartNew(() => new Response(RESTApi_ActivateSpecialInvite(roomId, specialInviteCode)));

        public static Task<ValidateSpecialInviteResponse> ValidateSpecialInvite(string roomId, string specialInviteCode) =>
            Task.Factory.StartNew(() => new ValidateSpecialInviteResponse(RESTApi_ValidateSpecialInvite(roomId, specialInviteCode)));

        public static Task<AcceptSpecialInviteResponse> AcceptSpecialInvite(string roomId, string specialInviteCode) =>
            Task.Factory.StartNew(() => new AcceptSpecialInviteResponse(RESTApi_AcceptSpecialInvite(roomId, specialInviteCode)));

        public static Task<RoomAuthorizationResponse> GetRoomAuthorization(string roomIdOrHash) =>
            Task.Factory.StartNew(() => new RoomAuthorizationResponse(RESTApi_GetRoomAuthorization(roomIdOrHash)));

        public static Task<VerifyRoomMFAResponse> VerifyRoomMFA(string roomIdOrHash, string codeMfa, string trackingId) =>
            Task.Factory.StartNew(() => new VerifyRoomMFAResponse(RESTApi_VerifyRoomMFA(roomIdOrHash, codeMfa, trackingId)));



        /// <summary>
        /// Crosses to SetEventCallback as an int; ForceUpdate is implicitly 0.
        /// </summary>
        public enum Event : int
        {
            ForceUpdate
        };

        /// <summary>
        /// Members without explicit values count up from UnknownFeature = 0, so AllowPublicRooms is
        /// 1 and AllowRequiredRoomMFA is 12. Inserting a member in the middle shifts every later
        /// value the native side receives.
        /// </summary>
        public enum Feature : int
        {
            UnknownFeature = 0,
            AllowPublicRooms,
            AllowRecording,
            AllowRecordingDl,
            AllowRoomChat,
            AllowRoomChatDl,
            AllowRoomNotes,
            AllowRoomNotesDl,
            AllowScreenshare2k,
            AllowScreenshare4k,
            AllowWatermark,
            MuteUponEntry,
            AllowRequiredRoomMFA,
        };

        /// <summary>
        /// The values are explicit and reach HasPermission and HasPermissionForRoom as ints, so
        /// changing a number changes which permission the native check receives.
        /// </summary>
        public enum Permission : int
        {
            Unknown = 0,
            UMSAdmin = 1,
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
            RoomChatDelete = 14,
            RoomChatDownload = 15,
            RoomInviteCreate = 16,
            CreditAssign = 17,
            CreditUnassign = 18,
            CreditCreate = 19,
            CreditDelete = 20,
            CreditList = 21,
            OrgUpdate = 22,
            OrgView = 23,
            OrgUpdateDeal = 24,
            OrgViewDeal = 25,
            OrgUpdateRevType = 26,
            OrgViewRevType = 27,
            OrgUpdateName = 28,
            PlanFeatureFlagUpdate = 29,
            RoomUpdate = 30,
            OrgNoteCreate = 31,
            OrgNoteList = 32,
        };

        /// <summary>
        /// Passed through SetEventCallback as 0 or 1.
        /// </summary>
        public enum EventMode : int
        {
            Synchronous = 0,
            Asynchronous = 1
        };

        /// <summary>
        /// Returned by RESTApi_ResponseGetStatus as an int. Undefined is 0, the enum's default, and
        /// Success is 1, so testing for Success is not the same as testing for non-zero.
        /// </summary>
        public enum StatusCode : int
        {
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
        };

        /// <summary>
        /// Base wrapper around an owned native response pointer. Subclasses add typed getters over
        /// the same _response handle, and the finalizer releases it when the wrapper is collected.
        /// </summary>
        public class Response
        {
            /// <summary>
            /// Set once in the constructor and never reassigned, so every getter in the derived
            /// classes reads the same native object.
            /// </summary>
            protected readonly System.IntPtr _response;

            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern StatusCode RESTApi_ResponseGetStatus(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_ResponseGetError(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern System.IntPtr RESTApi_ResponseDealloc(System.IntPtr instance);

            /// <summary>
            /// Takes ownership of the pointer; nothing else here frees it, and the finalizer hands
            /// it to RESTApi_ResponseDealloc.
            /// </summary>
            public Response(System.IntPtr response)
            {
                _response = response;
            }

            /// <summary>
            /// Runs on the finalizer thread once the wrapper, and everything that references it, is
            /// unreachable; this includes Credit or Room objects that hold it through _owner.
            /// </summary>
            ~Response()
            {
                RESTApi_ResponseDealloc(_response);
            }

            public StatusCode Status
            {
                get
                {
                    // The native call receives only the raw pointer. Without the KeepAlive below,
                    // the GC could treat this wrapper as dead once _response is loaded, and run
                    // the finalizer that deallocates the response mid-call.
                    StatusCode status = RESTApi_ResponseGetStatus(_response);
                    System.GC.KeepAlive(this);
                    return status;
                }
            }

            public string Error
            {
                // Reads the native error text as a BSTR on each access.
                get { return RESTApi_ResponseGetError(_response); }
            }
        }

        public class LoginResponse : Response
        {
            /// <summary>
            /// Error-code text that NeedsSSO searches for inside the error string.
            /// </summary>
            private const string NeedsSSOErrorCode = "07112";

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_LoginResponseGetToken(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll")]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_LoginResponseGetNeeds2fa(System.IntPtr instance);

            public LoginResponse(System.IntPtr response) : base(response) { }

            /// <summary>
            /// Token text from the native login response, read on each access.
            /// </summary>
            public string Token
            {
                get { return RESTApi_LoginResponseGetToken(_response); }
            }

            public bool Needs2fa
            {
                get { return RESTApi_LoginResponseGetNeeds2fa(_response); }
            }

            /// <summary>
            /// Derived from the error text alone, not from a native flag. Error is fetched twice,
            /// once for the empty check and once for Contains, and a null or empty error gives
            /// false.
            /// </summary>
            public bool NeedsSSO
            {
                get => !string.IsNullOrEmpty(Error) && (Error.Contains(NeedsSSOErrorCode));
            }
        }

        /// <summary>
        /// Both checks pass a Feature as its int and ask the native response, which holds the
        /// feature data for one organization or one room.
        /// </summary>
        public class FeaturesResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_FeaturesResponseHasFeature(System.IntPtr instance, Feature feature);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_FeaturesResponseIsFeatureConfigurable(System.IntPtr instance, Feature feature);

            public FeaturesResponse(System.IntPtr response) : base(response) { }

            /// <summary>
            /// Passes the Feature enum as its int; for example, Feature.AllowWatermark is sent as
            /// 10.
            /// </summary>
            public bool HasFeature(Feature feature)
            {
                return RESTApi_FeaturesResponseHasFeature(_response, feature);
            }

            public bool IsFeatureConfigurable(Feature feature)
            {
                return RESTApi_FeaturesResponseIsFeatureConfigurable(_response, feature);
            }
        }

        /// <summary>
        /// Every property is a fresh native call against the owned response, with no caching, so
        /// repeated reads cost repeated calls.
        /// </summary>
        public class AccountResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_AccountResponseGetEmail(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_AccountResponseGetDisplayName(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern bool RESTApi_AccountResponseGetIsUserAuthVerified(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern bool RESTApi_AccountResponseGetIsUserGuest(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern bool RESTApi_AccountResponseGetDidUserLogInWithSSO(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_AccountResponseGetDeviceId(System.IntPtr instance);

            public AccountResponse(System.IntPtr response) : base(response) { }

            public string Email
            {
                get => RESTApi_AccountResponseGetEmail(_response);
            }

            public string DisplayName
            {
                get => RESTApi_AccountResponseGetDisplayName(_response);
            }

            public bool IsUserAuthVerified
            {
                get => RESTApi_AccountResponseGetIsUserAuthVerified(_response);
            }

            public bool IsUserGuest
            {
                get => RESTApi_AccountResponseGetIsUserGuest(_response);
            }

            public bool DidUserLogInWithSSO
            {
                get => RESTApi_AccountResponseGetDidUserLogInWithSSO(_response);
            }

            public string DeviceId
            {
                get => RESTApi_AccountResponseGetDeviceId(_response);
            }
        }

        /// <summary>
        /// Reads all credits during construction, so the list is complete as soon as the object
        /// exists.
        /// </summary>
        public class CreditsResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern int RESTApi_CreditsResponseGetCreditsLength(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern System.IntPtr RESTApi_CreditsResponseGetCreditsAt(System.IntPtr instance, int index);

            public CreditsResponse(System.IntPtr response) : base(response)
            {
                credits = new List<Credit>();
                // count is read once, before the loop. With a length of 3 the loop fetches indices
                // 0, 1 and 2; a length of 0 or below leaves the list empty.
                for (int count = RESTApi_CreditsResponseGetCreditsLength(_response), i = 0; i < count; i++)
                {
                    // Each Credit holds a raw pointer obtained from this response. Setting _owner
                    // keeps this response reachable as long as the Credit is, so its finalizer
                    // cannot deallocate the response while a Credit is still in use.
                    credits.Add(new Credit(RESTApi_CreditsResponseGetCreditsAt(_response, i)) { _owner = this });
                }
            }
            /// <summary>
            /// The property is getter-only, but the List itself is mutable; every Credit in it was
            /// created in the constructor.
            /// </summary>
            public List<Credit> credits { get; }
        }

        public class RoomResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll")]
            static extern System.IntPtr RESTApi_RoomResponseGetRoom(System.IntPtr instance);

            public RoomResponse(System.IntPtr response) : base(response)
            {
                // Runs unconditionally in the constructor; _owner keeps this response reachable
                // for as long as the Room is.
                Room = new Room(RESTApi_RoomResponseGetRoom(_response)) { _owner = this };
            }
            public Room Room { get; }
        }

        public class SSOLoginResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_SSOLoginResponseGetToken(System.IntPtr instance);

            public SSOLoginResponse(System.IntPtr response) : base(response) { }

            /// <summary>
            /// Token from the SSO login response, read on each access.
            /// </summary>
            public string Token
            {
                get { return RESTApi_SSOLoginResponseGetToken(_response); }
            }
        }

        public class SSOAuthResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_SSOAuthResponseGetAuthURI(System.IntPtr instance);

            public SSOAuthResponse(System.IntPtr response) : base(response) { }

            /// <summary>
            /// Authorization URI text, read from the native response on each access.
            /// </summary>
            public string AuthURI
            {
                get { return RESTApi_SSOAuthResponseGetAuthURI(_response); }
            }
        }

        /// <summary>
        /// Holds the raw pointer handed out by the response and a reference to the owning
        /// CreditsResponse. It has no finalizer, so it never releases anything itself.
        /// </summary>
        public class Credit
        {
            /// <summary>
            /// Obtained from the owning CreditsResponse; every getter reads through it.
            /// </summary>
            protected readonly System.IntPtr _credit;
            /// <summary>
            /// Set through an object initializer by CreditsResponse; it is the only link between
            /// this object and the response's lifetime.
            /// </summary>
            internal Response _owner;

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_CreditGetID(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_CreditGetCustomerID(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_CreditGetCompanyName(System.IntPtr instance);

            /// <summary>
            /// Stores the pointer only; the creator assigns _owner afterwards.
            /// </summary>
            public Credit(System.IntPtr credit) { _credit = credit; }

            public string ID
            {
                get { return RESTApi_CreditGetID(_credit); }
            }
            public string CustomerID
            {
                get { return RESTApi_CreditGetCustomerID(_credit); }
            }
            public string CompanyName
            {
                get { return RESTApi_CreditGetCompanyName(_credit); }
            }
        }

        /// <summary>
        /// Holds the raw pointer handed out by RoomResponse and a reference to it. It
        /// has no finalizer and releases nothing.
        /// </summary>
        public class Room
        {
            /// <summary>
            /// Pointer obtained from RESTApi_RoomResponseGetRoom; every getter reads through it.
            /// </summary>
            protected readonly System.IntPtr _room;
            /// <summary>
            /// Assigned by RoomResponse, so that response stays reachable while this Room is.
            /// </summary>
            internal Response _owner;

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_RoomGetDisplayName(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_RoomIsPublic(System.IntPtr instance);
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_RoomGetOrganizationID(System.IntPtr instance);

            public Room(System.IntPtr room) { _room = room; }

            public string DisplayName
            {
                get { return RESTApi_RoomGetDisplayName(_room); }
            }
            public bool IsPublic
            {
                get { return RESTApi_RoomIsPublic(_room); }
            }
            public string OrganizationID
            {
                get { return RESTApi_RoomGetOrganizationID(_room); }
            }
        }

        /// <summary>
        /// Three flags read from one native authorization response for a room id or hash, each
        /// through a separate call.
        /// </summary>
        public class RoomAuthorizationResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_RoomAuthorizationResponseGetIsMFAProtected(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_RoomAuthorizationResponseGetIsAccountAuthVerified(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_RoomAuthorizationResponseGetDidUserSignInWithOrgSSO(System.IntPtr instance);

            public RoomAuthorizationResponse(System.IntPtr response) : base(response) { }

            public bool IsMFAProtected
            {
                get => RESTApi_RoomAuthorizationResponseGetIsMFAProtected(_response);
            }

            public bool IsAccountAuthVerified
            {
                get => RESTApi_RoomAuthorizationResponseGetIsAccountAuthVerified(_response);
            }

            public bool DidUserSignInWithOrgSSO
            {
                get => RESTApi_RoomAuthorizationResponseGetDidUserSignInWithOrgSSO(_response);
            }
        }

        /// <summary>
        /// Its getters call entry points named with a VerifiedRoomMFAResponse prefix, although the
        /// class itself is named VerifyRoomMFAResponse.
        /// </summary>
        public class VerifyRoomMFAResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_VerifiedRoomMFAResponseGetIsVerified(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_VerifiedRoomMFAResponseGetRoomId(System.IntPtr instance);

            public VerifyRoomMFAResponse(System.IntPtr response) : base(response) { }

            public bool IsVerified
            {
                get => RESTApi_VerifiedRoomMFAResponseGetIsVerified(_response);
            }

            public string RoomId
            {
                get => RESTApi_VerifiedRoomMFAResponseGetRoomId(_response);
            }
        }

        /// <summary>
        /// Validation reports two independent flags, IsUsed and Valid, and each one is a separate
        /// native call.
        /// </summary>
        public class ValidateSpecialInviteResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_ValidateSpecialInviteResponseGetIsUsed(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_ValidateSpecialInviteResponseGetValid(System.IntPtr instance);

            public ValidateSpecialInviteResponse(System.IntPtr response) : base(response) { }

            public bool IsUsed
            {
                get => RESTApi_ValidateSpecialInviteResponseGetIsUsed(_response);
            }

            public bool Valid
            {
                get => RESTApi_ValidateSpecialInviteResponseGetValid(_response);
            }
        }

        /// <summary>
        /// IsAccepted and RoomHash are both read from the native acceptance response on every
        /// access.
        /// </summary>
        public class AcceptSpecialInviteResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            static extern bool RESTApi_AcceptSpecialInviteResponseGetIsAccepted(System.IntPtr instance);

            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_AcceptSpecialInviteResponseGetRoomHash(System.IntPtr instance);

            public AcceptSpecialInviteResponse(System.IntPtr response) : base(response) { }

            public bool IsAccepted
            {
                get => RESTApi_AcceptSpecialInviteResponseGetIsAccepted(_response);
            }

            public string RoomHash
            {
                get => RESTApi_AcceptSpecialInviteResponseGetRoomHash(_response);
            }
        }

        /// <summary>
        /// The generated code is read from the native response each time SpecialInviteCode is
        /// accessed.
        /// </summary>
        public class GenerateSpecialInviteResponse : Response
        {
            [DllImport("Fennodex.RESTfulAPI.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.BStr)]
            static extern string RESTApi_GenerateSpecialInviteResponseGetSpecialInviteCode(System.IntPtr instance);

            public GenerateSpecialInviteResponse(System.IntPtr response) : base(response) { }

            public string SpecialInviteCode
            {
                get => RESTApi_GenerateSpecialInviteResponseGetSpecialInviteCode(_response);
            }
        }
    }
}
