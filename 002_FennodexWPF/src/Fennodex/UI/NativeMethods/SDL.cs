using System;
using System.Runtime.InteropServices;

namespace Fennodex.UI.NativeMethods
{
    /// <summary>
    /// P/Invoke entry points of the SDL views: input forwarding, the detached thumbnails window
    /// and recording playback, in Fennodex.LiveRoom.dll, which renders the SDL live room
    /// (SdlToggleCallback, SdlConnectedToRoomCallback) beside the LiveRoom_ thumbnails window calls.
    /// </summary>
    public static class SDL
    {
        /// <summary>
        /// The SDL view an event is meant for.
        /// </summary>
        public enum EventTarget
        {
            LiveRoomView,
            VideoView,
            ThumbnailsView
        }

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_UpdateWindowScale(EventTarget target, float scale);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushWindowMovedEvent(EventTarget target, int top, int left);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushMouseButtonDownEvent(EventTarget target);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushMouseButtonUpEvent(EventTarget target);

        /// <summary>
        /// x and y are normalised to the view size; -1, -1 means the pointer left the view.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushMouseMoveEvent(EventTarget target, float x, float y);

        /// <summary>
        /// key is a native ANSI string the caller allocates (Marshal.StringToHGlobalAnsi).
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushKeyDownEvent(EventTarget target, IntPtr key);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushKeyUpEvent(EventTarget target, IntPtr key);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_PushScrollWheelEvent(EventTarget target, int x, int y);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLInterface_InitThumbnailsWindow(IntPtr nativeWindow, int width, int height);

        /// <summary>
        /// The callbacks are kept by native code, so their delegates must stay referenced while
        /// the view lives.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_RecordingViewInit(IntPtr nativeWindow, int width, int height, LiveRoomInterface.RecordingsCallbacks callbacks);

        /// <summary>
        /// Returns the connection index for SDLinterface_DisconnectFromRecording. The state
        /// callback must stay referenced until then.
        /// </summary>
        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern int SDLinterface_ConnectToRecording(string url, string recordingId, string name, double durationMs, LiveRoomInterface.RecordingConnectionStateCallback callback);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_DisconnectFromRecording(int connectionIndex);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_RecordingViewSetTimeOffset(int offsetMs);

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDLinterface_VideoRoomQuit();

        [DllImport("Fennodex.LiveRoom.dll")]
        public static extern void SDL_WPFVideoRoomCheckInputAndRender();
    }
}
