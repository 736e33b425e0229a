using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.AudioMixer
{
    /// <summary>
    /// Interaction logic for AudioMixer.xaml
    /// </summary>
    public partial class AudioMixer : UserControl
    {
        public AudioMixer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Context object wrapping this view
        /// </summary>
        public AudioMixerContext AudioMixerContext
        {
            // Null when DataContext is not an AudioMixerContext.
            get { return this.DataContext as AudioMixerContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Raised when the participant volume is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParticipantAudio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's new value is sent: the two-way binding updates the context only after
            // this event. It runs 0 to 100, and the native call gets a fraction, e.g. 75 is 0.75.
            LiveRoomInterface.LiveRoom_VideoRoomSetParticipantsVolume(e.NewValue / 100.0);
        }

        /// <summary>
        /// Raised when the stream audio is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StreamsAudio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same scaling as the participant volume, e.g. 40 is sent as 0.4.
            LiveRoomInterface.LiveRoom_VideoRoomSetStreamsVolume(e.NewValue / 100.0);
        }

        /// <summary>
        /// Shows the mixer modally over the main window and returns false when the dialog result is
        /// null.
        /// </summary>
        public static bool ShowPopup(AudioMixerContext context)
        {
            var popup = new PopupWindow(true);
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The mixer goes in at index 0, below any children the popup grid already holds.
            var mixer = new Fennodex.WPF.AudioMixer.AudioMixer() { DataContext = context, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            popup.MainGrid.Children.Insert(0, mixer);
            popup.Title = "Audio Mixer";
            popup.Width = 285;
            popup.Height = 250;
            popup.ResizeMode = ResizeMode.NoResize;

            popup.Closed += (sender, e) =>
            {
            };

            bool? result = false;
            popup.Dispatcher.Invoke(() => { result = popup.ShowDialog(); });
            // ShowDialog returns a nullable result, and a null result counts as false.
            return result ?? false;
        }
    }
}
