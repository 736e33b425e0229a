/*
 * Defines the sequential-layout structs that the native client returns by value, and the delegate
 * types the native side calls back through. Most structs hold IntPtr fields; for chat and notes
 * these are string handles that the client wrappers read with CStringToString. RoomData instead
 * marshals its fields directly as strings. Field order and types must match the native records
 * exactly.
 */
namespace Fennodex.UI.NativeMethods;

using System;
using System.Runtime.InteropServices;

public static partial class GraphQL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct GraphQLError
    {
        public IntPtr errcode;
        public IntPtr message;
    }
};

public static partial class GraphQL
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order, so the by-value return lines up with
    /// the native record. Adding or reordering a field would shift every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChatMessageStruct
    {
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
};

public static partial class GraphQL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct NoteEntryStruct
    {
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
};

public static partial class GraphQL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RoomInvite
    {
        public IntPtr id;
        public IntPtr email;
    }
};

public static partial class GraphQL
{
    /// <summary>
    /// Each LPTStr field is copied from a native character pointer into a managed string when the
    /// struct is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RoomData
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string roomId;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string roomName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string roomHash;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string creatorId;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string ownerName;
    };
};

public static partial class GraphQL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SessionData
    {
        public IntPtr id;
        public IntPtr recordingId;
        public IntPtr displayName;
        public IntPtr startedAt;
        public IntPtr stoppedAt;
        public IntPtr createdAt;
        public IntPtr deletedAt;
    };
};

public static partial class GraphQL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct AlertEntryStruct
    {
        public IntPtr message;
        public IntPtr beginsAt;
        public IntPtr id;
        public IntPtr expiresAt;
        /// <summary>
        /// read is marshalled as a 4-byte unsigned integer.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int read;
    };
};

public static partial class GraphQL
{
    /// <summary>
    /// Each delegate instance given to native code must stay referenced while it may be invoked;
    /// RoomChat and RoomNotes keep theirs in fields. The int type code is interpreted by their
    /// handlers.
    /// </summary>
    public delegate void ChatMessageCallback(IntPtr messageInstance, int type);

    public delegate void NoteEntryCallback(IntPtr noteInstance, int type);

    public delegate void ApproveCodeCallback(IntPtr deviceCodeId, IntPtr deviceName);

    public delegate void AttacherCodeUpdateCallback(IntPtr deviceName, [MarshalAs(UnmanagedType.U1)] bool approved);

    public delegate void ConnectionErrorCallback();

    public delegate void CredentialsExpiredCallback();

    public delegate void ForceUpdate();
};
