using System.ComponentModel;

namespace Fennodex.WPF.AudioMixer
{
    /// <summary>
    /// Context object for <see cref="ParticipantAudioMixer"/>: one participant's stream and volume
    /// </summary>
    public class ParticipantAudioMixerContext : INotifyPropertyChanged
    {
        private double participantVolume;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The volume of the participant, 0 to 100
        /// </summary>
        public double ParticipantVolume
        {
            get { return participantVolume; }
            set { participantVolume = value; OnPropertyChanged("ParticipantVolume"); }
        }

        /// <summary>
        /// The participant's display name
        /// </summary>
        public string ParticipantName { get; set; }

        /// <summary>
        /// The id of the participant's stream, handed back to the native volume call
        /// </summary>
        public string ParticipantStreamId { get; set; }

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
