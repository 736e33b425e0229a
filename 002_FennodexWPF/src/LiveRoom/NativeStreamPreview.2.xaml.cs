/*
 * Shows a live capture device preview, with a placeholder while nothing streams, plus metadata
 * fields and an audio meter filled from native callbacks. StartDeviceCapture stops any earlier
 * capture and hands VideoView the two callback delegates made in the constructor. Both callbacks
 * post their work through Dispatcher.BeginInvoke, so UI elements are only touched on the
 * dispatcher thread. Metadata arrival reveals the fields, seeds the YUV matrix selection once
 * through PreviewDataContext, and raises resolution, frame rate and metadata events for the owner.
 * Stopping, unloading or a capture failure bring back the placeholder or hidden fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Fennodex.WPF.Session;
using Fennodex.WPF.Helpers;
using Path = System.IO.Path;
using Point = System.Windows.Point;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// NativeStreamPreview UserControl
    /// </summary>
    public partial class NativeStreamPreview : UserControl
    {
        /// <summary>
        /// List order matters here, because DetectedYUVMatrix maps BT709 to index 0 and every other
        /// value to index 1.
        /// </summary>
        public class PreviewDataContext : BaseDataContext
        {
            private ColorMatrixCoefficients? _detected;

            public PreviewDataContext()
            {
                YUVMatrix = new NativeStreamComboField<ColorMatrixCoefficients>(new List<NativeStreamProperty<ColorMatrixCoefficients>>
                {
                    new NativeStreamProperty<ColorMatrixCoefficients>(ColorMatrixCoefficients.BT709, "Rec. 709"),
                    new NativeStreamProperty<ColorMatrixCoefficients>(ColorMatrixCoefficients.BT2020_NCL, "Rec. 2020")
                });
                // Starting with no selection is what lets OnMetadataUpdated treat the first
                // metadata report as the detected matrix and apply it once.
                YUVMatrix.Selected = null;
                OnPropertyChanged(nameof(YUVMatrix));
            }

            public NativeStreamComboField<ColorMatrixCoefficients> YUVMatrix { get; set; }

            public ColorMatrixCoefficients? DetectedYUVMatrix
            {
                get => _detected;
                set
                {
                    _detected = value;
                    // Any value other than BT709, null included, picks the Rec. 2020 entry; for
                    // example, a detected BT2020_NCL gives index 1. The suffix is appended to the
                    // option's existing Message on each set.
                    var option = YUVMatrix.Options[value == ColorMatrixCoefficients.BT709 ? 0 : 1];
                    option.Message += " (detected)";
                    YUVMatrix.Selected = option;
                    OnPropertyChanged(nameof(YUVMatrix));
                }
            }
        }

        public delegate void OnResolutionUpdatedCallback(int newHeight);
        public delegate void OnFrameRateUpdatedCallback(double newFPS);
        public delegate void OnMetadataChangedCallback();

        /// <summary>
        /// Created once in the constructor and kept in fields, so every StartDeviceCapture call
        /// passes the same delegate instances, and they stay referenced for as long as this control
        /// lives.
        /// </summary>
        private LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback = null;
        private LiveRoomInterface.DeviceMetadataUpdatedCallbackInterop deviceMetadataUpdatedCallback = null;
        
        public NativeStreamPreview()
        {
            InitializeComponent();
            audioMeterStatusCallback = new LiveRoomInterface.AudioMeterStatusCallback(this.OnAudioMeterUpdate);
            deviceMetadataUpdatedCallback = new LiveRoomInterface.DeviceMetadataUpdatedCallbackInterop(this.OnMetadataUpdated);
            // Must follow InitializeComponent, because ShowPlaceholder touches named XAML elements
            // that are null before it runs.
            ShowPlaceholder();
            VideoView.CaptureFailed += OnCaptureFailed;
            DataContext = new PreviewDataContext();
        }

        public PreviewDataContext PreviewContext
        {
            get => DataContext as PreviewDataContext;
        }

        public event OnResolutionUpdatedCallback OnResolutionUpdated;
        public event OnFrameRateUpdatedCallback OnFrameRateUpdated;
        public event OnMetadataChangedCallback OnMetadataChanged;

        /// <summary>
        /// Its only effect is toggling MetadataContainer through OnHideMetadataFieldsChanged; the
        /// default of false keeps the container visible.
        /// </summary>
        public static readonly DependencyProperty HideMetadataFieldsProperty = DependencyProperty.Register(
            "HideMetadataFields", typeof(bool), typeof(NativeStreamPreview), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnHideMetadataFieldsChanged));

        public bool HideMetadataFields
        {
            get => (bool)GetValue(HideMetadataFieldsProperty);
            set => SetValue(HideMetadataFieldsProperty, value);
        }


        private static void OnHideMetadataFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            var preview = ((NativeStreamPreview)d);

            preview.MetadataContainer.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Swaps which of VideoView and PreviewPlaceholder is shown. Hidden keeps the other
        /// element's layout space, and the forced layout pass applies the swap at once.
        /// </summary>
        private void HidePlaceholder()
        {
            VideoView.Visibility = Visibility.Visible;
            PreviewPlaceholder.Visibility = Visibility.Hidden;
            this.InvalidateVisual();
            this.UpdateLayout();
        }

        private void ShowPlaceholder()
        {
            VideoView.Visibility = Visibility.Hidden;
            PreviewPlaceholder.Visibility = Visibility.Visible;
            this.InvalidateVisual();
            this.UpdateLayout();
        }

        private void ShowExportFrameButton()
        {
            // The button appears only when the native stream reports it can export a frame;
            // otherwise its current visibility is left as it is.
            if (LiveRoom_StreamCanExportNextFrame())
            {
                ExportFrameButton.Visibility = Visibility.Visible;
            }
        }

        public void OnCaptureFailed(object sender, EventArgs args)
        {
            ShowPlaceholder();
        }

        public void StartDeviceCapture(LiveRoomInterface.DeviceSelectionType selectionType, int videoCaptureId, int audioCaptureId, double frameRate, int bitrate, LiveRoomInterface.StreamPixelFormat pixelFormat, VideoColorCodePoints colorSpace, LiveRoomInterface.StreamVideoQuality quality, LiveRoomInterface.StreamAudioChannelLayout audioChannelLayout)
        {
            // A negative video id means no device, so only the placeholder is shown; a capture
            // already running is not stopped on this path.
            if (videoCaptureId < 0)
            {
                ShowPlaceholder();
                return;
            }

            // Stopping first also hides the metadata fields, so they stay hidden until the new
            // device reports metadata.
            StopCapture();
            HidePlaceholder();
            VideoView.StartDeviceCapture(selectionType, videoCaptureId, audioCaptureId, frameRate, bitrate, pixelFormat, colorSpace, quality, audioChannelLayout, audioMeterStatusCallback, deviceMetadataUpdatedCallback);
        }

        /// <summary>
        /// Called with a level from the native side and posted to the dispatcher. Unloading passes
        /// 0 here to reset the meter.
        /// </summary>
        public void OnAudioMeterUpdate(float value)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                VolumeMeter.Volume = value;
            }));
        }

        public void StopCapture()
        {
            VideoView.StopCapture();
            HideMetadata();
        }

        /// <summary>
        /// Resets the placeholder, meter and metadata fields only; VideoView's capture is ended
        /// solely through StopCapture.
        /// </summary>
        private void NativeStreamPreview_OnUnloaded(object sender, RoutedEventArgs e)
        {
            ShowPlaceholder();
            OnAudioMeterUpdate(0);
            HideMetadata();
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps each field's slot, so the metadata row keeps its
        /// layout while empty.
        /// </summary>
        private void HideMetadata()
        {
            ResolutionContainer.Visibility = Visibility.Hidden;
            FPSContainer.Visibility = Visibility.Hidden;
            DisplayModeContainer.Visibility = Visibility.Hidden;
            PixelFormatContainer.Visibility = Visibility.Hidden;
            YUVMatrixSelector.Visibility = Visibility.Hidden;
            ExportFrameButton.Visibility = Visibility.Hidden;
        }

        private void OnMetadataUpdated(DeviceMetadata metadata)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                // Video
                ResolutionContainer.Visibility = Visibility.Visible;
                // For example, width 1920 and height 1080 give "1920 X 1080".
                ResolutionContainer.Value = $"{metadata.width} X {metadata.height}";

                // FPS
                FPSContainer.Visibility = Visibility.Visible;
                // N2 gives two decimals with culture group separators, so 59.94 shows as "59.94
                // FPS" and 30 as "30.00 FPS".
                var fps = $"{metadata.frameRate:N2}";
                FPSContainer.Value = $"{fps} FPS";

                // Pixel Format
                PixelFormatContainer.Visibility = Visibility.Visible;
                PixelFormatContainer.Value = NativeStreamSelectorUtils.GetPixelFormatName(metadata.pixelFormat);

                // YUV Matrix
                YUVMatrixSelector.Visibility = Visibility.Visible;

                // The matrix is seeded only while nothing is selected, so a user's later choice
                // survives further metadata reports. SetSelected runs first, then
                // DetectedYUVMatrix relabels and reselects an option by its own index rule.
                if (DataContext is PreviewDataContext context && context.YUVMatrix.Selected == null)
                {
                    context.YUVMatrix.SetSelected(metadata.lumaChromaMatrix);
                    context.DetectedYUVMatrix = metadata.lumaChromaMatrix;
                }

                ShowExportFrameButton();

                // Events fire only after the fields are filled, with the height cast to int.
                // HidePlaceholder runs last, so the video view is revealed whenever metadata
                // arrives.
                OnResolutionUpdated?.Invoke((int)metadata.height);
                OnFrameRateUpdated?.Invoke(metadata.frameRate);
                OnMetadataChanged?.Invoke();
                HidePlaceholder();
            }));
        }

        private void ExportFrame_Click(object sender, RoutedEventArgs e)
        {

            // A negative view id means there is no active view, so nothing is requested. The
            // native side is asked to export the next frame rather than the current one.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                int liveRoomViewId = VideoView.GetVideoViewId();
                if (liveRoomViewId >= 0)
                {
                    LiveRoom_StreamPreviewSetExportNextFrame(liveRoomViewId);
                }
            }));

        }
    }
}
