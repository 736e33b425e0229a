/*
 * Holds the room link typed into the join-with-link form and a Processing flag, both raising
 * PropertyChanged on every set. It adds no validation of its own.
 */
namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Represents the model for the join-with-link form.
    /// </summary>
    public class JoinWithLinkContext : LoginContainerContext
    {
        private string roomLink;
        private bool processing;

        public string RoomLink
        {
            get
            {
                return roomLink;
            }

            set
            {
                roomLink = value;
                this.OnPropertyChanged("RoomLink");
            }
        }

        /// <summary>
        /// Raised on each set, even when the value is unchanged.
        /// </summary>
        public bool Processing
        {
            get
            {
                return processing;
            }

            set
            {
                processing = value;
                this.OnPropertyChanged("Processing");
            }
        }
    }
}
