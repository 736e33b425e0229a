/*
 * Shows a modal popup holding this control and focuses the name box when it loads. On Start it
 * passes the typed name and the public flag given at construction to LiveRoomInterface, then
 * closes the popup.
 */
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Asks for the name of a live recording and sends the start request. Cancelling sends
    /// nothing.
    /// </summary>
    public partial class StartRecording : UserControl
    {
        private readonly bool isPublic;
        /// <summary>
        /// Set by ShowPopup before the dialog opens. It stays null when the control is built some
        /// other way, and then the buttons close nothing.
        /// </summary>
        private PopupWindow parentWindow;

        public StartRecording(bool isPublic)
        {
            InitializeComponent();
            this.isPublic = isPublic;
        }

        public static void ShowPopup(bool isPublic)
        {
            var page = new PopupWindow(false);
            var panel = new StartRecording(isPublic);
            panel.parentWindow = page;
            // Index 0 puts the panel first among the grid's children, so elements the window
            // already holds draw above it.
            page.MainGrid.Children.Insert(0, panel);
            page.Title = "Start recording";
            page.Width = 400;
            page.Height = 180;
            page.Owner = Application.Current.MainWindow;
            page.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Blocks until Start or Cancel closes the window.
            page.ShowDialog();
        }

        private void StartRecording_Loaded(object sender, RoutedEventArgs e)
        {
            RecordingNameInput.Focus();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            LiveRoomInterface.LiveRoom_LiveRecordingStartRequest(RecordingNameInput.Text, isPublic);
            parentWindow?.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            parentWindow?.Close();
        }
    }
}
