/*
 * HwndHost calls BuildWindowCore when it is placed under a parent window. That method creates a
 * Win32 child window sized from the constructor's values, keeps its handle, passes it to OnLoaded
 * and returns it to WPF. DestroyWindowCore later destroys that same handle through user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Hosts a plain child window of its own, created at the given size, for native code to
    /// render into through Handle.
    /// </summary>
    public class ControlHost : HwndHost
    {
        /// <summary>
        /// WS_CHILD makes the window a child of the parent handle WPF supplies, and WS_VISIBLE
        /// shows it without a separate ShowWindow call.
        /// </summary>
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        /// <summary>
        /// Passed as hMenu, which for a child window is its control id.
        /// </summary>
        private const int HOST_ID = 0x00000002;

        /// <summary>
        /// Raised with the child window's handle each time it is created.
        /// </summary>
        public Action<IntPtr> OnLoaded;

        private readonly int hostWidth;
        private readonly int hostHeight;
        private IntPtr hwndHost;

        public ControlHost(double width, double height)
        {
            // The cast truncates, so a width of 320.7 becomes 320 pixels.
            hostWidth = (int)width;
            hostHeight = (int)height;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // "static" is a predefined system class, so no window class has to be registered. The
            // window is placed at 0,0 in its parent.
            hwndHost = CreateWindowEx(0, "static", "",
                WS_CHILD | WS_VISIBLE,
                0, 0,
                hostWidth, hostHeight,
                hwndParent.Handle,
                (IntPtr)HOST_ID,
                IntPtr.Zero,
                IntPtr.Zero);

            // OnLoaded runs before WPF takes the handle, so a subscriber can start native
            // rendering into it at once.
            OnLoaded?.Invoke(hwndHost);
            return new HandleRef(this, hwndHost);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        [DllImport("user32.dll", EntryPoint = "CreateWindowEx", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int dwExStyle,
                                                    string lpszClassName,
                                                    string lpszWindowName,
                                                    int style,
                                                    int x, int y,
                                                    int width, int height,
                                                    IntPtr hwndParent,
                                                    IntPtr hMenu,
                                                    IntPtr hInst,
                                                    IntPtr pvParam);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow", CharSet = CharSet.Unicode)]
        private static extern bool DestroyWindow(IntPtr hwnd);
    }
}
