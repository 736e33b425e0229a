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
        public static readonly DependencyProperty ScaleToFitProperty = DependencyProperty.Register("ScaleToFit", typeof(bool), typeof(Fennodex.WPF.NativeStream.Controls.ReadonlyProperty));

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
        /// Holds the most recent StartDeviceCapture request made before the view was ready. Each
        /// new request replaces the previous one.
        /// </summary>
        private PendingDeviceInitialization pendingDeviceInitialization = null;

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

                        // Replays the request saved by StartDeviceCapture while the view was not
                        // yet loaded.
                        if (pendingDeviceInitialization != null)
                        {
                            StartDeviceCapture(pendingDeviceInitialization.selectionType, pendingDeviceInitialization.videoDeviceId, pendingDeviceInitialization.audioDeviceId, pendingDeviceInitialization.targetFPS, pendingDeviceInitialization.targetBitRate, pendingDeviceInitialization.pixelFormat, pendingDeviceInitialization.colorSpace, pendingDeviceInitialization.quality, pendingDeviceInitialization.audioChannelLayout, pendingDeviceInitialization.audioMeterStatusCallback, pendingDeviceInitialization.metadataCallback);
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

        private class PendingDeviceInitialization
        {
            public LiveRoomInterface.DeviceSelectionType selectionType { get; set; }

            public int videoDeviceId { get; set; }
            public int audioDeviceId { get; set; }
            public double targetFPS { get; set; }
            public int targetBitRate { get; set; }
            public LiveRoomInterface.StreamPixelFormat pixelFormat { get; set; }
            public VideoColorCodePoints colorSpace { get; set; }
            public LiveRoomInterface.StreamVideoQuality quality { get; set; }
            public LiveRoomInterface.StreamAudioChannelLayout audioChannelLayout { get; set; }
            public LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback { get; set; }
            public LiveRoomInterface.DeviceMetadataUpdatedCallbackInterop metadataCallback { get; set; }
        }

        /// <summary>
        /// Starts capturing at once only when a native view exists and its host has loaded.
        /// Otherwise it stores the arguments for the OnLoaded handler.
        /// </summary>
        public void StartDeviceCapture(LiveRoomInterface.DeviceSelectionType selectionType, int videoCaptureId, int audioCaptureId, double targetFPS, int targetBitRate, LiveRoomInterface.StreamPixelFormat pixelFormat, VideoColorCodePoints colorSpace, LiveRoomInterface.StreamVideoQuality quality, LiveRoomInterface.StreamAudioChannelLayout audioChannelLayout, LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback, LiveRoomInterface.DeviceMetadataUpdatedCallbackInterop metadataCallback)
        {
            if (viewId >= 0 && isLoaded)
            {
                if (LiveRoomInterface.LiveRoom_StartVideoViewDeviceCapture(viewId, selectionType, videoCaptureId, audioCaptureId, targetFPS, targetBitRate, pixelFormat, colorSpace, quality, audioChannelLayout, audioMeterStatusCallback))
                {
                    // For example, viewId 3 gives "video_view_3_device". The metadata observer is
                    // registered and later removed under this name.
                    streamId = string.Format("video_view_{0}_device", viewId);
                    LiveRoomInterface.LiveRoom_StartStreamDeviceMetadataObserver(streamId, metadataCallback);
                }
                else
                {
                    // Raised with null sender and null args. Handlers must not rely on either.
                    CaptureFailed?.Invoke(null, null);
                }
            }
            else
            {
                pendingDeviceInitialization = new PendingDeviceInitialization
                {
                    selectionType = selectionType,
                    videoDeviceId = videoCaptureId,
                    audioDeviceId = audioCaptureId,
                    targetFPS = targetFPS,
                    targetBitRate = targetBitRate,
                    pixelFormat = pixelFormat,
                    colorSpace = colorSpace,
                    quality = quality,
                    audioChannelLayout = audioChannelLayout,
                    audioMeterStatusCallback = audioMeterStatusCallback,
                    metadataCallback = metadataCallback
                };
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
                LiveRoomInterface.LiveRoom_StopStreamMetadataObserver(streamId);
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
            if (viewId <= 0)
            {
                InitControlHost();
            }
        }

        /// <summary>
        /// Visible: rebuilds the host. Hidden: stops the capture and drops the host, so later
        /// StartDeviceCapture calls are queued until the next OnLoaded.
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
