using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for FileStreamControl.xaml
    /// </summary>
    public partial class FileStreamControl : UserControl
    {
        /// <summary>
        /// Set by the Start and Cancel buttons just before SavedOrCancelled fires.
        /// </summary>
        private bool result = false;

        public FileStreamControl(NativeStreamFileSelectorContext context)
        {
            FileContext = context;
            InitializeComponent();
            URLInput.Text = context.SelectedFilePathOrURL;
        }

        public NativeStreamFileSelectorContext FileContext
        {
            get => DataContext as NativeStreamFileSelectorContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Raised for both Start and Cancel; handlers read result to tell them apart.
        /// </summary>
        public event EventHandler SavedOrCancelled;

        /// <summary>
        /// Opens the file or URL stream popup with the settings last used for this source type.
        /// Start asks first when a native stream is already running and stops it.
        /// </summary>
        public static void ShowPopup(bool streamOnly, StreamingContext streamingContext, LiveRoomInterface.FileSelectionType selectionType)
        {
            var popup = new PopupWindow();
            var context = new NativeStreamFileSelectorContext(streamOnly, selectionType, popup.Dispatcher);
            context.SetFromConfiguration(NativeStreamFileConfiguration.Load(selectionType));
            var selector = new FileStreamControl(context);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;

            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = selectionType == LiveRoomInterface.FileSelectionType.LocalFile ? "Stream a file" : "Stream a URL";
            popup.Width = 600;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            popup.SizeToContent = SizeToContent.Height;

            // The saved source is read again for its defaults, keeping the loaded selections.
            var savedPath = context.SelectedFilePathOrURL;
            if (savedPath != "")
            {
                Task.Run(() => context.CheckVideoFile(savedPath, false, false));
            }

            EventHandler onSavedOrCancelled = (sender, e) =>
            {
                if (selector.result)
                {
                    StartStreamAfterConfirmation(context, streamingContext, popup);
                }
                else
                {
                    popup.Close();
                }
            };

            selector.SavedOrCancelled += onSavedOrCancelled;
            popup.Closed += (sender, e) => selector.SavedOrCancelled -= onSavedOrCancelled;

            popup.Dispatcher.Invoke(() => popup.Show());
        }

        /// <summary>
        /// Starts the stream, first asking to stop a running native stream. A declined
        /// confirmation leaves the popup open.
        /// </summary>
        internal static void StartStreamAfterConfirmation(NativeStreamFileSelectorContext context, StreamingContext streamingContext, PopupWindow popup)
        {
            if (streamingContext.IsNativeStreamRunning)
            {
                var confirmation = ConfirmationRedesigned.ShowPopup("There can only be ony active stream at a time. Do you want to stop this stream and start a new one?", "Start new stream", "Cancel");
                confirmation.Confirmed += (_s, _e) =>
                {
                    LiveRoomInterface.LiveRoom_StopNativeStream();
                    StartStream(context, popup);
                };
            }
            else
            {
                StartStream(context, popup);
                streamingContext.IsNativeStreamRunning = true;
            }
        }

        /// <summary>
        /// Starts playback of the chosen file or URL, saves the settings for the next opening and
        /// closes the popup.
        /// </summary>
        private static void StartStream(NativeStreamFileSelectorContext context, PopupWindow popup)
        {
            LiveRoomInterface.LiveRoom_StartNativeStreamFileCapture(
                context.SelectionType,
                context.SelectedFilePathOrURL,
                context.FileName,
                context.GetSelectedFileFrameRate(),
                context.GetSelectedFileResolutionSize(),
                NativeStreamFileSelectorContext.MinBitRate,
                context.GetSelectedFileBitRate(),
                context.GetSelectedPixelFormat(),
                context.GetSelectedAudioSampleRate(),
                context.GetSelectedAudioChannelLayout(),
                context.GetDefaultColorSpace(),
                context.GetUseHardwareAcceleration(),
                context.GetSelectedPlaybackControlPrivileges());

            new NativeStreamFileConfiguration(context.SelectionType).Save(
                context.SelectedFilePathOrURL,
                context.GetSelectedFileResolutionSize(),
                context.GetSelectedFileFrameRate(),
                context.GetSelectedFileBitRate(),
                context.GetSelectedPixelFormat(),
                context.GetSelectedAudioSampleRate(),
                context.GetSelectedAudioChannelLayout(),
                context.GetSelectedPlaybackControlPrivileges(),
                context.GetUseHardwareAcceleration());

            popup.Close();
        }

        /// <summary>
        /// A picked file becomes the selection once its metadata can be read.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var context = FileContext;
                var path = dialog.FileName;
                Task.Run(() => context.CheckVideoFile(path));
            }
        }

        /// <summary>
        /// The typed URL becomes the selection once its metadata can be read.
        /// </summary>
        private void CheckURLButton_Click(object sender, RoutedEventArgs e)
        {
            var context = FileContext;
            var url = URLInput.Text.Trim();
            Task.Run(() => context.CheckVideoFile(url));
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            SavedOrCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            SavedOrCancelled?.Invoke(this, EventArgs.Empty);
        }
    }
}
