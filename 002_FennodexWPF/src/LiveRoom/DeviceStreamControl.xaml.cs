/*
 * Shows a popup in which the user picks any capture device, watches a live preview of it and then
 * starts streaming it natively. ShowPopup builds the control around a new selector context that is
 * loaded from the saved AnyDevice configuration, puts the control into a PopupWindow and listens
 * to its SavedOrCancelled event. The Start and Cancel buttons set the private result flag before
 * raising that event. On Start, StartStream stops the preview, begins native capture with the
 * selected settings, saves them, sets started and closes the popup. The popup's Closed handler
 * then marks the streaming context as running.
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
    /// Interaction logic for DeviceStreamControl.xaml
    /// </summary>
    public partial class DeviceStreamControl : UserControl
    {
        /// <summary>
        /// A typed view of DataContext. If DataContext is ever set to anything else, the getter
        /// returns null and every call that reads the selections would throw.
        /// </summary>
        public NativeStreamDeviceSelectorContext DeviceContext
        {
            get { return this.DataContext as NativeStreamDeviceSelectorContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// True after Start and false after Cancel. The SavedOrCancelled handler in ShowPopup reads
        /// it to choose between starting a stream and just closing the popup.
        /// </summary>
        private bool result = false;

        /// <summary>
        /// Set by StartStream once device capture has started, just before the popup closes.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Loads the last saved AnyDevice configuration into the context before the XAML is built,
        /// so the first preview uses the remembered devices.
        /// </summary>
        public DeviceStreamControl(NativeStreamDeviceSelectorContext context)
        {
            this.DeviceContext = context;
            NativeStreamDeviceConfiguration config = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.AnyDevice);
            this.DeviceContext.SetFromConfiguration(config);

            InitializeComponent();

            // After subscribing, the handler is called once by hand with null arguments, which it
            // ignores, so the preview and the Start button state reflect the initial selection.
            // OnLoaded does the same two steps again.
            this.DeviceContext.ConfigurationFieldChanged += NativeStreamDeviceSelector_PropertyChanged;
            NativeStreamDeviceSelector_PropertyChanged(null, null);
        }
        /// <summary>
        /// Returns as soon as the popup is shown, because the window is not modal. Everything after
        /// that happens in the two handlers below, which capture streamingContext, selector and
        /// popup.
        /// </summary>
        public static void ShowPopup(StreamingContext streamingContext)
        {
            NativeStreamDeviceSelectorContext context = new NativeStreamDeviceSelectorContext();

            PopupWindow popup = new PopupWindow();
            DeviceStreamControl selector = new DeviceStreamControl(context);

            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;

            // Index 0 puts the selector ahead of any children the popup's grid already holds.
            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream other devices";
            popup.Width = 800;
            popup.Owner = Fennodex.UI.App.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            // The width is fixed at 800 while the height follows the content, and resizing is
            // turned off.
            popup.SizeToContent = SizeToContent.Height;

            // Start with no stream running goes straight to StartStream. Start while a native
            // stream is running first asks for confirmation. Cancel only closes the popup.
            var onSavedOrCancelled = new EventHandler((sender, e) =>
            {
                if (selector.result)
                {
                    if (streamingContext.IsNativeStreamRunning)
                    {
                        // If the user declines this confirmation, nothing is stopped and the
                        // selector popup stays open. The user can then choose again or cancel.
                        var confirmation = ConfirmationRedesigned.ShowPopup("There can only be ony active stream at a time. Do you want to stop this stream and start a new one?", "Start new stream", "Cancel");
                        confirmation.Confirmed += (_s, _e) =>
                        {
                            // The running native stream is stopped before StartStream, so only one
                            // native stream is active at a time.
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

            // Detaches the outcome handler once the popup has closed, and marks the stream as
            // running if capture was started.
            var onClosed = new EventHandler((sender, e) =>
            {
                // Detaches the outcome handler so that a late SavedOrCancelled cannot act on a
                // closed popup.
                selector.SavedOrCancelled -= onSavedOrCancelled;
                // StartStream sets started before it calls Close, so the flag is already true when
                // this runs. Cancel or closing the window leaves it false and does not change
                // streamingContext.
                if (selector.started) streamingContext.IsNativeStreamRunning = true;
            });

            selector.SavedOrCancelled += onSavedOrCancelled;
            popup.Closed += onClosed;

            // The popup was created on the calling thread, so Invoke runs Show on that same
            // dispatcher and waits for it.
            popup.Dispatcher.Invoke(() =>
            {
                popup.Show();
            });
        }

        /// <summary>
        /// Compares the selected video capture id with the index WebRTC is capturing from. A match
        /// means the device is also the webcam, so the user must confirm before the device is taken
        /// from WebRTC. Both branches then stop the preview, start capture, save the configuration,
        /// set started and close.
        /// </summary>
        private static void StartStream(DeviceStreamControl selector, PopupWindow popup)
        {
            var videoId = selector.DeviceContext.GetSelectedVideoCaptureId();
            var webrtcVideoId = WebRTC.WebRTC_GetVideoCaptureIndex();

            // For example, selected id 2 with WebRTC index 2 takes the confirmation path, while
            // selected id 2 with WebRTC index 0 starts at once.
            if (videoId == webrtcVideoId)
            {
                var cameraName = selector.DeviceContext.GetSelectedCameraName();
                var confirmation = ConfirmationRedesigned.ShowPopup($"'{cameraName}' is being used as your webcam. Use it for streaming instead?", "Use device", "Cancel");
                // Declining leaves the popup open with its preview still running, and started
                // stays false.
                confirmation.Confirmed += (_s, _e) =>
                {
                    //Stop this preview window
                    selector.StopPreview();

                    //Remove device from WebRTC
                    WebRTC.WebRTC_SetVideoCapture(-1);
                    // WebRTC is set to -1 first so that the renegotiation runs without this device
                    // before native capture opens it.
                    LiveRoomInterface.LiveRoom_VideoRoomTriggerDeviceRenegotiation();

                    // Start device capture
                    LiveRoomInterface.LiveRoom_StartNativeStreamDeviceCapture(
                        LiveRoomInterface.DeviceSelectionType.AnyDevice,
                        selector.DeviceContext.GetSelectedVideoCaptureId(),
                        selector.DeviceContext.GetSelectedAudioCaptureId(),
                        selector.DeviceContext.GetSelectedDeviceFrameRate(),
                        NativeStreamSelectorUtils.MinBitRate,
                        selector.DeviceContext.GetSelectedDeviceBitRate(),
                        selector.DeviceContext.GetSelectedPixelFormat(),
                        selector.DeviceContext.GetSelectedColorspace(),
                        selector.DeviceContext.GetSelectedResolutionSize(),
                        selector.DeviceContext.GetSelectedAudioChannelLayout()
                    );

                    // Store configuration for next use
                    var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.AnyDevice);
                    // Saved after capture starts, from the same getters. The constructor reads
                    // this configuration back through Load the next time the popup opens.
                    // MinBitRate is only a capture argument and is not saved.
                    deviceConfig.Save(
                        selector.DeviceContext.GetSelectedCameraName(),
                        selector.DeviceContext.GetSelectedMicrophoneName(),
                        selector.DeviceContext.GetSelectedResolutionSize(),
                        selector.DeviceContext.GetSelectedDeviceBitRate(),
                        selector.DeviceContext.GetSelectedDeviceFrameRate(),
                        selector.DeviceContext.GetSelectedPixelFormat(),
                        selector.DeviceContext.GetSelectedColorspace(),
                        selector.DeviceContext.GetSelectedAudioChannelLayout()
                    );

                    // Close popup
                    selector.started = true;
                    // started must be set before Close, because the Closed handler reads it
                    // synchronously during Close.
                    popup.Close();
                };
            }
            else
            {
                //Stop this preview window
                selector.StopPreview();

                // Start device capture
                LiveRoomInterface.LiveRoom_StartNativeStreamDeviceCapture(
                    LiveRoomInterface.DeviceSelectionType.AnyDevice,
                    selector.DeviceContext.GetSelectedVideoCaptureId(),
                    selector.DeviceContext.GetSelectedAudioCaptureId(),
                    selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    NativeStreamSelectorUtils.MinBitRate,
                    selector.DeviceContext.GetSelectedDeviceBitRate(),
                    selector.DeviceContext.GetSelectedPixelFormat(),
                    selector.DeviceContext.GetSelectedColorspace(),
                    selector.DeviceContext.GetSelectedResolutionSize(),
                    selector.DeviceContext.GetSelectedAudioChannelLayout()
                );

                // Store configuration for next use
                var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.AnyDevice);
                // The same save as on the confirmed path. Here WebRTC is left untouched because
                // the device is not its webcam.
                deviceConfig.Save(
                    selector.DeviceContext.GetSelectedCameraName(),
                    selector.DeviceContext.GetSelectedMicrophoneName(),
                    selector.DeviceContext.GetSelectedResolutionSize(),
                    selector.DeviceContext.GetSelectedDeviceBitRate(),
                    selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    selector.DeviceContext.GetSelectedPixelFormat(),
                    selector.DeviceContext.GetSelectedColorspace(),
                    selector.DeviceContext.GetSelectedAudioChannelLayout()
                );


                // Close popup
                selector.started = true;
                // As on the confirmed path, the flag is set first so the Closed handler sees it.
                popup.Close();
            }
        }

        /// <summary>
        /// The preview runs between Loaded and Unloaded, so capture stops when the popup's content
        /// leaves the visual tree.
        /// </summary>
        private void DeviceStreamControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.StartPreview();
            this.UpdateStartButtonEnabled();
        }

        private void DeviceStreamControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.StopPreview();
        }

        /// <summary>
        /// Any change to a configuration field restarts the preview with the new selections and
        /// rechecks Start. Neither argument is used, which is why the constructor can pass nulls.
        /// </summary>
        private void NativeStreamDeviceSelector_PropertyChanged(object sender, EventArgs e)
        {
            this.StartPreview();
            this.UpdateStartButtonEnabled();
        }

        /// <summary>
        /// Sends the same selections that StartStream uses to the preview control, except the
        /// minimum bit rate, which only native capture receives.
        /// </summary>
        private void StartPreview()
        {
            DeviceStreamPreview.StartOtherDeviceCapture(
                LiveRoomInterface.DeviceSelectionType.AnyDevice,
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
        /// Called on Unloaded and by StartStream just before native capture takes the device.
        /// </summary>
        public void StopPreview()
        {
            DeviceStreamPreview.StopCapture();
        }

        /// <summary>
        /// Carries no outcome of its own: the two button handlers set result first, and ShowPopup
        /// reads that field.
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
            // startButton is assigned by InitializeComponent, so the guard covers any call made
            // before the XAML has been connected.
            if (this.startButton == null) return;
            // Start needs at least one video option and at least one audio option. For example, 3
            // cameras and 0 microphones leave it disabled.
            this.startButton.IsEnabled = this.DeviceContext.VideoDeviceField.Options.Count > 0 &&
                this.DeviceContext.AudioDeviceField.Options.Count > 0;
        }

        /// <summary>
        /// If the user cancels the dialog nothing changes. Otherwise the file's configuration
        /// replaces the current selections.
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
                var deviceConfig = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.AnyDevice, dlg.FileName);
                this.DeviceContext.SetFromConfiguration(deviceConfig);
                // After an import, PropertyChanged events on the context also restart the preview,
                // in addition to ConfigurationFieldChanged.
                this.DeviceContext.PropertyChanged += this.NativeStreamDeviceSelector_PropertyChanged;
            }
        }

        /// <summary>
        /// Writes the same fields that StartStream saves, but to the file the user picked, through
        /// the Save overload that takes a file name. Cancelling the dialog writes nothing.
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
                var deviceConfig = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.AnyDevice);
                deviceConfig.Save(
                    this.DeviceContext.GetSelectedCameraName(),
                    this.DeviceContext.GetSelectedMicrophoneName(),
                    this.DeviceContext.GetSelectedResolutionSize(),
                    this.DeviceContext.GetSelectedDeviceBitRate(),
                    this.DeviceContext.GetSelectedDeviceFrameRate(),
                    this.DeviceContext.GetSelectedPixelFormat(),
                    this.DeviceContext.GetSelectedColorspace(),
                    this.DeviceContext.GetSelectedAudioChannelLayout(),
                    dlg.FileName
                );
            }
        }
    }
}
