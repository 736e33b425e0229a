/*
 * Shows a small popup window that compares a live video stream's properties with what is actually
 * being displayed, colouring each pair as matching or differing. Only one popup exists at a time,
 * through the static ShowPopup and ClosePopup. The constructor subscribes to native per-stream
 * metadata and ties the popup to the main window's close, move and resize events. Each metadata
 * callback is marshalled onto the dispatcher, which refreshes the text and colours. The primaries
 * overlap is measured by native code and recomputed only when the stream's primaries change or the
 * popup moves to another monitor.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace Fennodex.WPF.LiveRoom
{
    public partial class MetadataPanel : Window
    {
        /// <summary>
        /// Held in a field so the delegate handed to native code stays reachable, and is not
        /// garbage-collected, for as long as the subscription lasts.
        /// </summary>
        private LiveRoomInterface.VideoFrameDisplayMetadataCallback _videoFrameDisplayMetadataCallback;

        public static readonly DependencyProperty StreamIdProperty =
            DependencyProperty.Register("StreamId", typeof(string), typeof(MetadataPanel));

        public static readonly DependencyProperty CurrentMetadataProperty =
            DependencyProperty.Register("CurrentMetadata", typeof(LiveRoomInterface.VideoFrameDisplayMetadata?),
                typeof(MetadataPanel));

        public static readonly DependencyProperty PrimariesOverlapProperty =
            DependencyProperty.Register("PrimariesOverlap", typeof(double), typeof(MetadataPanel));

        /// <summary>
        /// The one open popup; ShowPopup closes it before creating a replacement.
        /// </summary>
        private static MetadataPanel currentPopup = null;

        private static readonly SolidColorBrush ArePropertiesEqualColor =
            new SolidColorBrush(Color.FromRgb(6, 255, 0));

        private static readonly SolidColorBrush ArePropertiesDifferentColor =
            new SolidColorBrush(Color.FromRgb(255, 183, 77));

        /// <summary>
        /// Stored in device pixels; UpdatePosition divides by the DPI scale again to get logical
        /// units back.
        /// </summary>
        private Point startPos;
        /// <summary>
        /// Monitor last seen by MetadataPanel_OnLocationChanged; null until then, so the first
        /// location change always counts as a new screen.
        /// </summary>
        private Screen currentScreen;

        public MetadataPanel(string streamId, float startPosX, float startPosY)
        {
            InitializeComponent();
            StreamId = streamId;

            Window main = System.Windows.Application.Current.MainWindow;
            // Convert logical points to device pixels, then convert to WPF point.
            DpiScale dpiInfo = VisualTreeHelper.GetDpi(main);
            // For example, a start X of 100 at 150% scaling (DpiScaleX 1.5) is stored as 150.
            startPos = new Point(startPosX * dpiInfo.DpiScaleX, startPosY * dpiInfo.DpiScaleY);


            // Subscription and main-window tracking only happen when a main window exists.
            if (main != null)
            {
                _videoFrameDisplayMetadataCallback =
                    new LiveRoomInterface.VideoFrameDisplayMetadataCallback(OnMetadataUpdated);
                // The native subscribe call takes the stream id as a UTF-8 buffer.
                var streamIdNative = new MarshallingHelper.UTF8String(streamId);
                LiveRoomInterface.LiveRoom_VideoRoomSubscribeToStreamMetadata(streamIdNative.Data,
                    _videoFrameDisplayMetadataCallback);

                Owner = main;
                // Each handler is kept in a local so the Closed handler below can remove exactly
                // that delegate. Otherwise the main window would keep referencing, and calling
                // into, popups that are already closed.
                EventHandler onMainClosed = (sender, args) => Close();
                main.Closed += onMainClosed;

                EventHandler onMainLocationChanged = (sender, args) => { UpdatePosition(); };
                main.LocationChanged += onMainLocationChanged;

                SizeChangedEventHandler onMainSizeChanged = (sender, args) => { UpdatePosition(); };
                main.SizeChanged += onMainSizeChanged;

                Closed += (sender, args) =>
                {
                    main.Closed -= onMainClosed;
                    main.LocationChanged -= onMainLocationChanged;
                    main.SizeChanged -= onMainSizeChanged;
                };
            }
        }

        /// <summary>
        /// Anchors the popup's bottom-right corner to the main window's bottom-right corner,
        /// shifted by the start position in logical units. Example at 1.5 scale: main Left 0, width
        /// 1000, popup width 300, startPos.X 150 gives 150 / 1.5 = 100, so Left = 0 + 1000 - 300 -
        /// 100 + 45 = 645.
        /// </summary>
        private void UpdatePosition()
        {
            Window main = System.Windows.Application.Current.MainWindow;
            DpiScale dpiInfo = VisualTreeHelper.GetDpi(main);

            double mainWindowTop = main.Top;
            double mainWindowLeft = main.Left;
            // A maximized window's Top and Left don't give the visible edge, so the working area
            // of the monitor holding the main window is used instead.
            if (main.WindowState == WindowState.Maximized)
            {
                // Get the screen in which the main window is located to reposition the popup accordingly.
                System.IntPtr handle = new System.Windows.Interop.WindowInteropHelper(main).Handle;
                Screen screen = Screen.FromHandle(handle);
                mainWindowTop = screen.WorkingArea.Top - 10;
                mainWindowLeft = screen.WorkingArea.Left - 10;
            }

            // Example: main Top 0, height 800, popup height 200, startPos.Y 75 at 1.5 scale gives
            // 800 - 200 - 50 - 15 = 535.
            Top = mainWindowTop + main.ActualHeight - ActualHeight -
                  startPos.Y / dpiInfo.DpiScaleY - 15.0;
            Left = mainWindowLeft + main.ActualWidth - ActualWidth -
                   startPos.X / dpiInfo.DpiScaleX + 45.0;
        }

        public string StreamId
        {
            get => (string)GetValue(StreamIdProperty);
            set => SetValue(StreamIdProperty, value);
        }

        public LiveRoomInterface.VideoFrameDisplayMetadata? CurrentMetadata
        {
            get => (LiveRoomInterface.VideoFrameDisplayMetadata?)GetValue(CurrentMetadataProperty);
            set => SetValue(CurrentMetadataProperty, value);
        }

        public double PrimariesOverlap
        {
            get => (double)GetValue(PrimariesOverlapProperty);
            set => SetValue(PrimariesOverlapProperty, value);
        }

        public static void ShowPopup(string streamId, float startPosX, float startPosY)
        {
            if (currentPopup != null)
            {
                // Closing the previous popup also runs its Closed handlers, which detach it from
                // the main window.
                currentPopup.Close();
                currentPopup = null;
            }

            currentPopup = new MetadataPanel(streamId, startPosX, startPosY);
            currentPopup.Show();
        }

        public static void ClosePopup()
        {
            if (currentPopup != null)
            {
                currentPopup.Close();
                currentPopup = null;
            }
        }

        private void OnMetadataUpdated(LiveRoomInterface.VideoFrameDisplayMetadata metadata)
        {
            // The native callback may come from a non-UI thread, so all dependency-property and
            // control updates are queued onto this window's dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // The native overlap computation runs only on the first frame or when the
                // primaries differ from the last frame. It runs synchronously here, so
                // PrimariesOverlap is current before it is read below.
                bool primariesChanged = !CurrentMetadata.HasValue ||
                                        CurrentMetadata.Value.sourceData.colorSpacePrimaries !=
                                        metadata.sourceData.colorSpacePrimaries;
                CurrentMetadata = metadata;
                if (primariesChanged)
                {
                    UpdateDisplayPrimariesOverlap(metadata.sourceData.colorSpacePrimaries);
                }

                LiveRoomInterface.VideoFrameMetadata streamProperties = metadata.sourceData;
                LiveRoomInterface.VideoFrameMetadata displayProperties = metadata.displayData;

                // Stream properties
                StreamResolution.Text = $"{streamProperties.width}x{streamProperties.height}";
                // A frame rate of zero or less is shown as a dash rather than a number.
                StreamFrameRate.Text = streamProperties.frameRate > 0
                    ? $"{streamProperties.frameRate:F2}fps"
                    : "—";
                StreamColorSpace.Text =
                    ColorSpaceHelper.GetColorSpacePrimeriesName(streamProperties.colorSpacePrimaries) ?? "";
                StreamTransfer.Text =
                    ColorSpaceHelper.GetColorSpaceTransferName(streamProperties.colorSpaceTransfer) ?? "";
                StreamPixelFormat.Text =
                    LiveRoomInterface.VideoFrameBufferTypeToString(streamProperties.pixelFormat) ?? "";

                // Compared by pixel count, so for example 1920x1080 and 1080x1920 count as equal.
                bool resEqual = streamProperties.width * streamProperties.height ==
                                displayProperties.width * displayProperties.height;
                // Rates within 1 fps count as matching, e.g. 59.94 against 60.
                bool frameRateEqual = Math.Abs(streamProperties.frameRate - displayProperties.frameRate) <= 1.0;

                // For example, an overlap of 0.973 becomes 97. An overlap of exactly zero is
                // treated as no measurement.
                int overlapPercent = (int)Math.Round(100.0 * PrimariesOverlap);
                bool hasData = PrimariesOverlap > 0.0;
                // The pass threshold depends on the stream's primaries, and the overlap must
                // exceed it strictly. For example, BT2020 at 86% passes, while any other unlisted
                // primaries at exactly 98% fail.
                int targetPercent = (streamProperties.colorSpacePrimaries == ColorSpacePrimaries.SMPTEST431 ||
                                     streamProperties.colorSpacePrimaries == ColorSpacePrimaries.SMPTEST432)
                    ? 90
                    : streamProperties.colorSpacePrimaries == ColorSpacePrimaries.BT2020
                        ? 85
                        : 98;
                bool primEqual = hasData && overlapPercent > targetPercent;

                bool transferEqual = streamProperties.colorSpaceTransfer == displayProperties.colorSpaceTransfer;
                // The pixel format matches when the displayed buffer is at least as deep as the
                // stream's.
                bool pixelEqual = LiveRoomInterface.GetBufferDepth(streamProperties.pixelFormat) <=
                                  LiveRoomInterface.GetBufferDepth(displayProperties.pixelFormat);

                ComparisonResolution.Foreground =
                    resEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                ComparisonFrameRate.Foreground =
                    frameRateEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                ComparisonColorSpace.Foreground =
                    primEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                ComparisonTransfer.Foreground =
                    transferEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                ComparisonPixelFormat.Foreground =
                    pixelEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;

                // Received properties
                uint streamResolution = streamProperties.width * streamProperties.height;
                uint displayResolution = displayProperties.width * displayProperties.height;
                // Displayed pixels as a percentage of stream pixels. Example: 1280x720 (921,600)
                // over 1920x1080 (2,073,600) gives 44.44, shown as 44%. A zero stream resolution
                // avoids the division and shows 100%.
                uint resolutionPercent = streamResolution > 0
                    ? (uint)Math.Round(100f * displayResolution / streamResolution)
                    : 100;

                DisplayResolution.Text = $"{resolutionPercent}%";
                DisplayResolution.Foreground =
                    resEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                DisplayFrameRate.Text = $"{displayProperties.frameRate:F2}fps";
                DisplayFrameRate.Foreground =
                    frameRateEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                // Without an overlap measurement the primaries are shown as "Unknown". With one,
                // the stream's primaries name is shown with its coverage percentage.
                DisplayColorSpace.Text = hasData
                    ? $"{ColorSpaceHelper.GetColorSpacePrimeriesName(streamProperties.colorSpacePrimaries)} ({overlapPercent}%)"
                    : "Unknown";
                DisplayColorSpace.Foreground =
                    primEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                DisplayTransfer.Text =
                    ColorSpaceHelper.GetColorSpaceTransferName(displayProperties.colorSpaceTransfer) ?? "";
                DisplayTransfer.Foreground =
                    transferEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
                DisplayPixelFormat.Text =
                    LiveRoomInterface.VideoFrameBufferTypeToString(displayProperties.pixelFormat) ?? "";
                DisplayPixelFormat.Foreground =
                    pixelEqual ? ArePropertiesEqualColor : ArePropertiesDifferentColor;
            }));
        }

        private void MetadataPanel_OnClosed(object sender, EventArgs e)
        {
            // Unsubscribes using the StreamId property, which matches the id used when
            // subscribing.
            LiveRoomInterface.LiveRoom_VideoRoomUnsubscribeFromStreamMetadata(
                new MarshallingHelper.UTF8String(StreamId).Data);
        }

        private void MetadataPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Position depends on this window's own ActualWidth and ActualHeight, so a size change
            // needs re-anchoring.
            UpdatePosition();
        }

        private void HelpArticleButton_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help article in the system browser.
            BrowserLauncher.LaunchUrl("https://support.example/hc/en-us/articles/9316966822547");
        }

        private void UpdateDisplayPrimariesOverlap(ColorSpacePrimaries primaries)
        {
            // Measures coverage of the given primaries by the display that holds this window's
            // handle, and stores the result for the comparison logic.
            var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(GetWindow(this));
            PrimariesOverlap =
                WebRTC.WebRTC_WinComputeDisplayColorSpaceOverlap(windowInteropHelper.Handle, primaries);
        }

        private void MetadataPanel_OnLocationChanged(object sender, EventArgs e)
        {
            // Screen.FromHandle returns the monitor holding this popup. Repeated moves on the same
            // monitor skip the native measurement.
            var screen = Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            /* Measures PrimariesOverlap only on the monitor where
             * the popup resides. */
            if (!screen.Equals(currentScreen))
            {
                currentScreen = screen;
                // Before any metadata has arrived there are no primaries to measure; the first
                // callback performs the measurement instead.
                if (CurrentMetadata.HasValue)
                {
                    UpdateDisplayPrimariesOverlap(CurrentMetadata.Value.sourceData.colorSpacePrimaries);
                }
            }
        }
    }
}
