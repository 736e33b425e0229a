/*
 * Shows a popup where the user picks capture devices and settings, previews them live and then
 * starts a stream with them. The constructor fills the selector context from the stored
 * configuration and hooks ConfigurationFieldChanged, so each change restarts the preview and
 * rechecks the Start button. Start and Cancel both set the private result flag and then raise
 * SavedOrCancelled. The handler that ShowPopup attaches reads that flag and either stops the
 * preview, starts the native capture and saves the settings, or just closes. Import and Export
 * load and save the same settings through a file the user picks.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fennodex.WPF.LiveRoom
{
    public partial class DeviceStreamControl : UserControl
    {
        public DeviceStreamControl(NativeStreamDeviceSelectorContext context)
        {
            DeviceContext = context;
            // The context is filled before InitializeComponent, so the XAML is built over a
            // DataContext that already holds the restored selections.
            var nativeStreamDeviceConfiguration = NativeStreamDeviceConfiguration.Load(
                LiveRoomInterface.DeviceSelectionType.AnyDevice, "");
            DeviceContext.SetFromConfiguration(nativeStreamDeviceConfiguration);

            InitializeComponent();

            //When we finish selecting things, start doing preview.
            DeviceContext.ConfigurationFieldChanged += NativeStreamDeviceSelector_PropertyChanged;
            // The event only fires on later changes, so the handler is run once by hand; null
            // arguments are fine because it reads neither.
            NativeStreamDeviceSelector_PropertyChanged(null, null);
        }

        /// <summary>
        /// Backed by DataContext itself, so the bindings and this code share one object; the getter
        /// gives null if DataContext holds another type.
        /// </summary>
        public NativeStreamDeviceSelectorContext DeviceContext
        {
            get => DataContext as NativeStreamDeviceSelectorContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Written by the Start and Cancel clicks just before SavedOrCancelled fires, and read by
        /// the popup's handler to tell which button raised it.
        /// </summary>
        private bool result = false;

        private static void StartStream(DeviceStreamControl selector, PopupWindow popup)
        {
            // The preview is stopped before the stream capture starts on the same video and audio
            // ids.
            selector.StopPreview();

            // Unlike StartPreview, this call also passes NativeStreamSelectorUtils.MinBitRate,
            // right before the selected bit rate.
            LiveRoomInterface.LiveRoom_StartStreamDeviceCapture(LiveRoomInterface.DeviceSelectionType.AnyDevice,
                    selector.DeviceContext.GetSelectedVideoCaptureId(), selector.DeviceContext.GetSelectedAudioCaptureId(), selector.DeviceContext.GetSelectedDeviceFrameRate(),
                    NativeStreamSelectorUtils.MinBitRate, selector.DeviceContext.GetSelectedDeviceBitRate(), selector.DeviceContext.GetSelectedPixelFormat(),
                    selector.DeviceContext.GetSelectedColorspace(),
                    selector.DeviceContext.GetSelectedQuality(), selector.DeviceContext.GetSelectedAudioChannelLayout());
            // The constructor loads with the same kind and path argument, so the next popup starts
            // from the selections saved here.
            var configuration = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.AnyDevice);
            configuration.Save(
                selector.DeviceContext.GetSelectedCameraName(), selector.DeviceContext.GetSelectedMicrophoneName(), selector.DeviceContext.GetSelectedQuality(),
                        selector.DeviceContext.GetSelectedDeviceBitRate(), selector.DeviceContext.GetSelectedDeviceFrameRate(), selector.DeviceContext.GetSelectedPixelFormat(),
                        selector.DeviceContext.GetSelectedColorspace(), selector.DeviceContext.GetSelectedAudioChannelLayout(), "");
            popup.Close();
        }

        /// <summary>
        /// Each call makes a new context and control. Show returns at once, so the stream is
        /// started later from the SavedOrCancelled handler, not here.
        /// </summary>
        public static void ShowPopup()
        {
            var selectorContext = new NativeStreamDeviceSelectorContext();
            PopupWindow popup = new PopupWindow(false);
            var selector = new DeviceStreamControl(selectorContext);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;
            // Index 0 puts the selector ahead of any children MainGrid already holds.
            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream other devices";
            popup.Width = 800;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            // The width stays fixed at 800 while the height follows the content.
            popup.SizeToContent = SizeToContent.Height;

            // One handler serves both buttons: when result is true, StartStream runs and closes
            // the popup itself; otherwise the popup only closes.
            EventHandler onSavedOrCancelled = (sender, e) =>
            {
                if(selector.result)
                {
                    StartStream(selector, popup);
                }
                else
                {
                    popup.Close();
                }
            };
            
            selector.SavedOrCancelled += onSavedOrCancelled;
            // Detaching on close means the control's event no longer holds this handler or the
            // popup it captures.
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
        /// The preview runs while the control is in the visual tree: Loaded starts it and Unloaded
        /// stops it.
        /// </summary>
        private void DeviceStreamControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            StartPreview();
            UpdateStartButtonEnabled();
        }

        private void DeviceStreamControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            StopPreview();
        }

        /// <summary>
        /// This handler is shared by the constructor, ConfigurationFieldChanged and, after an
        /// import, PropertyChanged, and it ignores both arguments.
        /// </summary>
        private void NativeStreamDeviceSelector_PropertyChanged(object sender, EventArgs e)
        {
            StartPreview();
            UpdateStartButtonEnabled();
        }

        private void StartPreview()
        {
            DeviceStreamPreview.StartDeviceCapture(LiveRoomInterface.DeviceSelectionType.AnyDevice, DeviceContext.GetSelectedVideoCaptureId(), DeviceContext.GetSelectedAudioCaptureId(), DeviceContext.GetSelectedDeviceFrameRate(), DeviceContext.GetSelectedDeviceBitRate(), DeviceContext.GetSelectedPixelFormat(), DeviceContext.GetSelectedColorspace(), DeviceContext.GetSelectedQuality(), DeviceContext.GetSelectedAudioChannelLayout());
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
            // The null check covers calls made before the XAML field exists. Start is enabled only
            // when at least one video option and one audio option are listed.
            if (startButton != null)
                startButton.IsEnabled = DeviceContext.VideoDeviceField.Options.Count > 0 && DeviceContext.AudioDeviceField.Options.Count > 0;
        }

        private void ImportSettings_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";
            // Any result other than OK leaves the current selections unchanged.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var nativeStreamDeviceConfiguration = NativeStreamDeviceConfiguration.Load(LiveRoomInterface.DeviceSelectionType.AnyDevice, ofd.FileName);
                DeviceContext.SetFromConfiguration(nativeStreamDeviceConfiguration);

                // Hooking PropertyChanged too means later changes the context reports also restart
                // the preview and recheck Start.
                DeviceContext.PropertyChanged += NativeStreamDeviceSelector_PropertyChanged;
            }
        }

        private void ExportSettings_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.Filter = "fennodex filestream (*.ecc-device)|*.ecc-device";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var configuration = new NativeStreamDeviceConfiguration(LiveRoomInterface.DeviceSelectionType.AnyDevice);
                // This saves the same fields StartStream stores, but to the file the user chose.
                configuration.Save(DeviceContext.GetSelectedCameraName(), DeviceContext.GetSelectedMicrophoneName(), DeviceContext.GetSelectedQuality(), DeviceContext.GetSelectedDeviceBitRate(), DeviceContext.GetSelectedDeviceFrameRate(), DeviceContext.GetSelectedPixelFormat(), DeviceContext.GetSelectedColorspace(), DeviceContext.GetSelectedAudioChannelLayout(), sfd.FileName);
            }
        }
    }
}
