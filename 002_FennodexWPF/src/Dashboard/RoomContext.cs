/*
 * Holds the signed-in user's name, room credit count, whether a room may be created, and the
 * observable list of rooms shown on the dashboard. The scalar properties raise PropertyChanged on
 * every set, while the room list reports changes through its own collection events because
 * DashboardContext fills and edits it in place.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Fennodex.WPF.Dashboard
{
	public class RoomContext : INotifyPropertyChanged
	{
		bool canCreateRoom;
        string userName;
        int roomCredits;

		public RoomContext()
		{
			// Rooms starts as an empty collection, so readers can count and index it before any
			// rooms are loaded.
			Rooms = new ObservableCollection<Room>();
		}

        #region Members

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public int RoomCredits
        {
            get
            {
                return roomCredits;
            }
            set
            {
                roomCredits = value;
                OnPropertyChanged("RoomCredits");
            }
        }

        public bool CanCreateRoom
        {
            get
            {
                return canCreateRoom;
            }
            set
            {
                canCreateRoom = value;
                OnPropertyChanged("CanCreateRoom");
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// Assigning a new collection raises no PropertyChanged, so bindings would keep the old
        /// one; DashboardContext edits the existing collection instead.
        /// </summary>
        public ObservableCollection<Room> Rooms { get; set; }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion
	}
}
