using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Hosts a window that native code creates: the function given to the constructor builds it
    /// under the parent handle and returns its handle.
    /// </summary>
    public class ControlHostQt : HwndHost
    {
        /// <summary>
        /// Raised with the hosted window's handle each time it is created.
        /// </summary>
        public Action<IntPtr> OnLoaded;

        /// <summary>
        /// Handle of the window most recently created.
        /// </summary>
        public IntPtr hwndHost;

        private readonly Func<HandleRef, IntPtr> buildWindowCore;

        public ControlHostQt(Func<HandleRef, IntPtr> buildWindowCore)
        {
            this.buildWindowCore = buildWindowCore;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            hwndHost = buildWindowCore(hwndParent);
            OnLoaded?.Invoke(hwndHost);
            return new HandleRef(this, hwndHost);
        }

        /// <summary>
        /// The window belongs to the native view that created it, which destroys it when the view
        /// quits.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
        }
    }
}
