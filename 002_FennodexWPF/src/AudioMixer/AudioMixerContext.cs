using System.ComponentModel;

namespace Fennodex.WPF.AudioMixer
{
    /// <summary>
    /// Context object for <see cref="AudioMixer"/>
    /// </summary>
    public class AudioMixerContext : INotifyPropertyChanged
    {
        private double participantVolume;
        private double streamVolume;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The volume of participants (localized audio)
        /// </summary>
        public double ParticipantVolume
        {
            get { return participantVolume; }
            set { participantVolume = value; OnPropertyChanged("ParticipantVolume"); }
        }

        /// <summary>
        /// The volume of the stream
        /// </summary>
        public double StreamVolume
        {
            get { return streamVolume; }
            set { streamVolume = value; OnPropertyChanged("StreamVolume"); }
        }

        private bool isStreamEnabled;

        /// <summary>
        /// Whether the stream is enabled or not (enables the control)
        /// </summary>
        public bool IsStreamEnabled
        {
            get { return isStreamEnabled; }
            set { isStreamEnabled = value; OnPropertyChanged("IsStreamEnabled"); }
        }

        /// <summary>
        /// Participants start at full volume and the stream starts muted and disabled.
        /// </summary>
        public AudioMixerContext()
        {
            ParticipantVolume = 100;
            StreamVolume = 0;
            // This writes the field directly, so no change notification is raised; nothing can be
            // subscribed yet anyway.
            isStreamEnabled = false;
        }

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
