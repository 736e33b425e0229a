/*
 * Formats a message in managed code and forwards it with a severity level to a native logging
 * function. The four level-named methods only fix the level and delegate to Log.
 */
using System;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    public static class Logger
    {
        public enum LogLevel
        {
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4,
            Nolog = 5
        }

        /// <summary>
        /// The finished text crosses as an ANSI C string, and the LogLevel numbers must match the
        /// levels the native side expects.
        /// </summary>
        [DllImport("FennodexCore.dll")]
        private static extern void LOG(LogLevel level, [MarshalAs(UnmanagedType.LPStr)] string format);

        public static void Log(LogLevel level, string format, params object[] args)
        {
            string finalFormat;

            // A bad format never throws out of Log. Info("{x}") raises FormatException, which is
            // caught and replaced by a message quoting the raw format string, so an entry is still
            // written.
            try
            {
                finalFormat = String.Format(format, args);
            }
            catch (Exception)
            {
                finalFormat = "Formatting error during logging.  Original format string: " + format;
            }

            LOG(level, finalFormat);
        }

        public static void Debug(string format, params object[] args)
        {
            Log(LogLevel.Debug, format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Log(LogLevel.Info, format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Log(LogLevel.Warn, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Log(LogLevel.Error, format, args);
        }
    }
}
