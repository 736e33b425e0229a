/*
 * Shows a popup for an Elgato capture source. The user picks devices and settings, watches a live
 * preview and then starts a stream. The constructor loads the stored configuration for the Elgato
 * kind into the selector context and hooks ConfigurationFieldChanged, so each change restarts the
 * preview and rechecks the Start button. Start and Cancel both set the private result flag and
 * then raise SavedOrCancelled, and the handler ShowPopup attaches reads that flag. If it is set,
 * StartStream stops the preview, swaps in the colour matrix the preview reports, starts the native
 * capture, saves the settings and closes the popup. Import and Export move the same settings
 * through a user-chosen file.
 */
using Fennodex.UI.NativeMethods.Configuration;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Fennodex.WPF.LiveRoom
{
    public partial class ElgatoStreamControl : UserControl
    {
        public ElgatoStreamControl(NativeStreamElgatoSelectorContext context)
        {
            DeviceContext = context;

            var nativeStreamDeviceConfiguration = NativeStreamDeviceConfiguration.Load(
                LiveRoomInterface.DeviceSelectionType.Elgato, "");
            // Filled before InitializeComponent, so the XAML is built over a DataContext that
            // already carries the restored Elgato selections.
            DeviceContext.SetFromConfiguration(nativeStreamDeviceConfiguration);

            InitializeComponent();

            //When we finish selecting things, start doing preview.
            DeviceContext.ConfigurationFieldChanged += NativeStreamDeviceSelector_PropertyChanged;
            // Run once directly because the event only reports later changes; the handler reads
            // neither argument, so nulls are fine.
            NativeStreamDeviceSelector_PropertyChanged(null, null);
        }

        /// <summary>
        /// The context lives in DataContext, so bindings and code share it; the getter yields null
        /// if DataContext holds another type.
        /// </summary>
        public NativeStreamElgatoSelectorContext DeviceContext
        {
            get => DataContext as NativeStreamElgatoSelectorContext;
            set => DataContext = value;
        }

        /// <summary>
        /// True after Start, false after Cancel; read by the popup's handler to pick between
        /// streaming and just closing.
        /// </summary>
        private bool result = false;

        private static void StartStream(ElgatoStreamControl selector, PopupWindow popup)
        {
            // The preview is stopped before the capture starts, but its PreviewContext is still
            // read afterwards for the matrix.
            selector.StopPreview();

            var colorspace = selector.DeviceContext.GetSelectedColorspace();
            // If YUVMatrix has a value from the preview, it replaces the selected matrix;
            // otherwise BT709 is used. This adjusted colorspace feeds both the capture and the
            // saved settings.
            colorspace.Matrix = selector.DeviceStreamPreview.PreviewContext.YUVMatrix.ValueOr(ColorMatrixCoefficients.BT709);

            // This call adds NativeStreamElgatoSelectorContext.MinBitRate before the selected bit
            // rate, which StartPreview does not pass.
            LiveRoomInterface.LiveRoom_StartStreamDeviceCapture(LiveRoomInterface.DeviceSelectionType.Elgato,
                    selector.DeviceContext.GetSelectedVideoCaptureId(), selector.DeviceContext.GetSelectedAudioCaptureId(), selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    NativeStreamElgatoSelectorContext.MinBitRate, selector.DeviceContext.GetSelectedDeviceBitRate(), selector.DeviceContext.GetSelectedPixelFormat(),
                    colorspace,
                    selector.DeviceContext.GetSelectedQuality(), selector.DeviceContext.GetSelectedAudioChannelLayout());
            // The constructor loads with the same Elgato kind and path argument, so the next popup
            // restores these values, including the adjusted matrix.
            var configuration = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.Elgato);
            configuration.Save(selector.DeviceContext.GetSelectedCameraName(), selector.DeviceContext.GetSelectedMicrophoneName(),
                                     selector.DeviceContext.GetSelectedQuality(), selector.DeviceContext.GetSelectedDeviceBitRate(), selector.DeviceContext.GetSelectedDeviceFrameRate(),
                                     selector.DeviceContext.GetSelectedPixelFormat(),
                                     colorspace, selector.DeviceContext.GetSelectedAudioChannelLayout(), "");
            popup.Close();
        }

        /// <summary>
        /// Each call builds a new context and control. Show returns at once, so streaming begins
        /// later in the SavedOrCancelled handler.
        /// </summary>
        public static void ShowPopup()
        {
            var selectorContext = new NativeStreamElgatoSelectorContext();
            PopupWindow popup = new PopupWindow(false);
            var selector = new ElgatoStreamControl(selectorContext);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;
            // Index 0 places the control ahead of any children already in MainGrid.
            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream Elgato (beta)";
            popup.Width = 800;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            // The width is fixed at 800 and the height sizes to the content.
            popup.SizeToContent = SizeToContent.Height;

            // One handler serves both buttons: StartStream closes the popup itself when result is
            // true; otherwise the popup is closed directly.
            EventHandler onSavedOrCancelled = (sender, e) =>
            {
                if (selector.result)
                {
                    StartStream(selector, popup);
                }
                else
                {
                    popup.Close();
                }
            };

            selector.SavedOrCancelled += onSavedOrCancelled;
            // Detaching on close keeps the control's event from holding the handler and its
            // captured popup.
            popup.Closed += (sender, e) =>
            {
                selector.SavedOrCancelled -= onSavedOrCancelled;
            };
            popup.Dispatcher.Invoke(() =>
            {
                popup.Show();
            });
        }

        /// <summary>
        /// Loaded starts the preview and Unloaded stops it, so capture runs only while the control
        /// is in the tree.
        /// </summary>
        private void ElgatoStreamControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            StartPreview();
            UpdateStartButtonEnabled();
        }

        private void ElgatoStreamControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            StopPreview();
        }

        /// <summary>
        /// Used by the constructor, ConfigurationFieldChanged and, after an import,
        /// PropertyChanged; both arguments are ignored.
        /// </summary>
        private void NativeStreamDeviceSelector_PropertyChanged(object sender, EventArgs e)
        {
            StartPreview();
            UpdateStartButtonEnabled();
        }

        private void StartPreview()
        {
            // Here the preview receives the selected colorspace unchanged; only StartStream swaps
            // in the detected matrix.
            DeviceStreamPreview.StartDeviceCapture(LiveRoomInterface.DeviceSelectionType.Elgato, DeviceContext.GetSelectedVideoCaptureId(), DeviceContext.GetSelectedAudioCaptureId(), DeviceContext.GetSelectedDeviceFrameRate(), DeviceContext.GetSelectedDeviceBitRate(), DeviceContext.GetSelectedPixelFormat(), DeviceContext.GetSelectedColorspace(), DeviceContext.GetSelectedQuality(), DeviceContext.GetSelectedAudioChannelLayout());
        }

        public void StopPreview()
        {
            DeviceStreamPreview.StopCapture();
        }

        public event EventHandler SavedOrCancelled;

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
            // The guard covers calls before the XAML field is set. Start is enabled only when
            // there is at least one video option and one audio option.
            if (startButton != null)
                startButton.IsEnabled = DeviceContext.VideoDeviceField.Options.Count > 0 && DeviceContext.AudioDeviceField.Options.Count > 0;
        }

        private void ImportSettings_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";
            // Unless the dialog returns OK, nothing is loaded and the selections stay as they
            // were.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var nativeStreamDeviceConfiguration = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.Elgato, ofd.FileName);
                DeviceContext.SetFromConfiguration(nativeStreamDeviceConfiguration);

                // After an import, PropertyChanged also restarts the preview and rechecks Start.
                DeviceContext.PropertyChanged += NativeStreamDeviceSelector_PropertyChanged;
            }
        }

        private void ExportSettings_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var configuration = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.Elgato);
                // This saves the selected colorspace as is, without the preview's matrix that
                // StartStream applies.
                configuration.Save(DeviceContext.GetSelectedCameraName(), DeviceContext.GetSelectedMicrophoneName(), DeviceContext.GetSelectedQuality(), DeviceContext.GetSelectedDeviceBitRate(), DeviceContext.GetSelectedDeviceFrameRate(), DeviceContext.GetSelectedPixelFormat(), DeviceContext.GetSelectedColorspace(), DeviceContext.GetSelectedAudioChannelLayout(), sfd.FileName);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute form of the link's URI is handed to BrowserLauncher to open.
            String url = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(url);
        }
    }
}
