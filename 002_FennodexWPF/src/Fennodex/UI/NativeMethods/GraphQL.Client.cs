/*
 * Exposes the native GraphQL client library to managed code through P/Invoke declarations, and
 * wraps its chat and notes features in managed types. Native calls hand back opaque handles such
 * as pages, lists, single records and string objects. The wrappers read these field by field, copy
 * the values into managed strings and DateTimes, and then release them with the matching Dealloc
 * call. RoomChat and RoomNotes keep a cursor between LoadPage calls to walk a room's history page
 * by page. They also forward live websocket events to a managed callback through a delegate they
 * keep referenced. CStringToManagedString and its two variants are how these wrappers turn native
 * string handles into .NET strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    public static partial class GraphQL
    {
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_Init(string hostname, string port);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_ResetCredentials();

        /// <summary>
        /// The password is passed as a raw pointer rather than a marshalled string, so the caller
        /// prepares its memory. The token is written into a caller-allocated char buffer whose
        /// length is never passed, so the buffer must already be large enough. needs2fa is an out
        /// flag filled by the native side.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_Login(string email, IntPtr password, string code2fa, string trackingId, [Out, MarshalAs(UnmanagedType.LPArray)] char[] token, out bool needs2fa);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_RefreshLoginState();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_GetDashboardViewData(out bool canCreateRoom, out int roomCount, out int roomCredits);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_GetProfileId();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_GetDisplayName();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_GetEmail();

        /// <summary>
        /// Copies one room, chosen by index, into six caller-allocated char buffers plus scalar
        /// outputs, again with no buffer lengths passed. U4 sends the count as a 4-byte unsigned
        /// value and each U1 flag as a single byte, where nonzero means true.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_GetRoomData(int index, 
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] name,
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] hash,
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] id,
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] creatorId,
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] ownerName,
                                                           [Out, MarshalAs(UnmanagedType.LPArray)] char[] organizationId,
                                                           [MarshalAs(UnmanagedType.U4)] out int participantCount,
                                                           [MarshalAs(UnmanagedType.U1)] out bool isPublic,
                                                           [MarshalAs(UnmanagedType.U1)] out bool isYourRoom,
                                                           [MarshalAs(UnmanagedType.U1)] out bool canRecord,
                                                           [MarshalAs(UnmanagedType.U1)] out bool canInvite);

        /// <summary>
        /// The RoomData getters all read from one native room object passed as instance. That
        /// object is released with GraphQLClient_RoomDataDealloc once every needed field has been
        /// read.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetRoomId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetRoomHash(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetRoomName(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetCreatorId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetOwnerName(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomDataGetOrganizationId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_RoomDataGetParticipantCount(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_RoomDataGetIsPublic(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_RoomDataGetIsYourRoom(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_RoomDataGetCanRecord(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_RoomDataGetCanInvite(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_RoomDataDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_CreateRoom(string name, [MarshalAs(UnmanagedType.U1)] bool isPublic);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_GetCreatedRoom();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_RemoveRoomFromDashboard(string roomId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_GetStreamKey();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateStreamKey();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_UpdateRoom(string id, string name, [MarshalAs(UnmanagedType.U1)] bool isPublic);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_DeleteRoom(string roomId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_End();

        /// <summary>
        /// RoomChat.LoadPage passes null as cursor on its first call and the previous page's end
        /// cursor after that. The returned page handle is the only thing LoadPage frees, after it
        /// has read the page's cursor, flags and message list.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_ChatPage(string roomHash, int count, string cursor);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_ChatPageHashNextPage(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_ChatPageHashPreviousPage(IntPtr instance);

        /// <summary>
        /// Returns a string handle that belongs to the page, which is why LoadPage reads it with
        /// dealloc set to false.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_ChatPageEndCursor(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_ChatPageStartCursor(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_ChatPageMessages(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_ChatPageDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_ChatListSize(IntPtr instance);

        /// <summary>
        /// Returns the message by value. Its IntPtr fields are string handles that the ChatMessage
        /// constructor reads without freeing, because the list still owns them. Valid indexes run
        /// from 0 to GraphQLClient_ChatListSize minus one.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static ChatMessageStruct GraphQLClient_ChatListMessageAt(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_ChatListDealloc(IntPtr instance);

        /// <summary>
        /// Reads the record behind a single-message handle, as returned by the create, update and
        /// delete calls or handed to the websocket callback.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static ChatMessageStruct GraphQLClient_ChatMessageData(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_ChatMessageDealloc(IntPtr instance);

        /// <summary>
        /// content is a pointer from MarshallingHelper.UTF8String rather than a marshalled string;
        /// this matches the separate decoder CStringToStringUni uses when content is read back. A
        /// zero result is treated as failure by NewMessage.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateChatMessage(IntPtr content, string roomId, int sessionTime);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_UpdateChatMessage(string id, IntPtr content);

        /// <summary>
        /// deletedAt is a timestamp string; DeleteMessage sends DateTime.UtcNow in the round-trip
        /// "o" format.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_DeleteChatMessage(string id, string deletedAt);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_ClearChat(string roomId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_WebsocketInit(string uri);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_WebsocketEnd();

        /// <summary>
        /// Declared Cdecl, with the delegate marshalled as a function pointer that native code can
        /// invoke after this call returns. The managed delegate must therefore stay referenced;
        /// RoomChat holds it in a field. The returned id is what GraphQLClient_WebsocketUnSubscribe
        /// takes, and RoomChat treats zero or less as failure.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll", CallingConvention = CallingConvention.Cdecl)]
        extern public static int GraphQLClient_WebsocketRoomChatSubscribe(string roomId, [MarshalAs(UnmanagedType.FunctionPtr)] ChatMessageCallback chatMesssageCallback);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_WebsocketUnSubscribe(int id);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateGuestLogin(string displayName, string trackingID);

        /// <summary>
        /// A native string object is read in this order: CStringSize for its length, CStringGetRaw
        /// for a pointer to its bytes, and CStringDealloc to free it when the caller owns it.
        /// CStringToManagedString below follows that sequence.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_CStringSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_CStringCopy(IntPtr instance, [Out, MarshalAs(UnmanagedType.LPArray)] char[] dest, int size);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_CStringDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CStringGetRaw(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_JoinRoomSequence(string roomId, string roomHash);

        /// <summary>
        /// The native side stores this callback, so the delegate passed in must stay referenced
        /// from managed code for as long as it can fire. The same holds for the connection-error
        /// and force-update callbacks.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_SetCredentialsExpiredCallback(CredentialsExpiredCallback callback);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_SetConnectionErrorCallback(ConnectionErrorCallback callback);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_UpdateProfile(string displayName);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_ResetPassword(string email, string captcha);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_IsLoggedIn();

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_CanJoinRoom(string roomHash);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_AuthenticatedRoomView(string roomHash);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_UnauthenticatedRoomView(string roomHash);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RecordingsViewQuery(string roomId);

        /// <summary>
        /// Reads one session by index from a recordings result. Bound the index with
        /// GraphQLClient_RecordingsSize and free the result with GraphQLClient_RecordingsDealloc.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static SessionData GraphQLClient_GetRecordingsSession(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_RecordingsSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_RecordingsDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RecordingsRoomId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RecordingsCreatorId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RecordingsCurrentProfileId(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_UpdateSessionMutation(string roomId, string sessionId, string deletedAt);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateSessionMutation(string roomId, string displayName, string profileId, bool isPublic, string startedAt, string recordingId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_PlaybackChatContainerQuery(string sessionId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_StopCurrentRecordingMutation(string roomId);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_RoomInvites(string roomId);

        /// <summary>
        /// The emails go over as a native array of strings, and emailCount tells the native side
        /// how many entries to read.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateRoomInvite(string roomId, [MarshalAs(UnmanagedType.LPArray)] string[] emails, int emailCount);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_DeleteRoomInvite(string roomId, string inviteId);

        /// <summary>
        /// Invite results follow the same size, at-index and dealloc pattern as the other native
        /// vectors; each RoomInvite carries two IntPtr fields.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_RoomInvitesVectorSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static RoomInvite GraphQLClient_RoomInvitesVectorAt(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_RoomInvitesVectorDealloc(IntPtr instance);

        /// <summary>
        /// The notes page API mirrors the chat page API call for call and is driven the same way by
        /// RoomNotes.LoadPage.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_NotesPage(string roomHash, int count, string cursor);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_NotesPageHashNextPage(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        extern public static bool GraphQLClient_NotesPageHashPreviousPage(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_NotesPageEndCursor(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_NotesPageStartCursor(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_NotesPageNotes(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_NotesPageDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_NotesListSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static NoteEntryStruct GraphQLClient_NotesListNoteAt(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_NotesListDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static NoteEntryStruct GraphQLClient_NoteEntryData(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_NoteEntryDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_CreateNoteEntry(IntPtr content, string roomId, int sessionTime);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_UpdateNoteEntry(string id, IntPtr content);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_DeleteNoteEntry(string id, string deletedAt);

        [DllImport("Fennodex.GraphQLClient.dll", CallingConvention = CallingConvention.Cdecl)]
        extern public static int GraphQLClient_WebsocketRoomNotesSubscribe(string roomId, [MarshalAs(UnmanagedType.FunctionPtr)] NoteEntryCallback noteEntryCallback);

        /// <summary>
        /// Error lists use the size, at-index and dealloc pattern as well; each GraphQLError holds
        /// two IntPtr fields.
        /// </summary>
        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static int GraphQLClient_GraphQLErrorListSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static GraphQLError GraphQLClient_GraphQLErrorAt(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static void GraphQLClient_GraphQLErrorListDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static IntPtr GraphQLClient_ConnectAppleTV(string code, string roomId);

        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static IntPtr GraphQLClient_ApproveAppleTV(string deviceCodeId, [MarshalAs(UnmanagedType.U1)] bool approved);

        /// <summary>
        /// Both subscriptions hand a function pointer to native code and return an id. The
        /// delegates need the same keep-alive as the chat and notes subscriptions.
        /// </summary>
        [DllImport("Fennodex.GraphQLCLient.dll", CallingConvention = CallingConvention.Cdecl)]
        extern public static int GraphQLClient_WebsocketAppleTVApproveSubscribe(string roomId, [MarshalAs(UnmanagedType.FunctionPtr)] ApproveCodeCallback callback);

        [DllImport("Fennodex.GraphQLCLient.dll", CallingConvention = CallingConvention.Cdecl)]
        extern public static int GraphQLClient_WebsocketAppleTVNotificationSubscribe([MarshalAs(UnmanagedType.FunctionPtr)] AttacherCodeUpdateCallback callback);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static bool GraphQLClient_IsTwoFactorVerified();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static bool GraphQLClient_SendTwoFactorActivationEmail();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static bool GraphQLClient_SendTwoFactorDeactivationEmail();

        /// <summary>
        /// Alert lists use the size, at-index and dealloc pattern. Toggling read status takes the
        /// list instance together with the alert id.
        /// </summary>
        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static IntPtr GraphQLClient_GetAlertsList();

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static AlertEntryStruct GraphQLClient_GetAlertEntry(IntPtr instance, int index);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static int GraphQLClient_AlertsListSize(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_AlertsListDealloc(IntPtr instance);

        [DllImport("Fennodex.GraphQLClient.dll")]
        extern public static void GraphQLClient_AlertEntryToggleReadStatus(IntPtr instance, string id);

        /// <summary>
        /// Each time bound has its own inclusive flag; for example, a range that includes its start
        /// but not its end passes startInclusive true and endInclusive false. ExportType crosses
        /// the boundary as its underlying int value.
        /// </summary>
        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static IntPtr GraphQLClient_ExportChatMessages(string roomHash, ExportType format, long startTime, [MarshalAs(UnmanagedType.U1)] bool startInclusive, long endTime, [MarshalAs(UnmanagedType.U1)] bool endInclusive);

        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static IntPtr GraphQLClient_ExportNoteMessages(string roomHash, ExportType format, long startTime, [MarshalAs(UnmanagedType.U1)] bool startInclusive, long endTime, [MarshalAs(UnmanagedType.U1)] bool endInclusive);
        
        [DllImport("Fennodex.GraphQLCLient.dll")]
        extern public static void GraphQLClient_SetForceUpdateRequiredCallback(ForceUpdate callback);


        /// <summary>
        /// Turns a native string handle into a managed string by applying decoder to the raw
        /// pointer. The size is checked first, and a size of zero or less returns an empty string
        /// without reading the raw pointer. dealloc should be true only when the caller owns the
        /// handle. The struct converters pass false because the enclosing page, list or message
        /// record owns its strings and is freed as a whole.
        /// </summary>
        public static string CStringToManagedString(IntPtr instance, bool dealloc, Func<IntPtr, string> decoder)
        {
            int size = GraphQLClient_CStringSize(instance);
            if (size > 0)
            {
                IntPtr raw_ptr = GraphQLClient_CStringGetRaw(instance);
                // Decoding must happen before the dealloc, because the raw pointer belongs to the
                // handle and cannot be read once it is freed.
                string stringResult = decoder(raw_ptr);
                if (dealloc)
                {
                    GraphQLClient_CStringDealloc(instance);
                }
                return stringResult;
            }
            return "";
        }

        public static string CStringToString(IntPtr instance, bool dealloc)
        {
            // Uses ANSI decoding through Marshal.PtrToStringAnsi; the record constructors use this
            // path for ids, cursors, names and timestamps.
            return CStringToManagedString(instance, dealloc, Marshal.PtrToStringAnsi);
        }

        public static string CStringToStringUni(IntPtr instance, bool dealloc)
        {
            // Uses the UTF-8 decoder; the record constructors take this path only for content
            // fields.
            return CStringToManagedString(instance, dealloc, MarshallingHelper.StringFromNativeUtf8);
        }

        /// <summary>
        /// Managed copy of one chat message that holds no native pointers, so it stays usable after
        /// the native page or record it came from is freed.
        /// </summary>
        public struct ChatMessage
        {
            public ChatMessage(string cursor, string id, string content, string createdAt, string updatedAt, string deletedAt, string profileId, string profileDisplayName, string sessionId, int sessionTime)
            {
                this.cursor = cursor;
                this.id = id;
                this.content = content;
                // A blank timestamp becomes DateTime.MinValue, which equals default(DateTime);
                // LoadPage tests for that value to keep only undeleted messages. Otherwise a "Z"
                // is appended so DateTime.Parse reads the text as UTC, and with default styles the
                // result is converted to local time. Text that fails to parse throws a
                // FormatException from the constructor.
                this.createdAt = string.IsNullOrWhiteSpace(createdAt) ? DateTime.MinValue : DateTime.Parse(createdAt + "Z");
                this.updatedAt = string.IsNullOrWhiteSpace(updatedAt) ? DateTime.MinValue : DateTime.Parse(updatedAt + "Z");
                this.deletedAt = string.IsNullOrWhiteSpace(deletedAt) ? DateTime.MinValue : DateTime.Parse(deletedAt + "Z");
                this.profileId = profileId;
                this.profileDisplayName = profileDisplayName;
                this.sessionId = sessionId;
                this.sessionTime = sessionTime;
            }

            /// <summary>
            /// Converts each string handle with dealloc set to false, using the UTF-8 path for
            /// content and ANSI for everything else. The handles stay owned by the native object
            /// that produced the struct.
            /// </summary>
            public ChatMessage(ChatMessageStruct message)
                : this(CStringToString(message.cursor, false),
                       CStringToString(message.id, false),
                       CStringToStringUni(message.content, false),
                       CStringToString(message.createdAt, false),
                       CStringToString(message.updatedAt, false),
                       CStringToString(message.deletedAt, false),
                       CStringToString(message.profileId, false),
                       CStringToString(message.profileDisplayName, false),
                       CStringToString(message.sessionId, false),
                       message.sessionTime)
            { }

            public string cursor { get; set; }
            public string id { get; set; }
            public string content { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime updatedAt { get; set; }
            public DateTime deletedAt { get; set; }
            public string profileId { get; set; }
            public string profileDisplayName { get; set; }
            public string sessionId { get; set; }
            public int sessionTime { get; set; }
        }

        /// <summary>
        /// Pages through one room's chat history and relays its live chat events. roomHash is used
        /// for page queries, while roomId is used for create, clear and subscribe, so both must be
        /// supplied.
        /// </summary>
        public class RoomChat
        {
            private readonly string roomHash;
            private readonly int count;
            private readonly string roomId;
            private bool hasNextPage;
            private string endCursor;
            private int subscribeId;
            public delegate void MessageCallback(ChatMessage? message, MessageType type);
            private MessageCallback onMessage;
            /// <summary>
            /// Holds the delegate handed to native code. Keeping it in a field stops the garbage
            /// collector from reclaiming it while the native subscription may still call it.
            /// </summary>
            private ChatMessageCallback messageHandler;

            public RoomChat(string roomHash, string roomId, int count, string cursor = null)
            {
                this.roomHash = roomHash;
                this.roomId = roomId;
                this.count = count;
                endCursor = null;
                // Starting at -1 makes UnSubscribe do nothing until Subscribe has stored a
                // positive id.
                subscribeId = -1;
                messageHandler = new ChatMessageCallback(MessageHandler);
            }

            /// <summary>
            /// Runs on the finalizer thread and cancels the websocket subscription if one was made.
            /// </summary>
            ~RoomChat()
            {
                UnSubscribe();
            }

            /// <summary>
            /// Reports the flag from the most recently loaded page, so it is false before the first
            /// LoadPage call.
            /// </summary>
            public bool HasNext()
            {
                return hasNextPage;
            }

            /// <summary>
            /// Each call sends the stored endCursor and then replaces it and hasNextPage from the
            /// response, so successive calls advance through the history. Deleted messages are
            /// dropped, so the array can be shorter than count. For example, with count 20 and 3 of
            /// the returned messages carrying deletedAt, the array holds 17. A page made up
            /// entirely of deleted messages returns an empty array while HasNext can still be true.
            /// </summary>
            public ChatMessage[] LoadPage()
            {
                IntPtr page = GraphQLClient_ChatPage(roomHash, count, endCursor);
                endCursor = CStringToString(GraphQLClient_ChatPageEndCursor(page), false);
                hasNextPage = GraphQLClient_ChatPageHashNextPage(page);
                IntPtr list = GraphQLClient_ChatPageMessages(page);
                int messageCount = GraphQLClient_ChatListSize(list);
                List<ChatMessage> messages = new List<ChatMessage>();
                for (int i = 0; i < messageCount; ++i)
                {
                    ChatMessageStruct messageStruct = GraphQLClient_ChatListMessageAt(list, i);
                    ChatMessage message = new ChatMessage(messageStruct);
                    // default(DateTime) is DateTime.MinValue, the value the constructor assigns
                    // when deletedAt was blank.
                    if (message.deletedAt == default)
                    {
                        messages.Add(message);
                    }
                }

                // The page is freed only after every field has been copied into managed values,
                // because the strings read with dealloc false belong to it.
                GraphQLClient_ChatPageDealloc(page);
                return messages.ToArray();
            }

            /// <summary>
            /// Passes sessionTime through unchanged and throws when the native call returns a zero
            /// handle. Otherwise the returned record is copied out before its handle is freed;
            /// reversing those two steps would read freed memory.
            /// </summary>
            public ChatMessage NewMessage(string content, int sessionTime = 0)
            {
                MarshallingHelper.UTF8String str = new MarshallingHelper.UTF8String(content);
                IntPtr messageInstance = GraphQLClient_CreateChatMessage(str.Data, roomId, sessionTime);
                if (messageInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to create message.");
                }
                ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(messageInstance));
                GraphQLClient_ChatMessageDealloc(messageInstance);
                return message;
            }

            public ChatMessage UpdateMessage(string id, string content)
            {
                MarshallingHelper.UTF8String str = new MarshallingHelper.UTF8String(content);
                IntPtr messageInstance = GraphQLClient_UpdateChatMessage(id, str.Data);
                if (messageInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to update message.");
                }
                ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(messageInstance));
                GraphQLClient_ChatMessageDealloc(messageInstance);
                return message;
            }

            public ChatMessage DeleteMessage(string id)
            {
                // The deletion time is generated here in UTC and sent as a round-trip "o" string.
                IntPtr messageInstance = GraphQLClient_DeleteChatMessage(id, DateTime.UtcNow.ToString("o"));
                if (messageInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to delete message.");
                }
                ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(messageInstance));
                GraphQLClient_ChatMessageDealloc(messageInstance);
                return message;
            }

            public bool ClearChat()
            {
                return GraphQLClient_ClearChat(roomId);
            }

            /// <summary>
            /// The callback is stored before subscribing so that it is already set when the native
            /// side first invokes messageHandler. Calling this again replaces both the callback and
            /// the stored id. It returns false when the id is zero or negative.
            /// </summary>
            public bool Subscribe(MessageCallback callback)
            {
                onMessage = callback;
                subscribeId = GraphQLClient_WebsocketRoomChatSubscribe(roomId, messageHandler);
                return subscribeId > 0;
            }

            public void UnSubscribe()
            {
                // Only a positive id from a successful Subscribe is sent to native code.
                if (subscribeId > 0)
                {
                    GraphQLClient_WebsocketUnSubscribe(subscribeId);
                }
            }

            /// <summary>
            /// Invoked by native code, on whatever thread the library uses. It maps type 0, 1 and 2
            /// to New, Updated and Cleared, and any other value to Unknown. A message is built and
            /// its handle freed only for types 0 and 1 with a non-zero handle; every other event
            /// reaches the callback with null. For example, type 2 arrives as (null, Cleared).
            /// </summary>
            private void MessageHandler(IntPtr messageInstance, int type)
            {
                MessageType eventType = MessageType.Unknown;
                ChatMessage? message = null;
                switch (type)
                {
                    case 0:
                        eventType = MessageType.New;
                        break;
                    case 1:
                        eventType = MessageType.Updated;
                        break;
                    case 2:
                        eventType = MessageType.Cleared;
                        break;
                    default:
                        break;
                }
                if (messageInstance != IntPtr.Zero && (type == 0 || type == 1))
                {
                    message = new ChatMessage(GraphQLClient_ChatMessageData(messageInstance));
                    GraphQLClient_ChatMessageDealloc(messageInstance);
                }
                onMessage(message, eventType);
            }

            /// <summary>
            /// The managed values are the native type codes plus one, which leaves 0 for Unknown.
            /// </summary>
            public enum MessageType
            {
                Unknown = 0,
                New = 1,
                Updated = 2,
                Cleared = 3,
            }
        }
    };

    public static partial class GraphQL
    {
        /// <summary>
        /// Same fields and conversion rules as ChatMessage, including MinValue for blank timestamps
        /// and UTF-8 decoding of content.
        /// </summary>
        public struct NoteEntry
        {
            public NoteEntry(string cursor, string id, string content, string createdAt, string updatedAt, string deletedAt, string profileId, string profileDisplayName, string sessionId, int sessionTime)
            {
                this.cursor = cursor;
                this.id = id;
                this.content = content;
                this.createdAt = string.IsNullOrWhiteSpace(createdAt) ? DateTime.MinValue : DateTime.Parse(createdAt + "Z");
                this.updatedAt = string.IsNullOrWhiteSpace(updatedAt) ? DateTime.MinValue : DateTime.Parse(updatedAt + "Z");
                this.deletedAt = string.IsNullOrWhiteSpace(deletedAt) ? DateTime.MinValue : DateTime.Parse(deletedAt + "Z");
                this.profileId = profileId;
                this.profileDisplayName = profileDisplayName;
                this.sessionId = sessionId;
                this.sessionTime = sessionTime;
            }

            public NoteEntry(NoteEntryStruct note)
                : this(CStringToString(note.cursor, false),
                       CStringToString(note.id, false),
                       CStringToStringUni(note.content, false),
                       CStringToString(note.createdAt, false),
                       CStringToString(note.updatedAt, false),
                       CStringToString(note.deletedAt, false),
                       CStringToString(note.profileId, false),
                       CStringToString(note.profileDisplayName, false),
                       CStringToString(note.sessionId, false),
                       note.sessionTime)
            { }

            public string cursor { get; set; }
            public string id { get; set; }
            public string content { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime updatedAt { get; set; }
            public DateTime deletedAt { get; set; }
            public string profileId { get; set; }
            public string profileDisplayName { get; set; }
            public string sessionId { get; set; }
            public int sessionTime { get; set; }
        }

        /// <summary>
        /// Mirrors RoomChat for notes: cursor paging over roomHash, create, update and delete by
        /// roomId and id, and a websocket subscription. It has no clear operation.
        /// </summary>
        public class RoomNotes
        {
            private readonly string roomHash;
            private readonly int count;
            private readonly string roomId;
            private bool hasNextPage;
            private string endCursor;
            private int subscribeId;
            public delegate void NoteCallback(NoteEntry? note, NoteType type);
            private NoteCallback onNote;
            /// <summary>
            /// Kept in a field so the delegate given to native code is not garbage collected while
            /// the subscription is live.
            /// </summary>
            private NoteEntryCallback notesHandler;

            public RoomNotes(string roomHash, string roomId, int count, string cursor = null)
            {
                this.roomHash = roomHash;
                this.roomId = roomId;
                this.count = count;
                endCursor = null;
                subscribeId = -1;
                notesHandler = new NoteEntryCallback(NotesHandler);
            }

            ~RoomNotes()
            {
                UnSubscribe();
            }

            public bool HasNext()
            {
                return hasNextPage;
            }

            /// <summary>
            /// Works like RoomChat.LoadPage: it advances endCursor, drops notes with a deletedAt
            /// timestamp, and frees the page only after copying every note.
            /// </summary>
            public NoteEntry[] LoadPage()
            {
                IntPtr page = GraphQLClient_NotesPage(roomHash, count, endCursor);
                endCursor = CStringToString(GraphQLClient_NotesPageEndCursor(page), false);
                hasNextPage = GraphQLClient_NotesPageHashNextPage(page);
                IntPtr list = GraphQLClient_NotesPageNotes(page);
                int noteCount = GraphQLClient_NotesListSize(list);
                List<NoteEntry> notes = new List<NoteEntry>();
                for (int i = 0; i < noteCount; ++i)
                {
                    NoteEntryStruct noteStruct = GraphQLClient_NotesListNoteAt(list, i);
                    NoteEntry note = new NoteEntry(noteStruct);
                    if (note.deletedAt == default)
                    {
                        notes.Add(note);
                    }
                }

                GraphQLClient_NotesPageDealloc(page);
                return notes.ToArray();
            }

            public NoteEntry NewNote(string content, int sessionTime = 0)
            {
                MarshallingHelper.UTF8String str = new MarshallingHelper.UTF8String(content);
                IntPtr noteInstance = GraphQLClient_CreateNoteEntry(str.Data, roomId, sessionTime);
                if (noteInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to create note.");
                }
                NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(noteInstance));
                GraphQLClient_NoteEntryDealloc(noteInstance);
                return note;
            }

            public NoteEntry UpdateNote(string id, string content)
            {
                MarshallingHelper.UTF8String str = new MarshallingHelper.UTF8String(content);
                IntPtr noteInstance = GraphQLClient_UpdateNoteEntry(id, str.Data);
                if (noteInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to update note.");
                }
                NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(noteInstance));
                GraphQLClient_NoteEntryDealloc(noteInstance);
                return note;
            }

            public NoteEntry DeleteNote(string id)
            {
                // The deletion time is generated here in UTC and sent in round-trip "o" format.
                IntPtr noteInstance = GraphQLClient_DeleteNoteEntry(id, DateTime.UtcNow.ToString("o"));
                if (noteInstance == IntPtr.Zero)
                {
                    throw new Exception("Failed to delete note.");
                }
                NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(noteInstance));
                GraphQLClient_NoteEntryDealloc(noteInstance);
                return note;
            }

            public bool Subscribe(NoteCallback callback)
            {
                onNote = callback;
                subscribeId = GraphQLClient_WebsocketRoomNotesSubscribe(roomId, notesHandler);
                return subscribeId > 0;
            }

            public void UnSubscribe()
            {
                if (subscribeId > 0)
                {
                    GraphQLClient_WebsocketUnSubscribe(subscribeId);
                }
            }

            /// <summary>
            /// Maps type 0 to New and type 1 to Updated. There is no Cleared case, so type 2 or any
            /// other value arrives as (null, Unknown).
            /// </summary>
            private void NotesHandler(IntPtr noteInstance, int type)
            {
                NoteType eventType = NoteType.Unknown;
                NoteEntry? note = null;
                switch (type)
                {
                    case 0:
                        eventType = NoteType.New;
                        break;
                    case 1:
                        eventType = NoteType.Updated;
                        break;
                    default:
                        break;
                }
                if (noteInstance != IntPtr.Zero && (type == 0 || type == 1))
                {
                    note = new NoteEntry(GraphQLClient_NoteEntryData(noteInstance));
                    GraphQLClient_NoteEntryDealloc(noteInstance);
                }
                onNote(note, eventType);
            }

            /// <summary>
            /// As with chat, the managed values are the native codes plus one, with 0 reserved for
            /// Unknown.
            /// </summary>
            public enum NoteType
            {
                Unknown = 0,
                New = 1,
                Updated = 2,
            }
        }
    };

    public static partial class GraphQL
    {
        /// <summary>
        /// Passed directly to the native export calls, so TextFile crosses as 0 and CSV as 1.
        /// </summary>
        public enum ExportType
        {
            TextFile,
            CSV,
        }

        /// <summary>
        /// Immutable bundle of format and time range that lines up with the format, startTime and
        /// endTime parameters of the export calls. The two inclusive flags are not part of it.
        /// </summary>
        public class ExportCondition
        {
            public ExportCondition(ExportType fileType, long startTime, long endTime)
            {
                FileType = fileType;
                StartTime = startTime;
                EndTime = endTime;
            }

            public ExportType FileType { get; }
            public long StartTime { get; }
            public long EndTime { get; }
        }
    }
} // namespace Fennodex.UI.NativeMethods
