/*
 * Pairs a native screenshare resolution value with a display message; ToString returns the
 * message, so bound lists show text while the selected item carries the value.
 */
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.LiveRoom
{
    public class VideoResolution
    {
        public LiveRoomInterface.ScreenshareResolution Value;
        public string Message;

        public VideoResolution(LiveRoomInterface.ScreenshareResolution value, string message)
        {
            Value     = value;
            Message   = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
