/*
 * Hosts a popup control for choosing a network video source, previewing it, tuning its stream
 * settings and starting a native stream. ShowPopup builds the control inside a PopupWindow and
 * listens for SavedOrCancelled, which the Start and Cancel buttons raise after setting the private
 * result flag. On Start, the handler either asks to replace a running stream or calls StartStream,
 * which stops the preview, starts native capture and saves the settings. Loading the control
 * starts source discovery, whose native callback hands source lists to the UI thread; unloading
 * stops discovery and the preview. Preview events feed the detected resolution and frame rate back
 * into the context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using Fennodex.WPF.Controls;
using Forms = System.Windows.Forms;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for NDIStreamControl.xaml
    /// </summary>
    public partial class NDIStreamControl : UserControl
    {
        /// <summary>
        /// ulong.MaxValue means no discovery is running; StartNDISourceDiscovery only starts one
        /// while the field holds this value, and StopNDISourceDiscovery only stops one when it does
        /// not.
        /// </summary>
        private ulong ndiSourceDiscoveryId = ulong.MaxValue;
        /// <summary>
        /// The delegate handed to native discovery is kept in a field so the garbage collector
        /// cannot reclaim it while native code may still call it.
        /// </summary>
        private WebRTC.NetworkSourceUpdatedCallback networkSourceUpdatedCallback;

        /// <summary>
        /// Start sets this to true and Cancel sets it to false just before SavedOrCancelled fires;
        /// ShowPopup's handler reads it to choose between starting a stream and simply closing.
        /// </summary>
        private bool result = false;

        public event EventHandler SavedOrCancelled;

        /// <summary>
        /// Typed view of DataContext; it yields null when DataContext holds any other type.
        /// </summary>
        public NativeStreamNDISelectorContext NDIContext
        {
            get => DataContext as NativeStreamNDISelectorContext;
            set => DataContext = value;
        }

        /// <summary>
        /// An empty source name skips both the native start and the save, but the popup is closed
        /// in every case. The preview is stopped before capture starts, and the same values read
        /// from the context are passed to both the native call and the saved configuration.
        /// </summary>
        private static void StartStream(NDIStreamControl selector, PopupWindow popup)
        {
            string sourceName = selector.NDIContext.GetSourceName();

            if (!string.IsNullOrEmpty(sourceName))
            {
                selector.StopPreview();
                LiveRoom_StartNativeStreamNetworkCapture(
                    sourceName,
                    selector.NDIContext.GetFramerate(),
                    selector.NDIContext.GetResolution(),
                    NativeStreamNDISelectorContext.MinBitRate, // This is the default MIN BITRATE
                    selector.NDIContext.GetBitRate(),
                    selector.NDIContext.GetBandwidth(),
                    selector.NDIContext.GetColorFormat(),
                    selector.NDIContext.GetColorSpaceRange()
                );

                // Save selected NDI source and its settings to local configuration file
                NativeStreamNDIConfiguration.Save(sourceName,
                    selector.NDIContext.GetResolution(),
                    selector.NDIContext.GetFramerate(),
                    selector.NDIContext.GetBitRate(),
                    selector.NDIContext.GetBandwidth(),
                    selector.NDIContext.GetColorFormat(),
                    selector.NDIContext.GetColorSpaceRange()
                    );
            }

            // Stream has been started or user cancelled the operation. In either case,
            // we close the popup dialog.
            popup.Close();
        }

        /// <summary>
        /// The selector is inserted as the first child of the popup's grid. Width is fixed at 800,
        /// and the height follows the content because SizeToContent is Height.
        /// </summary>
        public static void ShowPopup(StreamingContext streamingContext)
        {
            var context = new NativeStreamNDISelectorContext();
            var popup = new PopupWindow(false);
            var selector = new NDIStreamControl(context);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;
            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream NDI®";
            popup.Width = 800;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            popup.SizeToContent = SizeToContent.Height;

            // CallBack for the call from update state change (if selected config is valid).
            EventHandler onSavedOrCancelled = (sender, e) =>
            {
                if (selector.result)
                {
                    // When a stream is already running, nothing starts until the user confirms.
                    // Confirming stops the current stream and then starts the new one; declining
                    // leaves this popup open.
                    if (streamingContext.IsNativeStreamRunning)
                    {
                        var confirmationPopup = ConfirmationRedesigned.ShowPopup("There can only be ony active stream at a time. Do you want to stop this stream and start a new one?", "Start new stream", "Cancel");
                        confirmationPopup.Confirmed += (_s, _e) =>
                        {
                            LiveRoom_StopNativeStream();
                            StartStream(selector, popup);
                        };
                    }
                    else
                    {
                        StartStream(selector, popup);
                        streamingContext.IsNativeStreamRunning = true;
                    }
                }
                else
                {
                    // Cancel closes the popup without touching any stream.
                    popup.Close();
                }
            };

            // Detaching on Closed stops a later SavedOrCancelled from reaching a handler whose
            // popup has already closed.
            EventHandler removeCallback = (sender, e) =>
            {
                selector.SavedOrCancelled -= onSavedOrCancelled;
            };

            // Subscribe to "SavedordCancelled" event to remove the callback before popup close.
            selector.SavedOrCancelled += onSavedOrCancelled;
            popup.Closed += removeCallback;

            // Dispatcher.Invoke runs the Show call synchronously on the popup's own dispatcher
            // thread.
            popup.Dispatcher.Invoke((Action)(() =>
            {
                popup.Show();
            }));
        }

        /// <summary>
        /// The subscription keeps the Start button in step with the source selection;
        /// UpdateStartButtonEnabled tolerates being called before InitializeComponent has created
        /// the button.
        /// </summary>
        public NDIStreamControl(NativeStreamNDISelectorContext context)
        {
            NDIContext = context;
            NDIContext.SelectedSourceChanged += NativeStreamPreview_SelectedSourceChanged;
            InitializeComponent();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(url);
        }

        /// <summary>
        ///  Refreshing NDI Source preview with the selected one and new bandwidth setting.
        /// </summary>
        private void SourceOrBandwidthSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The current preview is always stopped. A new preview starts only when a source name
            // is selected, using the current bandwidth, color format and color range.
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                // Stop current preview then start new peview with the selected
                // new source and bandwidth
                if (NativeStreamPreview != null)
                {
                    NativeStreamPreview.StopCapture();
                }

                var ndiSource = context.GetSourceName();
                var ndiBandwidth = context.GetBandwidth();
                var selectedColorSpaceRange = context.GetColorSpaceRange();
                var selectedColorFormat = context.GetColorFormat();

                if (!string.IsNullOrEmpty(ndiSource))
                {
                    NativeStreamPreview.StartNDICapture(ndiSource, ndiBandwidth, selectedColorFormat, selectedColorSpaceRange);
                }

            }
        }
        /// <summary>
        /// Discovery and the preview are stopped, and the selected source is cleared in the
        /// context.
        /// </summary>
        private void NDIStreamControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            StopNDISourceDiscovery();
            NativeStreamPreview.StopCapture();
            
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.SourcesField.Selected = null;
            }
        }

        private void NDIStreamControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Saved settings are applied only when they name a source; otherwise the context keeps
            // its current values. The Start button is then refreshed to match.
            StartNDISourceDiscovery();
            // Load NDI source config from local storage
            NativeStreamNDIConfiguration ndiConfig = NativeStreamNDIConfiguration.Load("");
            if (!string.IsNullOrEmpty(ndiConfig.SourceName))
            {
                NDIContext.SetFromConfiguration(ndiConfig);
            }

            UpdateStartButtonEnabled();
        }

        /// <summary>
        /// The height reported by the preview is passed to the context, which maps it to the
        /// closest resolution option.
        /// </summary>
        private void NativeStreamPreview_OnResolutionUpdated(int newHeight)
        {
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.SetClosestResolution(newHeight);
            }
        }

        /// <summary>
        /// The reported rate becomes the default, and its string form is written to Framerate, so
        /// 29.97 appears as "29.97".
        /// </summary>
        private void NativeStreamPreview_OnFrameRateUpdated(double newFPS)
        {
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.DefaultFramerate = newFPS;
                context.Framerate = context.DefaultFramerate.ToString();
            }
        }

        private void NativeStreamPreview_SelectedSourceChanged(object sender, EventArgs e)
        {
            UpdateStartButtonEnabled();
        }

        /// <summary>
        /// The native list is converted to managed strings inside the callback. BeginInvoke then
        /// queues the context update on the UI thread without blocking the native caller.
        /// </summary>
        private void OnNDISourcesUpdated(IntPtr list)
        {
            var managedList = InteropHelpers.ConvertStringList(list);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                NDIContext.UpdateSources(managedList);
            }));
        }

        /// <summary>
        /// Repeated calls while discovery is running do nothing.
        /// </summary>
        private void StartNDISourceDiscovery()
        {
            if (ndiSourceDiscoveryId == ulong.MaxValue)
            {
                networkSourceUpdatedCallback = new WebRTC.NetworkSourceUpdatedCallback(OnNDISourcesUpdated);
                ndiSourceDiscoveryId = WebRTC.WebRTC_StartNativeStreamNetworkSourceDiscovery(networkSourceUpdatedCallback);
            }
        }

        private void StopNDISourceDiscovery()
        {
            if (ndiSourceDiscoveryId != ulong.MaxValue)
            {
                networkSourceUpdatedCallback = null;
                WebRTC.WebRTC_StopNativeStreamNetworkSourceDiscovery(ndiSourceDiscoveryId);
            }
        }

        public void StopPreview()
        {
            NativeStreamPreview.StopCapture();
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

        /// <summary>
        /// startButton is null until InitializeComponent has run, so early calls return without
        /// doing anything.
        /// </summary>
        private void UpdateStartButtonEnabled()
        {
            if (startButton == null)
                return;

            startButton.IsEnabled = NDIContext.GetSourceName() != string.Empty;
        }

        /// <summary>
        /// The chosen file is loaded with the same Load used at startup, its values are applied to
        /// the context, and the Start button is refreshed.
        /// </summary>
        private void ImportSettings_Click (object sender, RoutedEventArgs e)
        {
            var dialog = new Forms.OpenFileDialog();
            dialog.Filter = "fennodex filestream (*.ecc-ndi)|*.ecc-ndi";
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            { 
                NativeStreamNDIConfiguration config = NativeStreamNDIConfiguration.Load(dialog.FileName);
                NDIContext.SetFromConfiguration(config);
                NDIContext.SelectedSourceChanged += NativeStreamPreview_SelectedSourceChanged;
                UpdateStartButtonEnabled();
            }
        }

        /// <summary>
        /// The current settings are written to the chosen path through the Save overload that takes
        /// a file name.
        /// </summary>
        private void ExportSettings_Click (object sender, RoutedEventArgs e)
        {
            var dialog = new Forms.SaveFileDialog();
            dialog.Filter = "fennodex filestream (*.ecc-ndi)|*.ecc-ndi";
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            { 
                NativeStreamNDIConfiguration.Save(NDIContext.GetSourceName(),
                    NDIContext.GetResolution(),
                    NDIContext.GetFramerate(),
                    NDIContext.GetBitRate(),
                    NDIContext.GetBandwidth(),
                    NDIContext.GetColorFormat(),
                    NDIContext.GetColorSpaceRange(),
                    dialog.FileName
                  );
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.ResetToDefaultSettings();
            }
        }

        /// <summary>
        /// New preview metadata clears the context's AvoidOverrideConfigBitrate flag.
        /// </summary>
        private void NativeStreamPreview_OnMetadataChanged()
        {
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.AvoidOverrideConfigBitrate = false;
            }
        }

        /// <summary>
        /// This only marks the bitrate as changed by the user; the bitRate value itself is not used
        /// here.
        /// </summary>
        private void BitrateSelector_UserModifiedBitRate(object sender, int bitRate)
        {
            if (DataContext is NativeStreamNDISelectorContext context)
            {
                context.bitRateOverridenByUser = true;
            }
        }
    }
}
