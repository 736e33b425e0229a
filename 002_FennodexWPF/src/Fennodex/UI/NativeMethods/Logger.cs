/*
 * Formats each message in managed code and hands the finished string with its level to the native
 * LOG function; Debug, Info, Warn and Error only fix the level.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    public static class Logger
    {
        /// <summary>
        /// Only the already formatted message crosses into native code, marshalled as an ANSI C
        /// string.
        /// </summary>
        [DllImport("Fennodex.Logger.dll")]
        static extern void LOG(LogLevel level,
            [MarshalAs(UnmanagedType.LPStr)]String format);

        public enum LogLevel
        {
            /// <summary>
            /// Numbering starts at 1, so Info is 2, Warn 3, Error 4 and Nolog 5.
            /// </summary>
            Debug = 1,
            Info,
            Warn,
            Error,
            Nolog
        }

        public static void Log(LogLevel level, String format, params object[] args)
        {
            String message;

            try
            {
                // A placeholder without a matching argument, such as "{1}" with one argument,
                // throws and falls into the catch below.
                message = String.Format(format, args);
            }
            catch (Exception)
            {
                // Avoid throwing an exception from this method to avoid the possibility of an infinite
                // recursion loop (if this method gets called in the process of exception handling).
                message = "Formatting error during logging.  Original format string: " + format;
            }

            LOG(level, message);
        }

        public static void Debug(String format, params object[] args)
        {
            Log(LogLevel.Debug, format, args);
        }

        public static void Info(String format, params object[] args)
        {
            Log(LogLevel.Info, format, args);
        }

        public static void Warn(String format, params object[] args)
        {
            Log(LogLevel.Warn, format, args);
        }

        public static void Error(String format, params object[] args)
        {
            Log(LogLevel.Error, format, args);
        }
    }
}
