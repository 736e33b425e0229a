/*
 * Holds one recording session as strings for display and raises PropertyChanged for each property
 * it exposes. One constructor converts each native pointer field of a GraphQL session record into
 * a managed string; the other leaves every string null. Besides the record's fields, it carries
 * two UI flags, IsMenuOpened and Active, which start false and are not read from the native data.
 */
using Fennodex.UI.NativeMethods;
using System.ComponentModel;

namespace Fennodex.WPF.Recordings
{
    public class ManagedSessionData : INotifyPropertyChanged
    {
        private string id;
        private string recordingId;
        private string displayName;
        private string startedAt;
        private string stoppedAt;
        private string createdAt;
        private string deletedAt;
        /// <summary>
        /// Starts false here, and the data constructor also sets it to false explicitly.
        /// </summary>
        private bool isMenuOpened = false;
        private bool active = false;
        
        public ManagedSessionData()
        {
            
        }

        /// <summary>
        /// Each pointer field goes through CStringToString with the same second argument;
        /// timestamps stay as text and are not parsed.
        /// </summary>
        public ManagedSessionData(GraphQL.SessionData data)
        {
            Id = GraphQL.CStringToString(data.id, false);
            RecordingId = GraphQL.CStringToString(data.recordingId, false);
            DisplayName = GraphQL.CStringToString(data.displayName, false);
            StartedAt = GraphQL.CStringToString(data.startedAt, false);
            StoppedAt = GraphQL.CStringToString(data.stoppedAt, false);
            CreatedAt = GraphQL.CStringToString(data.createdAt, false);
            DeletedAt = GraphQL.CStringToString(data.deletedAt, false);
            // This raises a notification, but no handler can be attached yet during construction,
            // so PropertyChanged is null and nothing fires.
            IsMenuOpened = false;
        }

        /// <summary>
        /// Every setter notifies on each assignment, even when the value is unchanged.
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set
            {
                this.id = value;
                this.OnPropertyChanged("Id");
            }
        }

        public string RecordingId
        {
            get { return this.recordingId; }
            set
            {
                this.recordingId = value;
                this.OnPropertyChanged("RecordingId");
            }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set
            {
                this.displayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }

        public string StartedAt
        {
            get { return this.startedAt; }
            set
            {
                this.startedAt = value;
                this.OnPropertyChanged("StartedAt");
            }
        }

        public string StoppedAt
        {
            get { return this.stoppedAt; }
            set
            {
                this.stoppedAt = value;
                this.OnPropertyChanged("StoppedAt");
            }
        }

        public string CreatedAt
        {
            get { return this.createdAt; }
            set
            {
                this.createdAt = value;
                this.OnPropertyChanged("CreatedAt");
            }
        }

        public string DeletedAt
        {
            get { return this.deletedAt; }
            set
            {
                this.deletedAt = value;
                this.OnPropertyChanged("DeletedAt");
            }
        }

        public bool IsMenuOpened
        {
            get { return isMenuOpened; }
            set
            {
                isMenuOpened = value;
                OnPropertyChanged("IsMenuOpened");
            }
        }

        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                OnPropertyChanged("Active");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for subscribers before invoking; with none attached, setting a property only
        /// stores the value.
        /// </summary>
        private void OnPropertyChanged(string name) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); } }        
    }
}
