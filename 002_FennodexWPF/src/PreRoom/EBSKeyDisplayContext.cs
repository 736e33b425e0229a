/*
 * Holds a room id and stream key for data binding, raising PropertyChanged with the property's
 * name on every set, even when the value is unchanged.
 */
using System.ComponentModel;

namespace Fennodex.WPF.PreRoom
{
	public class EBSKeyDisplayContext : INotifyPropertyChanged
	{
		private string roomId, streamKey;

		public EBSKeyDisplayContext(string roomId)
		{
			this.roomId = roomId;
			// Starts as empty text rather than null.
			streamKey = "";
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string RoomId
		{
			get { return roomId; }
			set
			{
				roomId = value;
				OnPropertyChanged("RoomId");
			}
		}

		public string StreamKey
		{
			get { return streamKey; }
			set
			{
				streamKey = value;
				OnPropertyChanged("StreamKey");
			}
		}

		private void OnPropertyChanged(string name)
		{
			// Copying to a local stops a subscriber leaving between the null check and the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
