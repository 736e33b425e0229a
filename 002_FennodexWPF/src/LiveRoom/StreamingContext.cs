/*
 * Holds two independent running flags and one derived flag that is true when either of them is
 * set. Each setter also raises IsAnyStreamRunning, because that property has no backing field of
 * its own.
 */
using System.ComponentModel;

namespace Fennodex.WPF.LiveRoom
{
	public class StreamingContext: INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private bool isNativeStreamRunning = false;
		public bool IsNativeStreamRunning {
			get => isNativeStreamRunning;
			set {
				isNativeStreamRunning = value;
				OnPropertyChanged("IsNativeStreamRunning");
				OnPropertyChanged("IsAnyStreamRunning");
			}
		}

		private bool isScreenshareRunning = false;
		public bool IsScreenshareRunning {
			get => isScreenshareRunning;
			set {
				isScreenshareRunning = value;
				OnPropertyChanged("IsScreenshareRunning");
				OnPropertyChanged("IsAnyStreamRunning");
			}
		}

		public bool IsAnyStreamRunning { get => IsScreenshareRunning || IsNativeStreamRunning; }

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
