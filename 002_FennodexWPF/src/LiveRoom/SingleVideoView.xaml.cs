using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for SingleVideoView.xaml
    /// </summary>
    public partial class SingleVideoView : UserControl
    {
        /// <summary>
        /// Reads and writes go through GetValue/SetValue; the value is passed to the native view
        /// only when BuildWindowCore runs, so later changes do not reach an existing view.
        /// </summary>
        public static readonly DependencyProperty ScaleToFitProperty = DependencyProperty.Register("ScaleToFit", typeof(bool), typeof(SingleVideoView));

        private ControlHostQt host = null;
        /// <summary>
        /// Guards host creation against the host's OnLoaded handling, which takes the same mutex
        /// before touching view state.
        /// </summary>
        private readonly System.Threading.Mutex hostHandleMutex = new System.Threading.Mutex();
        /// <summary>
        /// -1 means no native view exists. BuildWindowCore sets it, and Unloaded or hiding resets
        /// it.
        /// </summary>
        private int viewId = -1;
        private bool isLoaded = false;
        /// <summary>
        /// Empty while nothing is capturing. IsCapturing and StopCapture depend on this, so it is
        /// set only after a capture has actually started.
        /// </summary>
        private string streamId = "";

        /// <summary>
        /// Holds the most recent capture request (of any kind) made before the view was ready.
        /// Each new request replaces the previous one.
        /// </summary>
        private Action pendingCapture = null;

        public EventHandler CaptureFailed;

        public SingleVideoView()
        {
            InitializeComponent();
        }

        private void SingleVideoView_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitControlHost();
            System.Windows.Media.CompositionTarget.Rendering += OnRender;
        }

        public bool ScaleToFit
        {
            get { return (bool)GetValue(ScaleToFitProperty); }
            set { SetValue(ScaleToFitProperty, value); }
        }

        /// <summary>
        /// Creates the native video view as a child of the host window and returns its window
        /// handle. The id stored here is used by every later native call on this view.
        /// </summary>
        private IntPtr BuildWindowCore(HandleRef hwndParent)
        {
            viewId = LiveRoomInterface.LiveRoom_VideoViewInit(hwndParent.Handle, ScaleToFit);
            return LiveRoomInterface.LiveRoom_VideoViewGetNativeView(viewId);

        }

        /// <summary>
        /// Builds a new native host only when the element has a nonzero pixel size. Otherwise Child
        /// is reassigned to the current host, which may be null.
        /// </summary>
        private void InitControlHost()
        {
            hostHandleMutex.WaitOne();

            Size controlHostSize = Fennodex.UI.App.GetElementPixelSize(ControlHostElement);
            if (controlHostSize.Width > 0 && controlHostSize.Height > 0)
            {
                // A host built earlier is released with its native view before it is replaced.
                if (viewId >= 0)
                {
                    StopCapture();
                    LiveRoomInterface.LiveRoom_VideoViewQuit(viewId);
                    viewId = -1;
                }
                host?.Dispose();
                host = new ControlHostQt(BuildWindowCore);
                // The native view becomes usable only after this event. Queued captures are
                // replayed here, not at construction.
                host.OnLoaded += (IntPtr handle) =>
                {
                    hostHandleMutex.WaitOne();
                    // Moves the work to the UI thread at Render priority because it touches view
                    // state and the dispatcher-bound control.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                    {
                        if (host.hwndHost != handle) //the same handle was not recovered we need to wait until the next OnLoaded event
                        {
                            hostHandleMutex.ReleaseMutex();
                            return;
                        }

                        isLoaded = true;

                        // Stops any capture left from an earlier host before starting again on the
                        // new one.
                        if (viewId >= 0)
                        {
                            StopCapture();
                        }

                        EnableAudioCapture();

                        // Replays the request saved by a Start*Capture call while the view was not
                        // yet loaded.
                        if (pendingCapture != null)
                        {
                            pendingCapture();
                        }

                        hostHandleMutex.ReleaseMutex();
                    }));
                };
            }
            hostHandleMutex.ReleaseMutex();

            ControlHostElement.Child = host;
        }

        private void OnRender(object sender, EventArgs e)
        {
        }


        public void EnableAudioCapture()
        {
        }

        /// <summary>
        /// Starts capturing at once only when a native view exists and its host has loaded.
        /// Otherwise it stores the request for the OnLoaded handler.
        /// </summary>
        public void StartOtherDeviceCapture(LiveRoomInterface.DeviceSelectionType selectionType, int videoCaptureId, int audioCaptureId, double targetFPS, int targetBitRate, LiveRoomInterface.NativeStreamPixelFormat pixelFormat, ColorSpacePrimitives colorSpace, int quality, LiveRoomInterface.NativeStreamAudioChannelLayout audioChannelLayout, LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback, LiveRoomInterface.OtherDeviceMetadataUpdatedCallbackInterop metadataCallback)
        {
            if (viewId >= 0 && isLoaded)
            {
                if (LiveRoomInterface.LiveRoom_VideoViewStartOtherDeviceCapture(viewId, selectionType, videoCaptureId, audioCaptureId, targetFPS, targetBitRate, pixelFormat, colorSpace, quality, audioChannelLayout, audioMeterStatusCallback, out IntPtr sourceIdHandle))
                {
                    // The metadata observer is registered and later removed under the source id
                    // the native capture returns.
                    streamId = InteropHelpers.ConvertInteropString(sourceIdHandle);
                    LiveRoomInterface.LiveRoom_StartNativeStreamOtherDeviceMetadataObserver(streamId, metadataCallback);
                }
                else
                {
                    // Raised with null sender and null args. Handlers must not rely on either.
                    CaptureFailed?.Invoke(null, null);
                }
            }
            else
            {
                pendingCapture = () => StartOtherDeviceCapture(selectionType, videoCaptureId, audioCaptureId, targetFPS, targetBitRate, pixelFormat, colorSpace, quality, audioChannelLayout, audioMeterStatusCallback, metadataCallback);
            }
        }

        /// <summary>
        /// A null configuration starts nothing. Queued like StartOtherDeviceCapture.
        /// </summary>
        public void StartDeckLinkCapture(Configuration.NativeStreamDeckLinkConfiguration config, LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback, LiveRoomInterface.DeckLinkMetadataUpdatedCallbackInterop metadataCallback)
        {
            if (config == null)
            {
                return;
            }

            if (viewId >= 0 && isLoaded)
            {
                if (LiveRoomInterface.LiveRoom_VideoViewStartDeckLinkCapture(viewId, config.DeviceId, config.BitRate, config.ConnectionType, config.DisplayMode, config.PixelFormat, config.ColorSpace, config.AllowApproximateGamma, config.EnablePixelWeaveScaling, config.AudioChannelLayout, audioMeterStatusCallback, out IntPtr sourceIdHandle))
                {
                    streamId = InteropHelpers.ConvertInteropString(sourceIdHandle);
                    LiveRoomInterface.LiveRoom_StartNativeStreamDeckLinkMetadataObserver(streamId, metadataCallback);
                }
                else
                {
                    CaptureFailed?.Invoke(null, null);
                }
            }
            else
            {
                pendingCapture = () => StartDeckLinkCapture(config, audioMeterStatusCallback, metadataCallback);
            }
        }

        /// <summary>
        /// The preview takes the source's own frame rate (0, the selector's default) at the
        /// selector's default resolution and that resolution's bit rate, in bps like the other
        /// previews. The native call returns no source id, so the observer is named after the
        /// view, for example "video_view_3_device".
        /// Queued like StartOtherDeviceCapture.
        /// </summary>
        public void StartNDICapture(string sourceName, LiveRoomInterface.NDISourceBandwidth bandwidth, LiveRoomInterface.NDIPixelFormat colorFormat, ColorSpaceRange colorSpaceRange, LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback, LiveRoomInterface.NDIMetadataUpdatedCallbackInterop metadataCallback)
        {
            if (viewId >= 0 && isLoaded)
            {
                int resolution = NativeStreamNDISelectorContext.AvailableResolutions[2].Value;
                if (LiveRoomInterface.LiveRoom_VideoViewStartNDICapture(viewId, sourceName, 0.0, resolution, NativeStreamSelectorUtils.GetBitRateForQuality(resolution) * 1000, bandwidth, colorFormat, colorSpaceRange, audioMeterStatusCallback))
                {
                    streamId = string.Format("video_view_{0}_device", viewId);
                    LiveRoomInterface.LiveRoom_StartNativeStreamNDIMetadataObserver(streamId, metadataCallback);
                }
                else
                {
                    CaptureFailed?.Invoke(null, null);
                }
            }
            else
            {
                pendingCapture = () => StartNDICapture(sourceName, bandwidth, colorFormat, colorSpaceRange, audioMeterStatusCallback, metadataCallback);
            }
        }

        /// <summary>
        /// Clears streamId even when no observer was registered, so IsCapturing returns false
        /// afterwards.
        /// </summary>
        public void StopCapture()
        {
            LiveRoomInterface.LiveRoom_VideoViewStopCurrentCapture(viewId);

            if (!string.IsNullOrEmpty(streamId))
            {
                LiveRoomInterface.LiveRoom_StopNativeStreamMetadataObserver(streamId);
            }
            streamId = string.Empty;
        }

        public bool IsCapturing()
        {
            return !string.IsNullOrEmpty(streamId);
        }

        /// <summary>
        /// Stops the capture before quitting the native view, then marks the view as gone.
        /// </summary>
        private void SingleVideoView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            StopCapture();
            LiveRoomInterface.LiveRoom_VideoViewQuit(viewId);
            viewId = -1;
        }

        /// <summary>
        /// Retries host creation after a resize, because InitControlHost does nothing while the
        /// element has zero size.
        /// </summary>
        private void ControlHostElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (viewId < 0)
            {
                InitControlHost();
            }
        }

        /// <summary>
        /// Visible: rebuilds the host. Hidden: stops the capture, quits the native view and drops the
        /// host, so later Start*Capture calls are queued until the next OnLoaded.
        /// </summary>
        private void SingleVideoView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                InitControlHost();
            }
            else
            {
                StopCapture();
                if (isLoaded)
                {
                    LiveRoomInterface.LiveRoom_VideoViewQuit(viewId);
                    host.Dispose();
                    host = null;
                    isLoaded = false;
                    viewId = -1;
                }
            }

            this.InvalidateVisual();
            this.UpdateLayout();
        }

        public int GetVideoViewId()
        {
            return viewId;
        }
    }
}
