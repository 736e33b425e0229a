/*
 * Declares entry points into FennodexCore.dll that read and write typed configuration properties
 * by file path and key, and that read a location string, plus two managed helpers for the string
 * reads. Native strings come back in two steps: a size call reports the length, then a copy call
 * fills a char array that the caller allocates. The helpers allocate one char beyond the reported
 * length and strip trailing null characters, so callers get a plain managed string.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.UI.NativeMethods
{
    public static partial class Configuration
    {
        public const string HOST_SERVER_CONFIG_KEY = "HostServer";
        public const string HOST_PORT_CONFIG_KEY = "HostPort";
        public const string ROOMS_STREAM_ONLY_MODE_KEY = "Rooms.StreamOnlyMode";

        [DllImport("FennodexCore.dll")]
        public static extern bool Configuration_FindStringInArrayProperty(string key, string value);

        /// <summary>
        /// U1 makes the marshaler read the native return value as a single byte rather than as a
        /// four-byte Win32 BOOL.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetLocationSize(out int len);

        [DllImport("FennodexCore.dll")]
        public static extern bool Configuration_GetLocationRaw([Out, MarshalAs(UnmanagedType.LPArray)] char[] value, int valueLen);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyStringWithPath(string filePath, string key, string value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyIntWithPath(string filePath, string key, int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyDoubleWithPath(string filePath, string key, double value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_SetPropertyBooleanWithPath(string filePath, string key, [MarshalAs(UnmanagedType.U1)] bool value) ;

        /// <summary>
        /// Reports two lengths through out parameters; the helper below uses only the second,
        /// valueLen, to size its buffer.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetStringPropertySizeWithPath(string filePath, string key, out int len, out int valueLen);
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyStringWithPath(string filePath, string key, [Out, MarshalAs(UnmanagedType.LPArray)] char[] value, int valueLen);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyIntWithPath(string filePath, string key, out int value);

        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyDoubleWithPath(string filePath, string key, out double value);



        /// <summary>
        /// The out bool is also marshaled as one byte, matching the U1 return value.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Configuration_GetPropertyBooleanWithPath(string filePath,string key, [MarshalAs(UnmanagedType.U1)] out bool value);


        [DllImport("FennodexCore.dll")]
        public static extern void Configuration_SetServerHostname(string host);

        /// <summary>
        /// Returns defaultValue when either native call reports false, so a missing key or a failed
        /// read yields "" unless the caller passes another default.
        /// </summary>
        public static string GetPropertyStringWithPath(string filePath, string key, string defaultValue = "")
        {
            var value = defaultValue;
            if (Configuration_GetStringPropertySizeWithPath(filePath, key, out var _, out var valueLen))
            {
                // A new array starts zeroed, so the slot beyond valueLen stays '\0'; for the value
                // "abc", valueLen 3 gives a 4-char buffer, and the copy call is told 3.
                var valueBuffer = new char[valueLen + 1];
                if (Configuration_GetPropertyStringWithPath(filePath, key, valueBuffer, valueLen))
                {
                    // TrimEnd removes that terminator and any unused zeroed slots, leaving "abc".
                    value = new string(valueBuffer).TrimEnd('\0');
                }
            }

            return value;
        }

        public static string GetFolderLocation()
        {
            _ = Configuration_GetLocationSize(out var len);
            var location = new char[len + 1];
            // Unlike the property helper, this copy call is given the full buffer size, len + 1; a
            // reported len of 10 gives an 11-char array, and TrimEnd below drops the unfilled '\0'
            // slots.
            _ = Configuration_GetLocationRaw(location, len + 1);
            return new string(location).TrimEnd('\0');
        }

    }
}
