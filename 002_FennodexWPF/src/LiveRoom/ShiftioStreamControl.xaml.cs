/*
 * Walks the user through a Shift.io login and media link, then streams that link through the same
 * path as a URL file stream. The login button opens the browser and moves the state to
 * WaitingForLink. The pasted link is checked off the UI thread by the file selector context, and
 * only a readable link moves the state to LoggedIn. Start then hands that same file context to
 * FileStreamControl.StartStreamAfterConfirmation.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for ShiftioStreamControl.xaml
    /// </summary>
    public partial class ShiftioStreamControl : UserControl
    {
        /// <summary>
        /// Holds the selection that CheckVideoFile fills in, and Start streams from it.
        /// </summary>
        private readonly NativeStreamFileSelectorContext fileContext;
        /// <summary>
        /// Kept so that starting a stream or cancelling can close the window that hosts this
        /// control.
        /// </summary>
        private readonly PopupWindow popup;

        public ShiftioStreamControl(ShiftioStreamControlContext context, NativeStreamFileSelectorContext fileContext, PopupWindow popup)
        {
            ShiftioContext = context;
            this.fileContext = fileContext;
            this.popup = popup;
            InitializeComponent();
            // The stream settings panel binds to the file context, while the rest of the control
            // binds to ShiftioContext. This must run after InitializeComponent, because
            // StreamSettings does not exist before it.
            StreamSettings.DataContext = fileContext;
        }

        public ShiftioStreamControlContext ShiftioContext
        {
            get => DataContext as ShiftioStreamControlContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Opens the Shift.io popup on its login screen. The media is streamed as a URL source.
        /// </summary>
        public static void ShowPopup(bool streamOnly, StreamingContext streamingContext)
        {
            var popup = new PopupWindow();
            // Unlike FileStreamControl.ShowPopup, no saved NativeStreamFileConfiguration is loaded
            // here.
            var fileContext = new NativeStreamFileSelectorContext(streamOnly, LiveRoomInterface.FileSelectionType.URL, popup.Dispatcher, shiftIo: true);
            var selector = new ShiftioStreamControl(new ShiftioStreamControlContext(streamingContext), fileContext, popup);
            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;

            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Stream from Shift.io";
            popup.Width = 600;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popup.ResizeMode = ResizeMode.NoResize;
            popup.SizeToContent = SizeToContent.Height;

            popup.Dispatcher.Invoke(() => popup.Show());
        }

        /// <summary>
        /// Opens the login link in the browser and waits for the media link.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            BrowserLauncher.LaunchUrl(ShiftioContext.LoginLink);
            ShiftioContext.ShiftAppState = ShiftioStreamControlContext.AppState.WaitingForLink;
        }

        /// <summary>
        /// A media link whose metadata can be read leads to the stream settings.
        /// </summary>
        private void MediaLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The context and the text are read here on the UI thread, because WPF objects cannot
            // be read from the Task.Run thread.
            var context = ShiftioContext;
            var link = MediaLinkInput.Text.Trim();
            Task.Run(() =>
            {
                if (fileContext.CheckVideoFile(link))
                {
                    // The state change is marshalled back to the UI thread. If the check fails,
                    // the state stays at WaitingForLink.
                    Dispatcher.Invoke(() => context.ShiftAppState = ShiftioStreamControlContext.AppState.LoggedIn);
                }
            });
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // If a native stream is running, a declined confirmation leaves this popup open.
            FileStreamControl.StartStreamAfterConfirmation(fileContext, ShiftioContext.streamingContext, popup);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            popup.Close();
        }
    }
}
