/*
 * Shows a popup for choosing an Elgato capture device, previewing it and starting a native stream
 * from it. The flow matches the any-device selector: a context loaded from the saved Elgato
 * configuration, a PopupWindow, Start and Cancel through SavedOrCancelled, and a Closed handler
 * that marks the stream running. The difference is the colorspace: before capture starts, and
 * before a save or export, its Matrix is replaced with the YUV matrix from the preview, or BT709
 * when the preview has none. This selector also uses its own MinBitRate and opens clicked
 * hyperlinks in a browser.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using Fennodex.WPF.NativeStream.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for ElgatoStreamControl.xaml
    /// </summary>
    public partial class ElgatoStreamControl : UserControl
    {
        /// <summary>
        /// A typed view of DataContext. If DataContext holds another type, the getter returns null
        /// and every call that reads the selections would throw.
        /// </summary>
        public NativeStreamElgatoSelectorContext DeviceContext
        {
            get { return this.DataContext as NativeStreamElgatoSelectorContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// True after Start and false after Cancel. ShowPopup's handler reads it to choose between
        /// starting a stream and closing the popup.
        /// </summary>
        private bool result = false;

        /// <summary>
        /// Set by StartStream once device capture has started, just before the popup closes.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// The stored Elgato configuration, not the AnyDevice one, fills the context before the
        /// XAML is built.
        /// </summary>
        public ElgatoStreamControl(NativeStreamElgatoSelectorContext context)
        {
            this.DeviceContext = context;
            NativeStreamDeviceConfiguration config = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.Elgato);
            this.DeviceContext.SetFromConfiguration(config);

            InitializeComponent();

            // After subscribing, the handler is called once with null arguments, which it ignores,
            // so the initial selection starts the preview and sets the state of the Start button.
            this.DeviceContext.ConfigurationFieldChanged += NativeStreamDeviceSelector_PropertyChanged;
            NativeStreamDeviceSelector_PropertyChanged(null, null);
        }
        /// <summary>
        /// Shows a non-modal popup and returns right away. The outcome is handled later by the two
        /// handlers below, which capture streamingContext, selector and popup.
        /// </summary>
        public static void ShowPopup(StreamingContext streamingContext)
        {
            NativeStreamElgatoSelectorContext context = new NativeStreamElgatoSelectorContext();

            PopupWindow popup = new PopupWindow();
            ElgatoStreamControl selector = new ElgatoStreamControl(context);

            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;

            // Index 0 places the selector ahead of any children already in the popup's grid.
            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream Elgato (beta)";
            popup.Width = 800;
            popup.Owner = Fennodex.UI.App.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            // The width is fixed at 800, the height follows the content, and the popup cannot be
            // resized.
            popup.SizeToContent = SizeToContent.Height;

            // Start with no stream running calls StartStream directly. Start while a native stream
            // runs needs confirmation first. Cancel just closes the popup.
            var onSavedOrCancelled = new EventHandler((sender, e) =>
            {
                if (selector.result)
                {
                    if (streamingContext.IsNativeStreamRunning)
                    {
                        // Declining keeps the current stream and leaves this popup open.
                        var confirmation = ConfirmationRedesigned.ShowPopup("There can only be ony active stream at a time. Do you want to stop this stream and start a new one?", "Start new stream", "Cancel");
                        confirmation.Confirmed += (_s, _e) =>
                        {
                            // The running native stream is stopped before the new capture is
                            // started.
                            LiveRoomInterface.LiveRoom_StopNativeStream();
                            StartStream(selector, popup);
                        };
                    }
                    else
                    {
                        StartStream(selector, popup);
                    }
                }
                else
                {
                    popup.Close();
                }
            });

            // Detaches the outcome handler when the popup closes, and marks the stream as running
            // if capture was started.
            var onClosed = new EventHandler((sender, e) =>
            {
                // Detaches the outcome handler once the window is gone, so later button events do
                // nothing.
                selector.SavedOrCancelled -= onSavedOrCancelled;
                // StartStream sets started before Close, so a started stream is seen here. Cancel
                // or closing the window leaves streamingContext unchanged.
                if (selector.started) streamingContext.IsNativeStreamRunning = true;
            });

            selector.SavedOrCancelled += onSavedOrCancelled;
            popup.Closed += onClosed;

            // The popup belongs to the calling thread, so Invoke runs Show there and waits for it.
            popup.Dispatcher.Invoke(() =>
            {
                popup.Show();
            });
        }

        /// <summary>
        /// If the selected video id equals WebRTC's capture index, the device is in use as the
        /// webcam. The user must confirm, then WebRTC gives it up (index -1) and renegotiates
        /// before capture starts. Otherwise capture starts at once. Both paths override the
        /// colorspace matrix, save the configuration, set started and close.
        /// </summary>
        private static void StartStream(ElgatoStreamControl selector, PopupWindow popup)
        {
            var videoId = selector.DeviceContext.GetSelectedVideoCaptureId();
            var webrtcVideoId = WebRTC.WebRTC_GetVideoCaptureIndex();

            // For example, selected id 1 with WebRTC index 1 asks first, while selected id 1 with
            // WebRTC index 3 starts immediately.
            if (videoId == webrtcVideoId)
            {
                var cameraName = selector.DeviceContext.GetSelectedCameraName();
                var confirmation = ConfirmationRedesigned.ShowPopup($"'{cameraName}' is being used as your webcam. Use it for streaming instead?", "Use device", "Cancel");
                // Declining leaves the popup and its preview running, and started stays false.
                confirmation.Confirmed += (_s, _e) =>
                {
                    //Stop this preview window
                    selector.StopPreview();

                    //Remove device from WebRTC
                    WebRTC.WebRTC_SetVideoCapture(-1);
                    // The renegotiation follows the release so that the video room continues
                    // without this device before native capture opens it.
                    LiveRoomInterface.LiveRoom_VideoRoomTriggerDeviceRenegotiation();

                    // Start device capture
                    var colorspace = selector.DeviceContext.GetSelectedColorspace();

                    // The preview's YUV matrix replaces the one in the selected colorspace, with
                    // BT709 as the fallback. The modified colorspace is passed to both capture and
                    // Save.
                    colorspace.Matrix = selector.DeviceStreamPreview.PreviewContext.YUVMatrix.ValueOr(ColorSpaceMatrix.BT709);

                    LiveRoomInterface.LiveRoom_StartNativeStreamDeviceCapture(
                        LiveRoomInterface.DeviceSelectionType.Elgato,
                        selector.DeviceContext.GetSelectedVideoCaptureId(),
                        selector.DeviceContext.GetSelectedAudioCaptureId(),
                        selector.DeviceContext.GetSelectedDeviceFrameRate(),
                        NativeStreamElgatoSelectorContext.MinBitRate,
                        selector.DeviceContext.GetSelectedDeviceBitRate(),
                        selector.DeviceContext.GetSelectedPixelFormat(),
                        colorspace,
                        selector.DeviceContext.GetSelectedResolutionSize(),
                        selector.DeviceContext.GetSelectedAudioChannelLayout()
                    );

                    // Store configuration for next use
                    var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.Elgato);
                    // Saved after capture starts, with the overridden matrix. The constructor
                    // loads this configuration back the next time the popup opens. MinBitRate is
                    // not saved.
                    deviceConfig.Save(
                        selector.DeviceContext.GetSelectedCameraName(),
                        selector.DeviceContext.GetSelectedMicrophoneName(),
                        selector.DeviceContext.GetSelectedResolutionSize(),
                        selector.DeviceContext.GetSelectedDeviceBitRate(),
                        selector.DeviceContext.GetSelectedDeviceFrameRate(),
                        selector.DeviceContext.GetSelectedPixelFormat(),
                        colorspace,
                        selector.DeviceContext.GetSelectedAudioChannelLayout()
                    );

                    // Close popup
                    selector.started = true;
                    // started is set before Close because the Closed handler reads it during
                    // Close.
                    popup.Close();
                };
            }
            else
            {
                //Stop this preview window
                selector.StopPreview();

                var colorspace = selector.DeviceContext.GetSelectedColorspace();

                // The same matrix override as on the confirmed path, so capture and the saved
                // configuration agree whichever path runs.
                colorspace.Matrix = selector.DeviceStreamPreview.PreviewContext.YUVMatrix.ValueOr(ColorSpaceMatrix.BT709);

                // Start device capture
                LiveRoomInterface.LiveRoom_StartNativeStreamDeviceCapture(
                    LiveRoomInterface.DeviceSelectionType.Elgato,
                    selector.DeviceContext.GetSelectedVideoCaptureId(),
                    selector.DeviceContext.GetSelectedAudioCaptureId(),
                    selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    NativeStreamElgatoSelectorContext.MinBitRate,
                    selector.DeviceContext.GetSelectedDeviceBitRate(),
                    selector.DeviceContext.GetSelectedPixelFormat(),
                    colorspace,
                    selector.DeviceContext.GetSelectedResolutionSize(),
                    selector.DeviceContext.GetSelectedAudioChannelLayout()
                );

                // Store configuration for next use
                var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.Elgato);
                // The same save as on the confirmed path. WebRTC is not touched because the device
                // is not its webcam.
                deviceConfig.Save(
                    selector.DeviceContext.GetSelectedCameraName(),
                    selector.DeviceContext.GetSelectedMicrophoneName(),
                    selector.DeviceContext.GetSelectedResolutionSize(),
                    selector.DeviceContext.GetSelectedDeviceBitRate(),
                    selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    selector.DeviceContext.GetSelectedPixelFormat(),
                    colorspace,
                    selector.DeviceContext.GetSelectedAudioChannelLayout()
                );


                // Close popup
                selector.started = true;
                // Setting the flag before Close lets the Closed handler mark the stream as
                // running.
                popup.Close();
            }
        }

        /// <summary>
        /// Starting on Loaded and stopping on Unloaded limits preview capture to the time the
        /// control is in the visual tree.
        /// </summary>
        private void ElgatoStreamControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.StartPreview();
            this.UpdateStartButtonEnabled();
        }

        private void ElgatoStreamControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.StopPreview();
        }

        /// <summary>
        /// Any field change restarts the preview and rechecks Start. The arguments are unused,
        /// which is why the constructor can pass nulls.
        /// </summary>
        private void NativeStreamDeviceSelector_PropertyChanged(object sender, EventArgs e)
        {
            this.StartPreview();
            this.UpdateStartButtonEnabled();
        }

        /// <summary>
        /// The preview receives the selected colorspace unchanged, without the matrix override. The
        /// override is applied only when a stream starts or settings are exported.
        /// </summary>
        private void StartPreview()
        {
            DeviceStreamPreview.StartOtherDeviceCapture(
                LiveRoomInterface.DeviceSelectionType.Elgato,
                this.DeviceContext.GetSelectedVideoCaptureId(),
                this.DeviceContext.GetSelectedAudioCaptureId(),
                this.DeviceContext.GetSelectedDeviceFrameRate(),
                this.DeviceContext.GetSelectedDeviceBitRate(),
                this.DeviceContext.GetSelectedPixelFormat(),
                this.DeviceContext.GetSelectedColorspace(),
                this.DeviceContext.GetSelectedResolutionSize(),
                this.DeviceContext.GetSelectedAudioChannelLayout()
            );
        }

        /// <summary>
        /// Called on Unloaded and by StartStream before native capture takes the device.
        /// </summary>
        public void StopPreview()
        {
            DeviceStreamPreview.StopCapture();
        }

        /// <summary>
        /// Raised by both buttons with no outcome in its arguments. ShowPopup reads result to tell
        /// Start from Cancel.
        /// </summary>
        public event EventHandler SavedOrCancelled;

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            this.result = true;
            this.OnSaveOrCancel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.result = false;
            this.OnSaveOrCancel();
        }

        private void OnSaveOrCancel()
        {
            this.SavedOrCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateStartButtonEnabled()
        {
            // startButton is assigned by InitializeComponent, so this guard covers calls made
            // before the XAML is connected.
            if (this.startButton == null) return;
            // Both lists must be non-empty. For example, 1 camera and 2 microphones enable Start,
            // while 0 cameras disable it.
            this.startButton.IsEnabled = this.DeviceContext.VideoDeviceField.Options.Count > 0 &&
                this.DeviceContext.AudioDeviceField.Options.Count > 0;
        }

        /// <summary>
        /// Loads an Elgato configuration from the chosen file into the context. Cancelling the
        /// dialog changes nothing.
        /// </summary>
        private void ImportSettings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            // Set filter for file extension
            dlg.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";

            // Display OpenFileDialog by calling ShowDialog method
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Load configuration from the chosen file
                var deviceConfig = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.Elgato, dlg.FileName);
                this.DeviceContext.SetFromConfiguration(deviceConfig);
                // From then on, PropertyChanged events on the context also restart the preview,
                // alongside ConfigurationFieldChanged.
                this.DeviceContext.PropertyChanged += this.NativeStreamDeviceSelector_PropertyChanged;
            }
        }

        /// <summary>
        /// Exports the selected colorspace with the preview's matrix, as the stream start saves it.
        /// </summary>
        private void ExportSettings_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            // Set filter for file extension
            dlg.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";

            // Display SaveFileDialog by calling ShowDialog method
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Store configuration in the chosen file
                var colorspace = this.DeviceContext.GetSelectedColorspace();
                // If the preview has not reported a matrix, BT709 is written to the file.
                colorspace.Matrix = this.DeviceStreamPreview.PreviewContext.YUVMatrix.ValueOr(ColorSpaceMatrix.BT709);
                var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.Elgato);
                deviceConfig.Save(
                    this.DeviceContext.GetSelectedCameraName(),
                    this.DeviceContext.GetSelectedMicrophoneName(),
                    this.DeviceContext.GetSelectedResolutionSize(),
                    this.DeviceContext.GetSelectedDeviceBitRate(),
                    this.DeviceContext.GetSelectedDeviceFrameRate(),
                    this.DeviceContext.GetSelectedPixelFormat(),
                    colorspace,
                    this.DeviceContext.GetSelectedAudioChannelLayout(),
                    dlg.FileName
                );
            }
        }

        /// <summary>
        /// Hyperlinks in this control route here. The absolute form of the URI is passed to
        /// BrowserLauncher.LaunchUrl.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var url = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(url);
        }
    }
}
