/*
 * Embeds a native video view in a WPF Border and starts local camera capture in it once the host
 * window has loaded. Initialize installs a ControlHostQt whose window is built by BuildWindowCore,
 * which creates the view and records its id. When the host reports that it has loaded,
 * OnHostLoaded lets the caller configure devices, measures the host, waits DelayCaptureMilis and
 * then starts capture on the dispatcher. It sets visibility and CamRunning before passing the view
 * id to OnLoaded. RefreshVideo restarts capture with the current device and size, and
 * ShutdownVideo stops capture and releases the view.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Fennodex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using System.Windows.Media;

namespace Fennodex.WPF.PreRoom
{
    public class LobbyVideoManager
    {   
        public LobbyVideoManager(DispatcherObject parent) {
            this.parent = parent;
        }

        /// <summary>
        /// Called with the native view id after the first capture attempt has finished.
        /// </summary>
        public delegate void OnLoadedCallback(int videoViewId);
        public OnLoadedCallback OnLoaded;

        /// <summary>
        /// Called on the dispatcher before the first capture starts, so any device selection made
        /// there is used by that capture.
        /// </summary>
        public delegate void OnConfigureDevicesCallback();
        public OnConfigureDevicesCallback OnConfigureDevices;

        /// <summary>
        /// Stays -1 until BuildWindowCore creates the view; RefreshVideo does nothing while it is
        /// negative.
        /// </summary>
        private int videoViewId = -1;

        public bool CamRunning { get; set; }

        private DispatcherObject parent;
        private Border controlHostWrapper;

        const ulong DefaultCameraIndex = 0;
        const int DefaultFPS = 30; /* arbitrary */
        /// <summary>
        /// Milliseconds to wait after the host loads before starting capture; 0 skips the wait.
        /// </summary>
        public int DelayCaptureMilis = 0;

        /// <summary>
        /// Window factory for ControlHostQt: it creates the native view under the host's window
        /// handle and returns the view's own handle for hosting.
        /// </summary>
        private IntPtr BuildWindowCore(HandleRef hwndParent) {
            videoViewId = LiveRoomInterface.LiveRoom_VideoViewInit(hwndParent.Handle, false);
            return LiveRoomInterface.LiveRoom_VideoViewGetNativeView(videoViewId);
        }

        public void Initialize(Border controlHostElement) {
            controlHostWrapper = controlHostElement;

            ControlHostQt host = new ControlHostQt(BuildWindowCore);
            host.OnLoaded = OnHostLoaded;
            controlHostWrapper.Child = host;

            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        public void OnHostLoaded(IntPtr handle) {
            /* This needs to happen so our new WebRTC capture takes effect on our device manager object. */
            parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                if (OnConfigureDevices != null) {
                    OnConfigureDevices();
                }

                // The host is measured in pixels once, before the delay, and that size is used for
                // the capture.
                Size v = Fennodex.UI.App.GetElementPixelSize(controlHostWrapper);
                int width = (int)v.Width;
                int height = (int)v.Height;

                // The continuation runs on a thread-pool thread, so the capture start is posted
                // back to the dispatcher.
                Task.Delay(DelayCaptureMilis).ContinueWith(delegate (Task _t) {
                    parent.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {

                        int videoCaptureIndex = WebRTC.WebRTC_GetVideoCaptureIndex();
                        bool ret = LiveRoomInterface.LiveRoom_VideoViewStartCapture(videoViewId, videoCaptureIndex, width, height, DefaultFPS);
                        if (!ret) {
                            controlHostWrapper.Visibility = Visibility.Hidden;
                            // A failed start with capture index -1, the None selection, still
                            // leaves CamRunning true. Any other failure leaves it false.
                            CamRunning = (videoCaptureIndex == -1);
                        } else {
                            controlHostWrapper.Visibility = Visibility.Visible;
                            CamRunning = true;
                        }

                        if (OnLoaded != null) {
                            OnLoaded(videoViewId);
                        }
                    }));
                });
            }));
        }

        /// <summary>
        /// Stops and restarts capture with the current native camera and host size. Unlike the
        /// first start, any failure here sets CamRunning to false.
        /// </summary>
        public void RefreshVideo() {
            if(videoViewId < 0 || controlHostWrapper == null) {
                return;
            }

            Size v = Fennodex.UI.App.GetElementPixelSize(controlHostWrapper);
            int width = (int)v.Width;
            int height = (int)v.Height;
            int videoCaptureIndex = WebRTC.WebRTC_GetVideoCaptureIndex();

            LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(videoViewId);
            CamRunning = LiveRoomInterface.LiveRoom_VideoViewStartCapture(videoViewId, videoCaptureIndex, width, height, DefaultFPS);
            if (!CamRunning)
                controlHostWrapper.Visibility = Visibility.Hidden;
            else
                controlHostWrapper.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Detaches the rendering handler, then stops capture before quitting the view.
        /// </summary>
        public void ShutdownVideo() {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(videoViewId);
            LiveRoomInterface.LiveRoom_VideoViewQuit(videoViewId);
        }

        private static readonly Action EmptyDelegate = delegate () { };
        private void CompositionTarget_Rendering(object sender, EventArgs e) {
        }
    }
}
