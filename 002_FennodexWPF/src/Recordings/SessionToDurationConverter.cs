/*
 * Formats a session's length as text for binding. Convert parses the session's StartedAt and
 * StoppedAt strings and takes their difference only when both are present. It writes that
 * difference as zero-padded hours, minutes and seconds, followed by the start date when a start
 * time is known. Any failure is logged and yields an empty string; ConvertBack returns null.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Windows.Data;

namespace Fennodex.WPF.Recordings
{
    [ValueConversion(typeof(ManagedSessionData), typeof(string))]
    public class SessionToDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var managedSessionData = (ManagedSessionData)value;
                // Midnight of year 1 is the fallback when a time string is empty; DateTime.Parse
                // reads the text using the current culture.
                var dt1 = new DateTime(1, 1, 1, 0, 0, 0);

                if(managedSessionData.StartedAt != "")
                {
                    dt1 = DateTime.Parse(managedSessionData.StartedAt);
                }

                var dt2 = new DateTime(1, 1, 1, 0, 0, 0);
                if (managedSessionData.StoppedAt != "")
                {
                    dt2 = DateTime.Parse(managedSessionData.StoppedAt);
                }

                // Stays zero unless both times are set, so a session with no stop time shows
                // 00:00:00.
                TimeSpan difference = new TimeSpan();
                if (managedSessionData.StartedAt != "" && managedSessionData.StoppedAt != "")
                {
                    difference = dt2.Subtract(dt1);
                }

                if(managedSessionData.StartedAt != "")
                {
                    // Only the Hours component is shown, and it wraps at 24: a session of 25 h 30
                    // min prints as 01:30:00. The start date follows in MMM d, yyyy form.
                    return String.Format("{0}:{1}:{2} | {3}", difference.Hours.ToString("D2"), difference.Minutes.ToString("D2"), difference.Seconds.ToString("D2"), dt1.ToString("MMM d, yyyy"));
                }

                return String.Format("{0}:{1}:{2}", difference.Hours.ToString("D2"), difference.Minutes.ToString("D2"), difference.Seconds.ToString("D2"));
            }
            catch(Exception e)
            {
                Logger.Error("Error while loading recording date: " + e.ToString());
                return "";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
