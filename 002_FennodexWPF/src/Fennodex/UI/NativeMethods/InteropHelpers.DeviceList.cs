/*
 * Copies a native capture-device list into managed memory. The size and each element are fetched
 * by index through FennodexGUI.dll exports, and the native list is destroyed once copied.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    public static partial class InteropHelpers
    {
        [DllImport("FennodexGUI.dll", EntryPoint = "LiveRoom_DeviceListGetSize")]
        public static extern int LiveRoom_DeviceListGetSize(IntPtr list);
        [DllImport("FennodexGUI.dll", EntryPoint = "LiveRoom_DeviceListGetElementAt")]
        public static extern void LiveRoom_DeviceListGetElementAt(IntPtr list, int index,  out DeviceCaptureDeviceDto value);
        [DllImport("FennodexGUI.dll", EntryPoint = "LiveRoom_DeviceListDestroy")]
        public static extern void LiveRoom_DeviceListDestroy(IntPtr list);

        /// <summary>
        /// The sequential layout must match the native struct field for field. The name is an
        /// inline 256-character buffer and each bool is a single byte. The private maxResolution
        /// field keeps the trailing layout even though nothing here reads it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DeviceCaptureDeviceDto
        {
            public int index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string name;
            [MarshalAs(UnmanagedType.U1)]
            public bool capturesVideo;
            [MarshalAs(UnmanagedType.U1)]
            public bool capturesAudio;
            private LiveRoomInterface.StreamVideoQuality maxResolution;
        }
        public static List<DeviceCaptureDeviceDto> ConvertDeviceList(IntPtr listHandle)
        {
            var list = new List<InteropHelpers.DeviceCaptureDeviceDto>();
            int size = LiveRoom_DeviceListGetSize(listHandle);
            for (int i = 0; i < size; i++)
            {
                LiveRoom_DeviceListGetElementAt(listHandle, i, out InteropHelpers.DeviceCaptureDeviceDto toAppend);
                list.Add(toAppend);
            }
            // After this the handle is invalid, so callers must not use it or free it again.
            LiveRoom_DeviceListDestroy(listHandle); // DLL owns - free it
            return list;
        }
    }
}
