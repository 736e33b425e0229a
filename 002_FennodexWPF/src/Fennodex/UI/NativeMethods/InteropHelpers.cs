/*
 * Declares native entry points that read and release list and string handles in two native
 * libraries, plus converters that copy each handle's contents into managed objects. Every
 * converter follows the same order: get the size, read each element by index, then destroy the
 * native handle. A handle must therefore not be used after conversion or converted twice. Device
 * entries arrive as a fixed-layout struct that the native side fills in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using static Fennodex.UI.NativeMethods.InteropHelpers;

namespace Fennodex.UI.NativeMethods
{
    public static partial class InteropHelpers
    {
        /// <summary>
        /// The sequential layout must match the native struct field by field. name is an inline
        /// 256-character buffer, and each bool is marshalled as one byte rather than the default
        /// 4-byte form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OtherDeviceCaptureDeviceDto
        {
            public int id;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string name;

            [MarshalAs(UnmanagedType.U1)]
            public bool capturesVideo;

            [MarshalAs(UnmanagedType.U1)]
            public bool capturesAudio;
        }

        [DllImport("Fennodex.Common.dll")]
        public static extern int InteropString_Destroy(IntPtr strHandle);

        [DllImport("Fennodex.Common.dll")]
        public static extern int StringList_GetSize(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern IntPtr StringList_GetElementAt(IntPtr list, int index);

        [DllImport("Fennodex.Common.dll")]
        public static extern void StringList_Destroy(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern int Int64List_GetSize(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern Int64 Int64List_GetElementAt(IntPtr list, int index);

        [DllImport("Fennodex.Common.dll")]
        public static extern void Int64List_Destroy(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern int UInt64List_GetSize(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern UInt64 UInt64List_GetElementAt(IntPtr list, int index);

        [DllImport("Fennodex.Common.dll")]
        public static extern void UInt64List_Destroy(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern int Int32List_GetSize(IntPtr list);

        [DllImport("Fennodex.Common.dll")]
        public static extern int Int32List_GetElementAt(IntPtr list, int index);

        [DllImport("Fennodex.Common.dll")]
        public static extern void Int32List_Destroy(IntPtr list);


        [DllImport("Fennodex.WebRTC.dll")]
        public static extern int OtherDeviceList_GetSize(IntPtr list);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void OtherDeviceList_GetElementAt(IntPtr list, int index, out OtherDeviceCaptureDeviceDto value);

        [DllImport("Fennodex.WebRTC.dll")]
        public static extern void OtherDeviceList_Destroy(IntPtr list);

        /// <summary>
        /// The ANSI text is copied into a managed string before the native string is destroyed, so
        /// the returned value stays valid afterwards.
        /// </summary>
        public static string ConvertInteropString(IntPtr strHandle)
        {
            string s = Marshal.PtrToStringAnsi(strHandle);
            InteropString_Destroy(strHandle);

            return s;
        }

        /// <summary>
        /// Null element pointers are skipped, so the result can be shorter than the native size.
        /// For example, a size of 3 with a null second element yields two strings.
        /// </summary>
        public static List<string> ConvertStringList(IntPtr listHandle)
        {
            List<string> result = new List<string>();

            // A size of zero or below skips the loop, so the result is an empty list, and the
            // handle is still destroyed.
            int s = StringList_GetSize(listHandle);
            for (int i = 0; i < s; i++)
            {
                string str = Marshal.PtrToStringAnsi(StringList_GetElementAt(listHandle, i));
                if (str != null)
                {
                    result.Add(str);
                }
            }

            StringList_Destroy(listHandle);
            return result;
        }

        /// <summary>
        /// Same read-then-destroy order as ConvertStringList, without a null check because the
        /// elements are plain values. The UInt64, Int32 and device converters below repeat this
        /// order.
        /// </summary>
        public static List<Int64> ConvertInt64List(IntPtr listHandle)
        {
            List<Int64> result = new List<Int64>();

            int s = Int64List_GetSize(listHandle);
            for (int i = 0; i < s; i++)
            {
                Int64 element = Int64List_GetElementAt(listHandle, i);
                result.Add(element);
            }

            Int64List_Destroy(listHandle);
            return result;
        }

        public static List<UInt64> ConvertUInt64List(IntPtr listHandle)
        {
            List<UInt64> result = new List<UInt64>();

            int s = UInt64List_GetSize(listHandle);
            for (int i = 0; i < s; i++)
            {
                UInt64 element = UInt64List_GetElementAt(listHandle, i);
                result.Add(element);
            }

            UInt64List_Destroy(listHandle);
            return result;
        }

        public static List<int> ConvertInt32List(IntPtr listHandle)
        {
            List<int> result = new List<int>();

            int s = Int32List_GetSize(listHandle);
            for (int i = 0; i < s; i++)
            {
                int element = Int32List_GetElementAt(listHandle, i);
                result.Add(element);
            }

            Int32List_Destroy(listHandle);
            return result;
        }

        public static List<OtherDeviceCaptureDeviceDto> ConvertOtherDeviceList(IntPtr listHandle)
        {
            List<OtherDeviceCaptureDeviceDto> result = new List<OtherDeviceCaptureDeviceDto>();

            int s = OtherDeviceList_GetSize(listHandle);
            for (int i = 0; i < s; i++)
            {
                OtherDeviceCaptureDeviceDto element;
                // Each element is copied into the local struct through the out parameter. The list
                // therefore holds managed copies that outlive the destroyed native list.
                OtherDeviceList_GetElementAt(listHandle, i, out element);
                result.Add(element);
            }

            OtherDeviceList_Destroy(listHandle);
            return result;
        }
    }
}
