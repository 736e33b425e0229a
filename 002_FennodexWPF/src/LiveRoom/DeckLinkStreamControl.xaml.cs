/*
 * Hosts a DeckLink setup panel inside a popup, previews the selected device and starts a native
 * stream with the chosen settings. ShowPopupInternal builds the context, the control and the
 * popup, sets the title, and wires the control's SavedOrCancelled event to a local handler. That
 * handler reads the private result flag, which the Start and Cancel buttons set. On Start, a
 * native stream that is already running needs confirmation and is stopped first. StartStream then
 * stops the preview, starts native capture, saves the configuration and closes the popup, and an
 * integration input also starts a screen share of its window. Field changes and YUV matrix changes
 * both reload the preview, which also refreshes whether Start is enabled.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Lógica de interacción para DeckLinkStreamControl.xaml
    /// </summary>
    public partial class DeckLinkStreamControl : UserControl
    {
        /// <summary>
        /// Set when a device refresh fails to load the saved configuration. It makes the next
        /// metadata change from the preview reload the fields with true and restart the preview,
        /// and it is cleared after that one use.
        /// </summary>
        private bool resetOnNextMetadataChange = false;

        public DeckLinkStreamControl(DeckLinkStreamControlContext context)
        {
            InitializeComponent();

            DeckLinkContext = context;
            DeckLinkContext.ConfigurationFieldChanged += DeckLinkStreamControl_OnFieldChanged;
            // The YUV matrix belongs to the preview control, not the context, so it is hooked
            // separately and sent into the same reload path with empty args.
            DeckLinkPreviewControl.PreviewContext.YUVMatrix.SelectedChanged += (sender, e) => DeckLinkStreamControl_OnFieldChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Backed by DataContext so the XAML bindings and code share one object; the getter yields
        /// null if DataContext holds another type.
        /// </summary>
        public DeckLinkStreamControlContext DeckLinkContext
        {
            get => DataContext as DeckLinkStreamControlContext;
            set => DataContext = value;
        }

        /// <summary>
        /// True after Start and false after Cancel. The popup's handler reads it to choose between
        /// streaming and just closing.
        /// </summary>
        private bool result = false;
        
        private static void StartStream(DeckLinkStreamControl selector, PopupWindow popup)
        {
            // With no device id, nothing is captured or saved, but the popup still closes at the
            // end.
            var deviceId = selector.DeckLinkContext.GetDeviceId();
            if (deviceId != null)
            {
                // The preview capture is stopped before the native capture is started with the
                // same settings.
                selector.StopPreview();
                var colorspace = selector.DeckLinkContext.GetColorspace();
                // The matrix chosen in the preview overrides the context's value, falling back to
                // BT709 when none is selected. Because the same colorspace object is passed to
                // capture and to Save, both use the same matrix.
                colorspace.Matrix = selector.DeckLinkPreviewControl.PreviewContext.YUVMatrix.ValueOr(ColorSpaceMatrix.BT709);
                LiveRoomInterface.LiveRoom_StartNativeStreamDeckLinkCapture(
                    deviceId.Value,
                    DeckLinkStreamControlContext.MinBitRate,
                    selector.DeckLinkContext.GetBitRate(),
                    selector.DeckLinkContext.GetConnectionType(),
                    selector.DeckLinkContext.GetDisplayMode(),
                    selector.DeckLinkContext.GetPixelFormat(),
                    colorspace,
                    selector.DeckLinkContext.GetAllowApproximateGamma(),
                    selector.DeckLinkContext.GetEnablePixelWeaveScaling(),
                    selector.DeckLinkContext.GetAudioChannelLayout()
                );

                // The last argument is the same empty path that OnDevicesUpdated passes to
                // LoadSavedConfiguration.
                NativeStreamDeckLinkConfiguration.Save(
                    deviceId,
                    selector.DeckLinkContext.GetDeviceName(),
                    selector.DeckLinkContext.GetBitRate(),
                    selector.DeckLinkContext.GetConnectionType(),
                    selector.DeckLinkContext.GetDisplayMode(),
                    selector.DeckLinkContext.GetPixelFormat(),
                    colorspace,
                    selector.DeckLinkContext.GetAllowApproximateGamma(),
                    selector.DeckLinkContext.GetEnablePixelWeaveScaling(),
                    selector.DeckLinkContext.GetAudioChannelLayout(),
                    ""
                    );
            }
            popup.Close();
        }

        private static void StartIntegrationScreenShare(ShowPopupIntegrationInput integrationInput)
        {
            // Shares the integration window at 15 fps and 720p, with an invalid audio capture id
            // and a stereo layout. The min and default bitrates are multiplied by 1000 before the
            // call.
            LiveRoomInterface.LiveRoom_VideoRoomScreenshare(false, 
                                                            integrationInput.windowId, 
                                                            15, 
                                                            LiveRoomInterface.ScreenshareResolution._720p, 
                                                            ScreenshareContext.MinBitRate * 1000, 
                                                            LiveRoomInterface.GetDefaultBitRate(LiveRoomInterface.ScreenshareResolution._720p) * 1000,
                                                            LiveRoomInterface.InvalidAudioCaptureId,
                                                            LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo);
        }

        public static void ShowPopup(StreamingContext streamingContext)
        {
            ShowPopupInternal(streamingContext);
        }

        private struct ShowPopupIntegrationInput
        {
            public LiveRoomInterface.IntegrationType integrationType { get; set; }
            public LiveRoomInterface.StreamType streamType { get; set; }
            public int windowId { get; set; }
        }

        public static void ShowPopup(LiveRoomInterface.IntegrationType integrationType, LiveRoomInterface.StreamType streamType, int windowId, StreamingContext streamingContext)
        {
            ShowPopupInternal(streamingContext, new ShowPopupIntegrationInput { integrationType = integrationType, streamType = streamType, windowId = windowId });
        }

        /// <summary>
        /// A null integrationInput means a plain DeckLink stream with no screen share.
        /// </summary>
        private static void ShowPopupInternal(StreamingContext streamingContext, ShowPopupIntegrationInput? integrationInput = null)
        {
            var deckLinkContext = new DeckLinkStreamControlContext();
            var popup = new PopupWindow(false);
            var selector = new DeckLinkStreamControl(deckLinkContext);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;

            // Inserted at index 0 so the selector comes before any children already in the popup
            // grid.
            popup.MainGrid.Children.Insert(0, selector);

            if (integrationInput != null)
            {
                switch (integrationInput.Value.integrationType)
                {
                    case LiveRoomInterface.IntegrationType.DavinciResolve:
                        popup.Title = "Stream DaVinci Resolve with DeckLink";
                        break;
                    default:
                        // Any integration type other than DaVinci Resolve throws here, before the
                        // popup is shown or any handler is attached.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                popup.Title = "Stream DeckLink";
            }

            popup.Width = 840;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            // The width is fixed at 840 while the height follows the content, and the user cannot
            // resize the window.
            popup.SizeToContent = SizeToContent.Height;

            // On Start with a native stream already running, the popup stays open until the
            // confirmation is accepted. Accepting stops the old stream before the new one starts,
            // and if the dialog is not confirmed the popup simply remains.
            void onSavedOrCancelled(object sender, EventArgs e)
            {
                if (selector.result)
                {
                    if (streamingContext.IsNativeStreamRunning)
                    {
                        var confirmationDialog = ConfirmationRedesigned.ShowPopup("There can only be ony active stream at a time. Do you want to stop this stream and start a new one?", "Start new stream", "Cancel", -1, -1);
                        confirmationDialog.Confirmed += (_s, _e) =>
                        {
                            LiveRoomInterface.LiveRoom_StopNativeStream();
                            StartStream(selector, popup);
                            if (integrationInput != null)
                            {
                                // Runs even when StartStream found no device id, because
                                // StartStream skips only the capture and the save.
                                StartIntegrationScreenShare(integrationInput.Value);
                            }
                        };
                    }
                    else
                    {
                        StartStream(selector, popup);
                        if (integrationInput != null)
                        {
                            StartIntegrationScreenShare(integrationInput.Value);
                        }
                    }
                }
                else
                {
                    popup.Close();
                }
            }

            void onClosed(object sender, EventArgs e)
            {
                // Detaches the handler when the popup closes, so a later SavedOrCancelled no
                // longer acts on the closed popup.
                selector.SavedOrCancelled -= onSavedOrCancelled;
            }

            selector.SavedOrCancelled += onSavedOrCancelled;
            popup.Closed += onClosed;

            // Shown without blocking, through the popup's dispatcher; the Start button state is
            // refreshed after the window is shown.
            popup.Dispatcher.Invoke(() => popup.Show());
            selector.UpdateStartButtonEnabled();
        }

        private void OnDevicesUpdated()
        {
            // A false result from loading the saved configuration arms the one-time reset that the
            // next metadata change performs.
            resetOnNextMetadataChange = !DeckLinkContext.LoadSavedConfiguration("");
            ReloadPreview();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(url);
        }

        private void DeckLinkStreamControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Device list refreshes reported by the properties panel re-apply the saved
            // configuration and restart the preview.
            PropertiesControl.OnDevicesUpdated += OnDevicesUpdated;
        }

        private void DeckLinkStreamControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DeckLinkPreviewControl.StopCapture();
            DeckLinkContext.ConfigurationFieldChanged -= DeckLinkStreamControl_OnFieldChanged;
        }

        private void DeckLinkStreamControl_OnFieldChanged(object sender, EventArgs e)
        {
            ReloadPreview();
        }

        /// <summary>
        /// Published when the 'Save' or 'Cancel' button is clicked.
        /// </summary>
        public event EventHandler SavedOrCancelled;

        /// <summary>
        /// The button state is updated first. Any running preview is stopped before a new one
        /// starts, and an invalid device field leaves the preview stopped.
        /// </summary>
        public void ReloadPreview()
        {
            UpdateStartButtonEnabled();

            if (DeckLinkContext == null)
                return;

            DeckLinkPreviewControl.StopCapture();

            if (DeckLinkContext.DeviceFieldIsInvalid)
                return;
          
            DeckLinkPreviewControl.StartDeckLinkCapture(DeckLinkContext.GetCurrentConfiguration());
        }

        public void StopPreview()
        {
            DeckLinkPreviewControl.StopCapture();
        }

        private void DeckLinkPreviewControl_OnOnMetadataChanged()
        {
            // Every metadata change clears this flag, whether or not a reset is pending.
            DeckLinkContext.AvoidOverrideConfigBitrate = false;

            if (resetOnNextMetadataChange)
            {
                resetOnNextMetadataChange = false;
                // Reloads the fields with true and restarts the preview using the values the
                // device has just reported.
                DeckLinkContext?.ReloadFieldsConfig(true);
                ReloadPreview();
            }
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            OnSaveOrCancel();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            OnSaveOrCancel();
        }

        private void OnSaveOrCancel()
        {
            SavedOrCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateStartButtonEnabled()
        {
            // Returns early while the XAML button is not yet assigned.
            if (startButton == null)
                return;
            // Start is enabled only while a device is selected.
            startButton.IsEnabled = DeckLinkContext.DeviceField.Selected != null;
        }

        private void ImportSettings_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = "fennodex filestream (*.ecc-decklink)|*.ecc-decklink";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling the dialog leaves the current settings untouched.
                DeckLinkContext.LoadSavedConfiguration(dialog.FileName);
            }
        }

        private void ExportSettings_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "fennodex filestream (*.ecc-decklink)|*.ecc-decklink";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Builds the same values StartStream saves, with the preview's matrix or BT709,
                // but writes them to the chosen file and does not check the device id first.
                var colorspace = DeckLinkContext.GetColorspace();
                colorspace.Matrix = DeckLinkPreviewControl.PreviewContext.YUVMatrix.ValueOr(ColorSpaceMatrix.BT709);
                NativeStreamDeckLinkConfiguration.Save(
                                                       DeckLinkContext.GetDeviceId(),
                                                       DeckLinkContext.GetDeviceName(),
                                                       DeckLinkContext.GetBitRate(),
                                                       DeckLinkContext.GetConnectionType(),
                                                       DeckLinkContext.GetDisplayMode(),
                                                       DeckLinkContext.GetPixelFormat(),
                                                       colorspace,
                                                       DeckLinkContext.GetAllowApproximateGamma(),
                                                       DeckLinkContext.GetEnablePixelWeaveScaling(),
                                                       DeckLinkContext.GetAudioChannelLayout(),
                                                       dialog.FileName);
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads DataContext directly; when it is not a DeckLinkStreamControlContext, the reset
            // does nothing.
            var context = DataContext as DeckLinkStreamControlContext;
            if (context != null)
            {
                context.ResetToDefaultSettings();
            }
        }
    }
}
