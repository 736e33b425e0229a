/*
 * Runs a live camera preview inside a WPF Border by hosting a native video view. Initialize stores
 * the starting devices and places a ControlHostQt, whose native window comes from BuildWindowCore.
 * Once the host reports it is loaded, capture starts after DelayCaptureMilis on the parent's
 * dispatcher, and OnLoaded receives the view id. RefreshVideo restarts capture on the devices
 * assigned to the view's stream id when the camera is not running, and ShutdownVideo stops capture
 * and closes the view. The border is hidden whenever capture fails to start.
 */
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fennodex.WPF.PreRoom
{
    public class LobbyVideoManager
    {
        private const ulong DefaultCameraIndex = 0;
        private const int DefaultFPS = 30;

        private DispatcherObject parent;
        private Border controlHostWrapper;
        /// <summary>
        /// Stays -1 until the native view is built; RefreshVideo does nothing while it is negative.
        /// </summary>
        private int videoViewId = -1;
        private int initialCameraIdx = -1;
        private int initialMicrophoneIdx = -1;

        private LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback = null;

        public delegate void OnLoadedCallback(int videoViewId);
        public OnLoadedCallback OnLoaded;

        public delegate void OnConfigureDevicesCallback();
        public OnConfigureDevicesCallback OnConfigureDevices;

        /// <summary>
        /// Read when the host finishes loading, so it must be set before then to take effect.
        /// </summary>
        public int DelayCaptureMilis = 0;

        public LobbyVideoManager(DispatcherObject parent)
        {
            this.parent = parent;
        }

        public bool CamRunning { get; set; } = false;

        private IntPtr BuildWindowCore(HandleRef hwndParent)
        {
            // Creates the native video view under the host's parent window and returns its native
            // view handle for the host to embed.
            videoViewId = LiveRoomInterface.LiveRoom_VideoViewInit(hwndParent.Handle, false);
            return LiveRoomInterface.LiveRoom_VideoViewGetNativeView(videoViewId);
        }

        public void Initialize(Border controlHostElement, int initialCamIdx, int initialMicIdx, LiveRoomInterface.AudioMeterStatusCallback audioMeterCallback)
        {
            initialCameraIdx = initialCamIdx;
            initialMicrophoneIdx = initialMicIdx;

            controlHostWrapper = controlHostElement;

            var controlHost = new ControlHostQt(BuildWindowCore);

            controlHost.OnLoaded = OnHostLoaded;
            controlHostWrapper.Child = controlHost;
            // Subscribed here and removed in ShutdownVideo; the handler itself does nothing.
            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
            audioMeterStatusCallback = audioMeterCallback;
        }

        /// <summary>
        /// Returns the Stream ID of the LiveRoom Stream being used in this ControlHost.
        /// Could be used to identify the source of events (such as the Audio Meter update) and attribute these to the correct UI element.
        /// </summary>
        public String GetStreamID()
        {
            // For view id 3 this yields "video_view_3_device"; RefreshVideo uses it to look up the
            // view's current devices.
            return String.Format("video_view_{0}_device", videoViewId);
        }

        private static readonly Action EmptyDelegate = delegate { };

        public void OnHostLoaded(IntPtr handle)
        {
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate {

                if (OnConfigureDevices != null) OnConfigureDevices.Invoke();
                var size = App.GetElementPixelSize(controlHostWrapper);
                var width = (int)size.Width;
                var height = (int)size.Height;

                var cameraIndex = initialCameraIdx;
                var micIndex = initialMicrophoneIdx;

                // Any capture already running on the view is stopped before the new one is set up.
                LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(videoViewId);

                var colorSpace = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886);
                // Quality and default bitrate come from the host's size in pixels.
                var quality = LiveRoomInterface.GetQualityFromWidthAndHeight(width, height);
                int bitRate = LiveRoomInterface.GetDefaultBitRate(quality);

                // The delayed continuation may run off the UI thread, so starting capture is sent
                // back to the dispatcher; with the default 0 it still runs asynchronously.
                Task.Delay(DelayCaptureMilis).ContinueWith((_t) =>
                {
                    parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                    {
                        // This start uses mono audio and passes the meter callback, while
                        // RefreshVideo sets stereo capture without one.
                        CamRunning = LiveRoomInterface.LiveRoom_StartVideoViewDeviceCapture(videoViewId, LiveRoomInterface.DeviceSelectionType.MainStream, cameraIndex, micIndex, DefaultFPS, bitRate,
                        LiveRoomInterface.StreamPixelFormat.YUV420P8, colorSpace, quality, LiveRoomInterface.StreamAudioChannelLayout.LayoutMono, audioMeterStatusCallback);
                        controlHostWrapper.Visibility = !CamRunning ? Visibility.Hidden : Visibility.Visible;

                        // Invoked whether or not capture started.
                        if (OnLoaded != null) OnLoaded.Invoke(videoViewId);
                    });
                });

            });
        }

        public void RefreshVideo()
        {

            if (videoViewId < 0 || controlHostWrapper == null) return;

            // A running camera is left alone, so this only restarts capture after a failed or
            // stopped start.
            if (CamRunning) return;

            var size = App.GetElementPixelSize(controlHostWrapper);
            var width = (int)size.Width;
            var height = (int)size.Height;

            var streamID = GetStreamID();

            // Devices come from the stream id built from the view id, not from the initial
            // indexes.
            var cameraIndex = LiveRoomInterface.LiveRoom_GetDeviceCaptureCameraIndex(streamID);
            var micIndex = LiveRoomInterface.LiveRoom_GetDeviceCaptureMicIndex(streamID);

            LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(videoViewId);

            var colorSpace = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886);
            var quality = LiveRoomInterface.GetQualityFromWidthAndHeight(width, height);
            int bitRate = LiveRoomInterface.GetDefaultBitRate(quality);

            CamRunning = LiveRoomInterface.LiveRoom_SetVideoViewDeviceCapture(videoViewId, cameraIndex, micIndex, DefaultFPS, bitRate,
                LiveRoomInterface.StreamPixelFormat.YUV420P8, colorSpace, quality, LiveRoomInterface.StreamAudioChannelLayout.LayoutStereo);

            controlHostWrapper.Visibility = !CamRunning ? Visibility.Hidden : Visibility.Visible; 
        }

        public void ShutdownVideo()
        {
            // CompositionTarget.Rendering is a static event, so unsubscribing stops it from
            // keeping this manager referenced.
            System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
            LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(videoViewId);
            LiveRoomInterface.LiveRoom_VideoViewQuit(videoViewId);
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
        }
    }
}
