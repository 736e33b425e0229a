/*
 * Declares the managed side of a native GraphQL client library. It holds P/Invoke entry points for
 * profile lookup, paged chat and notes queries, create, update and delete mutations, websocket
 * subscriptions, device pairing and export, plus helpers that turn native string handles into
 * managed strings. Native results arrive as opaque handles or as by-value structs of string
 * handles, and the ChatMessage and NoteEntry wrappers copy those strings and parse timestamps
 * before the owning handle is released. RoomChat and RoomNotes tie this together per room:
 * LoadPage walks pages forward with a stored end cursor, the mutation methods send content as
 * UTF-8, and Subscribe registers a retained delegate that converts pushed items and forwards them
 * to a caller callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// No import sets CharSet, so String arguments are marshaled as ANSI. Chat and note content
    /// therefore goes through a UTF-8 buffer passed as an IntPtr instead of a String.
    /// </summary>
    public static class GraphQL
    {
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_Init(String hostname, String port);

        /// <summary>
        /// The profile getters return handles rather than strings, and converting them is left to
        /// the caller, for example through CStringToString.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_GetProfileId();

        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_GetDisplayName();

        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_GetEmail();

        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_End();

        //Chat methods
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ChatPage(String roomHash, int count, String cursor);
        /// <summary>
        /// U1 makes the runtime read a one-byte native bool. The default bool return marshaling
        /// expects a four-byte value.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GraphQLClient_ChatPageHashNextPage(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GraphQLClient_ChatPageHashPreviousPage(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ChatPageEndCursor(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ChatPageStartCursor(IntPtr instance);
        /// <summary>
        /// The list handle comes from the page. LoadPage reads the list and then releases only the
        /// page through GraphQLClient_ChatPageDealloc.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ChatPageMessages(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_ChatPageDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern int GraphQLClient_ChatListSize(IntPtr instance);
        /// <summary>
        /// Returns the element by value, and its string fields are handles. LoadPage converts each
        /// one before it deallocates the page.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern ChatMessageStruct GraphQLClient_ChatListMessageAt(IntPtr instance, int index);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_ChatListDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern ChatMessageStruct GraphQLClient_ChatMessageData(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_ChatMessageDealloc(IntPtr instance);
        /// <summary>
        /// Content is an IntPtr so a UTF-8 buffer can be passed, while roomId, as a String, goes as
        /// ANSI. RoomChat treats a zero return as failure.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_CreateChatMessage(IntPtr content, String roomId, int sessionTime);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_UpdateChatMessage(String id, IntPtr content);
        /// <summary>
        /// RoomChat.DeleteMessage passes the current UTC time in round-trip format as deletedAt.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_DeleteChatMessage(String id, String deletedAt);
        [DllImport("FennodexBackend.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GraphQLClient_ClearChat(String roomId);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_WebsocketInit(String uri);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_WebsocketEnd();
        /// <summary>
        /// Cdecl here sets the convention of this import call only. The delegate type carries no
        /// UnmanagedFunctionPointer attribute, so its function pointer uses the platform default.
        /// The returned id is what UnSubscribe later passes back, and RoomChat counts only values
        /// above zero as a successful subscription.
        /// </summary>
        [DllImport("FennodexBackend.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GraphQLClient_WebsocketRoomChatSubscribe(String roomId, [MarshalAs(UnmanagedType.FunctionPtr)] ChatMessageCallback chatMesssageCallback);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_WebsocketUnSubscribe(int id);
        /// <summary>
        /// Native strings are handled through size, raw pointer, copy and dealloc calls.
        /// CStringToManagedString combines the size, raw and dealloc calls.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern int GraphQLClient_CStringSize(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_CStringCopy(IntPtr instance, [Out, MarshalAs(UnmanagedType.LPArray)] char[] dest, int size);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_CStringDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_CStringGetRaw(IntPtr instance);
        /// <summary>
        /// The managed side must keep the delegate passed here referenced for as long as native
        /// code may invoke it, because the marshaled function pointer does not keep the delegate
        /// alive.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_SetConnectionErrorCallback(ConnectionErrorCallback callback);

        //Note page methods
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_NotesPage(String roomHash, int count, String cursor);
        /// <summary>
        /// The notes imports mirror the chat paging imports one for one, including the one-byte
        /// bool returns.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GraphQLClient_NotesPageHashNextPage(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GraphQLClient_NotesPageHashPreviousPage(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_NotesPageEndCursor(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_NotesPageStartCursor(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_NotesPageNotes(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_NotesPageDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern int GraphQLClient_NotesListSize(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern NoteEntryStruct GraphQLClient_NotesListNoteAt(IntPtr instance, int index);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_NotesListDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern NoteEntryStruct GraphQLClient_NoteEntryData(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_NoteEntryDealloc(IntPtr instance);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_CreateNoteEntry(IntPtr content, String roomId, int sessionTime);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_UpdateNoteEntry(String id, IntPtr content);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_DeleteNoteEntry(String id, String deletedAt);
        /// <summary>
        /// Like the chat subscribe call, this returns the id that later goes to
        /// GraphQLClient_WebsocketUnSubscribe, and RoomNotes keeps the delegate in a field.
        /// </summary>
        [DllImport("FennodexBackend.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GraphQLClient_WebsocketRoomNotesSubscribe(String roomId, [MarshalAs(UnmanagedType.FunctionPtr)] NoteEntryCallback chatMesssageCallback);



        //Error methods
        [DllImport("FennodexBackend.dll")]
        public static extern int GraphQLClient_GraphQLErrorListSize(IntPtr instance);
        /// <summary>
        /// Returns the error by value. Both fields are raw handles that are left for the caller to
        /// convert.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern GraphQLError GraphQLClient_GraphQLErrorAt(IntPtr instance, int index);
        [DllImport("FennodexBackend.dll")]
        public static extern void GraphQLClient_GraphQLErrorListDealloc(IntPtr instance);

        /// <summary>
        /// Two pointer fields in the default sequential layout, matching the by-value return of
        /// GraphQLClient_GraphQLErrorAt, so their order must stay as it is.
        /// </summary>
        public struct GraphQLError
        {
            public IntPtr errcode;
            public IntPtr message;
        }

        //Device methods
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ConnectAppleTV(String code, String roomId);
        /// <summary>
        /// The approval flag is sent as a single byte because of U1.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ApproveAppleTV(String deviceCodeId, [MarshalAs(UnmanagedType.U1)] bool approved);
        [DllImport("FennodexBackend.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GraphQLClient_WebsocketAppleTVApproveSubscribe(String roomId, [MarshalAs(UnmanagedType.FunctionPtr)] ApproveCodeCallback callback);
        /// <summary>
        /// Takes no room id. The callback receives a device name handle and a one-byte approval
        /// flag.
        /// </summary>
        [DllImport("FennodexBackend.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GraphQLClient_WebsocketAppleTVNotificationSubscribe([MarshalAs(UnmanagedType.FunctionPtr)] AttacherCodeUpdateCallback callback);
        

        //Export method
        public enum ExportType
        {
            /// <summary>
            /// Passed to native code as its underlying int, so TextFile is 0 and CSV is 1.
            /// Reordering the members changes what the export imports receive.
            /// </summary>
            TextFile, CSV
        }

        /// <summary>
        /// Immutable holder for an export request's format and time bounds. The export imports take
        /// these values as separate arguments, along with inclusive flags that this class does not
        /// carry.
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

        /// <summary>
        /// Each bool is marshaled as one byte, and the format enum is sent as an int.
        /// </summary>
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ExportChatMessages(String roomHash, ExportType format, long startTime, [MarshalAs(UnmanagedType.U1)] bool startInclusive, long endTime, [MarshalAs(UnmanagedType.U1)] bool endInclusive);
        [DllImport("FennodexBackend.dll")]
        public static extern IntPtr GraphQLClient_ExportNoteMessages(String roomHash, ExportType format, long startTime, [MarshalAs(UnmanagedType.U1)] bool startInclusive, long endTime, [MarshalAs(UnmanagedType.U1)] bool endInclusive);

        //Callbacks
        public delegate void ApproveCodeCallback(IntPtr deviceCodeId, IntPtr deviceName);
        /// <summary>
        /// No callback delegate here has a calling-convention attribute, so each is marshaled with
        /// the platform default.
        /// </summary>
        public delegate void AttacherCodeUpdateCallback(IntPtr deviceName, [MarshalAs(UnmanagedType.U1)] bool approved);
        /// <summary>
        /// The int is the native event code that RoomChat.MessageHandler maps: 0 for new, 1 for
        /// updated and 2 for cleared.
        /// </summary>
        public delegate void ChatMessageCallback(IntPtr messageInstance, int type);
        public delegate void ConnectionErrorCallback();
        /// <summary>
        /// RoomNotes.NotesHandler maps 0 to New and 1 to Updated, and any other code becomes
        /// Unknown.
        /// </summary>
        public delegate void NoteEntryCallback(IntPtr noteInstance, int type);

        /// <summary>
        /// Reads the handle's size first and touches the raw pointer only when the size is
        /// positive. The encoder turns that pointer into a managed String, so the caller chooses
        /// ANSI or UTF-8 decoding. When dealloc is true, the handle is released after decoding,
        /// which is why the encoder runs first. A size of zero or less returns an empty string and
        /// skips both the raw read and the dealloc call.
        /// </summary>
        public static String CStringToManagedString(IntPtr instance, bool dealloc, Func<IntPtr, String> encoder)
        {
            int size = GraphQLClient_CStringSize(instance);
            if (size > 0)
            {
                IntPtr raw = GraphQLClient_CStringGetRaw(instance);
                var retval = encoder(raw);
                if (dealloc)
                {
                    GraphQLClient_CStringDealloc(instance);
                }
                return retval; 
            }
            else
                return "";
        }

        /// <summary>
        /// ANSI decoding through Marshal.PtrToStringAnsi. The result structs use it for ids,
        /// cursors, names and timestamps.
        /// </summary>
        public static String CStringToString(IntPtr instance, bool dealloc)
        {
            return CStringToManagedString(
                instance, 
                dealloc, 
                Marshal.PtrToStringAnsi);
        }

        /// <summary>
        /// UTF-8 decoding, used for message and note content to match the UTF-8 buffers that the
        /// mutations send.
        /// </summary>
        public static String CStringToStringUni(IntPtr instance, bool dealloc)
        {
            return CStringToManagedString(
                instance,
                dealloc,
                MarshallingHelper.StringFromNativeUtf8);
        }

        //GraphQL results
        public struct ChatMessageStruct
        {
            /// <summary>
            /// Field order and types mirror the native struct returned by value in the default
            /// sequential layout. Each string is a handle, and sessionTime is a plain int.
            /// </summary>
            public IntPtr cursor;
            public IntPtr id;
            public IntPtr content;
            public IntPtr createdAt;
            public IntPtr updatedAt;
            public IntPtr deletedAt;
            public IntPtr profileId;
            public IntPtr profileDisplayName;
            public IntPtr sessionId;
            public int sessionTime;
        }

        /// <summary>
        /// Managed copy of a ChatMessageStruct. It holds no native handles, so it outlives the page
        /// or message it was built from.
        /// </summary>
        public struct ChatMessage
        {
            public ChatMessage(String cursor, String id, String content, String createdAt, String updatedAt, String deletedAt,
                String profileId, String profileDisplayName, String sessionId, int sessionTime)
            {
                this.cursor = cursor;
                this.id = id;
                this.content = content;
                // A blank timestamp becomes DateTime.MinValue, which LoadPage checks to keep
                // undeleted messages. Any other timestamp gets a Z suffix so DateTime.Parse reads
                // it as UTC, and with default settings Parse returns it converted to local time. A
                // string Parse rejects throws FormatException out of this constructor.
                this.createdAt = String.IsNullOrWhiteSpace(createdAt) ?
                    DateTime.MinValue : DateTime.Parse(createdAt + "Z");
                this.updatedAt = String.IsNullOrWhiteSpace(updatedAt) ?
                    DateTime.MinValue : DateTime.Parse(updatedAt + "Z");
                this.deletedAt = String.IsNullOrWhiteSpace(deletedAt) ?
                    DateTime.MinValue : DateTime.Parse(deletedAt + "Z");
                this.profileId = profileId;
                this.profileDisplayName = profileDisplayName;
                this.sessionId = sessionId;
                this.sessionTime = sessionTime;
            }
            /// <summary>
            /// Converts every handle with dealloc false, because the caller releases the struct's
            /// owner after construction. Only content is decoded as UTF-8.
            /// </summary>
            public ChatMessage(ChatMessageStruct message) :
                this(
                    CStringToString(message.cursor, false),
                    CStringToString(message.id, false),
                    CStringToStringUni(message.content, false),
                    CStringToString(message.createdAt, false),
                    CStringToString(message.updatedAt, false),
                    CStringToString(message.deletedAt, false),
                    CStringToString(message.profileId, false),
                    CStringToString(message.profileDisplayName, false),
                    CStringToString(message.sessionId, false),
                    message.sessionTime
                    )
            {
            }

            public String cursor { get; set; }
            public String id { get; set; }
            public String content { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime updatedAt { get; set; }
            public DateTime deletedAt { get; set; }
            public String profileId { get; set; }
            public String profileDisplayName { get; set; }
            public String sessionId { get; set; }
            public int sessionTime { get; set; }
        }

        public struct NoteEntryStruct
        {
            /// <summary>
            /// Same layout as ChatMessageStruct. It is read from the notes list and note entry
            /// imports.
            /// </summary>
            public IntPtr cursor;
            public IntPtr id;
            public IntPtr content;
            public IntPtr createdAt;
            public IntPtr updatedAt;
            public IntPtr deletedAt;
            public IntPtr profileId;
            public IntPtr profileDisplayName;
            public IntPtr sessionId;
            public int sessionTime;
        }

        /// <summary>
        /// Uses the same conversion rules as ChatMessage: blank timestamps become MinValue, and all
        /// others are parsed with a Z suffix.
        /// </summary>
        public struct NoteEntry
        {
            public NoteEntry(String cursor, String id, String content, String createdAt, String updatedAt, String deletedAt,
                String profileId, String profileDisplayName, String sessionId, int sessionTime)
            {
                this.cursor = cursor;
                this.id = id;
                this.content = content;
                this.createdAt = String.IsNullOrWhiteSpace(createdAt) ?
                    DateTime.MinValue : DateTime.Parse(createdAt + "Z");
                this.updatedAt = String.IsNullOrWhiteSpace(updatedAt) ?
                    DateTime.MinValue : DateTime.Parse(updatedAt + "Z");
                this.deletedAt = String.IsNullOrWhiteSpace(deletedAt) ?
                    DateTime.MinValue : DateTime.Parse(deletedAt + "Z");
                this.profileId = profileId;
                this.profileDisplayName = profileDisplayName;
                this.sessionId = sessionId;
                this.sessionTime = sessionTime;
            }
            /// <summary>
            /// Reads all handles without dealloc. Content is decoded as UTF-8 and everything else
            /// as ANSI.
            /// </summary>
            public NoteEntry(NoteEntryStruct note) :
                this(
                    CStringToString(note.cursor, false),
                    CStringToString(note.id, false),
                    CStringToStringUni(note.content, false),
                    CStringToString(note.createdAt, false),
                    CStringToString(note.updatedAt, false),
                    CStringToString(note.deletedAt, false),
                    CStringToString(note.profileId, false),
                    CStringToString(note.profileDisplayName, false),
                    CStringToString(note.sessionId, false),
                    note.sessionTime
                    )
            {
            }

            public String cursor { get; set; }
            public String id { get; set; }
            public String content { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime updatedAt { get; set; }
            public DateTime deletedAt { get; set; }
            public String profileId { get; set; }
            public String profileDisplayName { get; set; }
            public String sessionId { get; set; }
            public int sessionTime { get; set; }
        }

        //Sessions
        public struct SessionData
        {
            /// <summary>
            /// Seven pointer fields in native order. Like the other result structs, it relies on
            /// sequential layout, so the fields must not be reordered.
            /// </summary>
            public IntPtr id;
            public IntPtr recordingId;
            public IntPtr displayName;
            public IntPtr startedAt;
            public IntPtr stoppedAt;
            public IntPtr createdAt;
            public IntPtr deletedAt;
        }

        //Classes
        public class RoomChat
        {
            /// <summary>
            /// roomHash selects the room for paging queries. roomId is used for mutations, clearing
            /// and subscriptions.
            /// </summary>
            private readonly String roomHash;
            private readonly int count;
            private readonly String roomId;
            /// <summary>
            /// Each LoadPage refreshes both fields. endCursor starts null, so the first LoadPage
            /// sends a null cursor.
            /// </summary>
            private bool hasNextPage;
            private String endCursor;
            /// <summary>
            /// Holds -1 until Subscribe succeeds. UnSubscribe acts only on values above zero.
            /// </summary>
            private int subscribeId;
            private MessageCallback onMessage;
            /// <summary>
            /// Held in a field so the delegate given to native code stays reachable for the
            /// object's lifetime. A delegate created inline in Subscribe could be collected while
            /// native code still holds its function pointer.
            /// </summary>
            private ChatMessageCallback messageHandler;

            /// <summary>
            /// count is the page size sent with every query.
            /// </summary>
            public RoomChat(String roomHash, String roomId, int count, String cursor = null)
            {
                this.roomHash = roomHash;
                this.roomId = roomId;
                this.count = count;
                this.endCursor = null;
                subscribeId = -1;
                messageHandler = new ChatMessageCallback(MessageHandler);
            }

            /// <summary>
            /// Runs on the finalizer thread once the object is unreachable, and ends any websocket
            /// subscription still registered.
            /// </summary>
            ~RoomChat()
            {
                UnSubscribe();
            }

            /// <summary>
            /// Reflects only the most recent LoadPage and is false before the first call.
            /// </summary>
            public bool HasNext()
            {
                return hasNextPage;
            }

            /// <summary>
            /// Fetches the next count messages after endCursor, then advances endCursor and
            /// hasNextPage so repeated calls walk forward page by page. Messages with a non-blank
            /// deletedAt are dropped, so a page can hold fewer than count items, or none while
            /// HasNext stays true. For example, count 20 with 3 soft-deleted entries returns 17.
            /// </summary>
            public ChatMessage[] LoadPage()
            {
                IntPtr page = GraphQLClient_ChatPage(roomHash, count, endCursor);
                // Read before the list is processed. dealloc is false because the cursor handle
                // belongs to the page released below.
                endCursor = CStringToString(GraphQLClient_ChatPageEndCursor(page), false);
                hasNextPage = GraphQLClient_ChatPageHashNextPage(page);
                IntPtr list = GraphQLClient_ChatPageMessages(page);
                int listSize = GraphQLClient_ChatListSize(list);
                List<ChatMessage> messages = new List<ChatMessage>();
                for(int i = 0; i < listSize; i++)
                {
                    ChatMessageStruct msgStruct = GraphQLClient_ChatListMessageAt(list, i);
                    ChatMessage message = new ChatMessage(msgStruct);
                    // default(DateTime) equals DateTime.MinValue, which is the value the
                    // constructor assigns for a blank deletedAt.
                    if (message.deletedAt == default(DateTime))
                    {
                        messages.Add(message);
                    }
                }
                // Releases the page only after every struct has been copied into a managed
                // ChatMessage.
                GraphQLClient_ChatPageDealloc(page);
                return messages.ToArray();
            }

            /// <summary>
            /// Content is wrapped as a UTF-8 buffer because String arguments go as ANSI. A zero
            /// handle becomes an Exception; otherwise the returned message is copied and its handle
            /// released. sessionTime defaults to 0.
            /// </summary>
            public ChatMessage NewMessage(String content, int sessionTime = 0)
            {
                MarshallingHelper.UTF8String utf8 = new MarshallingHelper.UTF8String(content);
                IntPtr newMessagePtr = GraphQLClient_CreateChatMessage(utf8.Data, roomId, sessionTime);
                if (newMessagePtr == IntPtr.Zero)
                {
                    throw new Exception("Failed to create message.");
                }
                else
                {
                    // Copy first, then dealloc, because the struct's strings are read through data
                    // that belongs to the handle.
                    ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(newMessagePtr));
                    GraphQLClient_ChatMessageDealloc(newMessagePtr);
                    return message;
                }
            }

            /// <summary>
            /// Follows the same pattern as NewMessage, but targets a message by id instead of a
            /// room.
            /// </summary>
            public ChatMessage UpdateMessage(String id, String content)
            {
                MarshallingHelper.UTF8String utf8 = new MarshallingHelper.UTF8String(content);
                IntPtr ptr = GraphQLClient_UpdateChatMessage(id, utf8.Data);
                if (ptr == IntPtr.Zero)
                {
                    throw new Exception("Failed to update message.");
                }
                else
                {
                    ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(ptr));
                    GraphQLClient_ChatMessageDealloc(ptr);
                    return message;
                }
            }

            public ChatMessage DeleteMessage(String id)
            {
                // Sends the current time in the round-trip "o" format, which ends in Z for a UTC
                // DateTime. The returned message is copied and released like the others.
                IntPtr ptr = GraphQLClient_DeleteChatMessage(id, DateTime.UtcNow.ToString("o"));
                if (ptr == IntPtr.Zero)
                {
                    throw new Exception("Failed to delete message.");
                }
                else
                {
                    ChatMessage message = new ChatMessage(GraphQLClient_ChatMessageData(ptr));
                    GraphQLClient_ChatMessageDealloc(ptr);
                    return message;
                }
            }

            /// <summary>
            /// Returns the native result directly and resets no local paging state.
            /// </summary>
            public bool ClearChat()
            {
                return GraphQLClient_ClearChat(roomId);
            }

            /// <summary>
            /// onMessage is stored before registering, so the handler has a target even if native
            /// code fires at once.
            /// </summary>
            public bool Subscribe(MessageCallback callback)
            {
                onMessage = callback;
                subscribeId = GraphQLClient_WebsocketRoomChatSubscribe(roomId, messageHandler);
                return subscribeId > 0;
            }

            /// <summary>
            /// Does nothing when Subscribe never returned an id above zero.
            /// </summary>
            public void UnSubscribe()
            {
                if (subscribeId > 0)
                {
                    GraphQLClient_WebsocketUnSubscribe(subscribeId);
                }
            }

            /// <summary>
            /// The managed codes differ from the native ones: native 0, 1 and 2 become New, Updated
            /// and Cleared (1, 2 and 3), and anything else stays Unknown (0).
            /// </summary>
            public enum MessageType
            {
                Unknown = 0,
                New = 1,
                Updated = 2,
                Cleared = 3,
            }

            /// <summary>
            /// Native code calls this with an event code and, for new or updated messages, a
            /// message handle. For example, type 1 with a handle yields Updated with a copied
            /// ChatMessage, type 2 yields Cleared with null, and type 5 yields Unknown with null.
            /// </summary>
            private void MessageHandler(IntPtr messageInstance, int type)
            {
                MessageType msgType = MessageType.Unknown;
                ChatMessage? message = null;

                switch (type)
                {
                    case 0:
                        msgType = MessageType.New;
                        break;
                    case 1:
                        msgType = MessageType.Updated;
                        break;
                    case 2:
                        msgType = MessageType.Cleared;
                        break;
                }
                // Only codes 0 and 1 carry a message. A zero handle still reaches the callback,
                // with a null message.
                if (messageInstance != IntPtr.Zero && (type == 0 || type == 1))
                {
                    ChatMessage msg = new ChatMessage(GraphQLClient_ChatMessageData(messageInstance));
                    // The handler releases the pushed handle itself once the copy exists.
                    GraphQLClient_ChatMessageDealloc(messageInstance);
                    message = msg;
                }

                // Runs on the thread that native code used to invoke the handler.
                onMessage(message, msgType);
            }

            /// <summary>
            /// message is nullable because clear and unknown events carry no payload.
            /// </summary>
            public delegate void MessageCallback(ChatMessage? message, MessageType type);
        }

        /// <summary>
        /// Notes counterpart of RoomChat, with the same paging, mutation and subscription rules but
        /// no clear operation and no cleared event.
        /// </summary>
        public class RoomNotes
        {
            private readonly String roomHash;
            private readonly int count;
            private readonly String roomId;
            private bool hasNextPage;
            private String endCursor;
            private int subscribeId;
            private NoteCallback onNote;
            /// <summary>
            /// Kept in a field for the same reason as RoomChat.messageHandler: native code holds
            /// only its function pointer.
            /// </summary>
            private NoteEntryCallback notesHandler;

            public RoomNotes(String roomHash, String roomId, int count, String cursor = null)
            {
                this.roomHash = roomHash;
                this.roomId = roomId;
                this.count = count;
                this.endCursor = null;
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
            /// Uses the same forward paging as RoomChat.LoadPage. Soft-deleted notes are skipped,
            /// so fewer than count notes can come back.
            /// </summary>
            public NoteEntry[] LoadPage()
            {
                IntPtr page = GraphQLClient_NotesPage(roomHash, count, endCursor);
                endCursor = CStringToString(GraphQLClient_NotesPageEndCursor(page), false);
                hasNextPage = GraphQLClient_NotesPageHashNextPage(page);
                IntPtr list = GraphQLClient_NotesPageNotes(page);
                int listSize = GraphQLClient_NotesListSize(list);
                List<NoteEntry> notes = new List<NoteEntry>();
                for (int i = 0; i < listSize; i++)
                {
                    NoteEntryStruct notesStruct = GraphQLClient_NotesListNoteAt(list, i);
                    NoteEntry note = new NoteEntry(notesStruct);
                    // MinValue here means the note's deletedAt string was blank.
                    if (note.deletedAt == default(DateTime))
                    {
                        notes.Add(note);
                    }
                }
                GraphQLClient_NotesPageDealloc(page);
                return notes.ToArray();
            }

            /// <summary>
            /// Content goes as a UTF-8 buffer, and a zero handle throws instead of returning a
            /// note.
            /// </summary>
            public NoteEntry NewNote(String content, int sessionTime = 0)
            {
                MarshallingHelper.UTF8String utf8 = new MarshallingHelper.UTF8String(content);
                IntPtr newMessagePtr = GraphQLClient_CreateNoteEntry(utf8.Data, roomId, sessionTime);
                if (newMessagePtr == IntPtr.Zero)
                {
                    throw new Exception("Failed to create note.");
                }
                else
                {
                    NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(newMessagePtr));
                    GraphQLClient_NoteEntryDealloc(newMessagePtr);
                    return note;
                }
            }

            /// <summary>
            /// Same copy-then-release pattern as NewNote, with the note chosen by id.
            /// </summary>
            public NoteEntry UpdateNote(String id, String content)
            {
                MarshallingHelper.UTF8String utf8 = new MarshallingHelper.UTF8String(content);
                IntPtr ptr = GraphQLClient_UpdateNoteEntry(id, utf8.Data);
                if (ptr == IntPtr.Zero)
                {
                    throw new Exception("Failed to update note.");
                }
                else
                {
                    NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(ptr));
                    GraphQLClient_NoteEntryDealloc(ptr);
                    return note;
                }
            }

            public NoteEntry DeleteNote(String id)
            {
                // The deletion time is the current UTC time in "o" format.
                IntPtr ptr = GraphQLClient_DeleteNoteEntry(id, DateTime.UtcNow.ToString("o"));
                if (ptr == IntPtr.Zero)
                {
                    throw new Exception("Failed to delete note.");
                }
                else
                {
                    NoteEntry note = new NoteEntry(GraphQLClient_NoteEntryData(ptr));
                    GraphQLClient_NoteEntryDealloc(ptr);
                    return note;
                }
            }

            /// <summary>
            /// The callback is stored before registration, and success means an id above zero.
            /// </summary>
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
            /// Native 0 and 1 map to New and Updated, shifted up by one as in RoomChat.MessageType.
            /// </summary>
            public enum NoteType
            {
                Unknown = 0,
                New = 1,
                Updated = 2
            }

            /// <summary>
            /// Any code other than 0 or 1 gives Unknown with a null note, and a zero handle also
            /// gives a null note.
            /// </summary>
            private void NotesHandler(IntPtr noteInstance, int type)
            {
                NoteType noteType = NoteType.Unknown;
                NoteEntry? note = null;

                switch (type)
                {
                    case 0:
                        noteType = NoteType.New;
                        break;
                    case 1:
                        noteType = NoteType.Updated;
                        break;
                }
                if (noteInstance != IntPtr.Zero && (type == 0 || type == 1))
                {
                    NoteEntry msg = new NoteEntry(GraphQLClient_NoteEntryData(noteInstance));
                    // The pushed handle is released right after the copy is made.
                    GraphQLClient_NoteEntryDealloc(noteInstance);
                    note = msg;
                }

                onNote(note, noteType);
            }

            /// <summary>
            /// Receives null for Unknown events and for a zero handle.
            /// </summary>
            public delegate void NoteCallback(NoteEntry? message, NoteType type);
        }
    }
}
