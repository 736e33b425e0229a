/*
 * Shows a popup for one participant's volume and sends slider changes to the native live room
 * layer. ShowPopup creates a fresh instance, stores the given context as DataContext, positions it
 * against the main window and opens it. The slider handler later casts that DataContext back to
 * read the stream id, so the context passed in must stay a ParticipantAudioMixerContext.
 */
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;

namespace Fennodex.WPF.AudioMixer
{
    public partial class ParticipantAudioMixer
    {
        public static ParticipantAudioMixer ShowPopup(ParticipantAudioMixerContext context, int x, int y)
        {
            ParticipantAudioMixer participantAudioMixer = new ParticipantAudioMixer();

            participantAudioMixer.DataContext = context;

            // Passing -1 for both coordinates means no position was given, so the popup opens at
            // the mouse point, measured relative to the main window, instead of at absolute
            // coordinates.
            if (x == -1 && y == -1)
            {
                Point offset = GetRelMousePosition();

                participantAudioMixer.Placement = PlacementMode.Relative;
                participantAudioMixer.HorizontalOffset = offset.X;
                participantAudioMixer.VerticalOffset = offset.Y;
            }
            else
            {
                participantAudioMixer.Placement = PlacementMode.Absolute;
                participantAudioMixer.HorizontalOffset = x;
                participantAudioMixer.VerticalOffset = y;
            }

            participantAudioMixer.PlacementTarget = Application.Current.MainWindow;
            participantAudioMixer.IsOpen = true;

            return participantAudioMixer;
        }

        private static Point GetRelMousePosition()
        {
            Window window = System.Windows.Application.Current.MainWindow;
            return Mouse.GetPosition(window);
        }

        public ParticipantAudioMixer()
        {
            InitializeComponent();
        }

        private void ParticipantAudio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var context = (ParticipantAudioMixerContext)DataContext;
            // The id is copied to unmanaged ANSI memory for the native call and freed once it
            // returns; a slider value of 50 is sent as 0.5.
            var streamId = Marshal.StringToHGlobalAnsi(context.ParticipantStreamId);
            LiveRoomInterface.LiveRoom_VideoRoomSetParticipantVolume(streamId, e.NewValue / 100d);
            Marshal.FreeHGlobal(streamId);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
