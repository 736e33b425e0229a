/*
 * Converts between managed strings and zero-terminated UTF-8 buffers in unmanaged memory. The
 * allocating direction returns HGlobal memory that the caller owns. UTF8String wraps one such
 * allocation and frees it on Dispose, or otherwise in its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Fennodex.UI.NativeMethods
{
    public static class MarshallingHelper
    {
        public static string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            Int32 len = 0;
            while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;
            byte[] buffer = new byte[len];
            Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }

        public static IntPtr NativeUtf8FromString(string managedString)
        {
            if (managedString != null)
            {
                int len = Encoding.UTF8.GetByteCount(managedString);
                // The extra byte stays zero from array initialisation and becomes the terminator:
                // "é" needs 2 bytes, so 3 are allocated. Null input recurses with the empty
                // string, which yields a one-byte buffer holding only the terminator.
                byte[] buffer = new byte[len + 1];
                Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
                // Memory from AllocHGlobal must be released with Marshal.FreeHGlobal.
                IntPtr nativeUtf8 = Marshal.AllocHGlobal(buffer.Length);
                Marshal.Copy(buffer, 0, nativeUtf8, buffer.Length);
                return nativeUtf8;
            }
            else
                return NativeUtf8FromString(String.Empty);
        }

        public class UTF8String : IDisposable
        {
            public IntPtr Data { get; private set; }

            public UTF8String(string source)
            {
                Data = NativeUtf8FromString(source);
            }

            public void Dispose()
            {
                Marshal.FreeHGlobal(Data);
                // Zeroing Data means a later call, such as the finalizer after an explicit
                // Dispose, passes IntPtr.Zero to FreeHGlobal, which does nothing.
                Data = IntPtr.Zero;
            }

            ~UTF8String()
            {
                Dispose();
            }
        }
    }
}
