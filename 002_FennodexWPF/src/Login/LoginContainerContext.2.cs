/*
 * Shared base for the login form contexts. It holds the room fields passed between sections and an
 * Error text, and raises PropertyChanged for subclasses.
 */
using System.ComponentModel;

namespace Fennodex.WPF.Login
{
    public class LoginContainerContext : INotifyPropertyChanged
    {
        public LoginContainerContext()
        {
            // Non-null defaults let subclasses call Error.Equals without a null test.
            Error = string.Empty;
            RoomHash = string.Empty;
            SpecialInviteId = string.Empty;
            RoomId = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These auto properties never notify; subclasses call OnPropertyChanged after changing
        /// them.
        /// </summary>
        public string RoomHash
        {
            get; set;
        }

        public string SpecialInviteId
        {
            get; set;
        }

        public string RoomId
        {
            get; set;
        }

        public string Error
        {
            get; set;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
