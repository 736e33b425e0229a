/*
 * Declares the native diagnostics calls. The host name is marshalled as an ANSI C string. Init and
 * Quit return an int status to the caller, while the app-launched and app-closed notifications
 * return nothing.
 */
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// P/Invoke entry points into Fennodex.Diagnostics.dll.
    /// </summary>
    public static class CSD
    {
        [DllImport("Fennodex.Diagnostics.dll", EntryPoint = "Diagnostics_Init")]
        public static extern int Diagnostics_Init([MarshalAs(UnmanagedType.LPStr)] string hostname);

        [DllImport("Fennodex.Diagnostics.dll", EntryPoint = "Diagnostics_Quit")]
        public static extern int Diagnostics_Quit();

        [DllImport("Fennodex.Diagnostics.dll", EntryPoint = "Diagnostics_AppLaunched")]
        public static extern void Diagnostics_AppLaunched();

        [DllImport("Fennodex.Diagnostics.dll", EntryPoint = "Diagnostics_AppClosed")]
        public static extern void Diagnostics_AppClosed();
    }
}
