using System.ComponentModel;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;
using static Fennodex.UI.NativeMethods.Configuration;

namespace Fennodex.WPF.Integrations
{
    /// <summary>
    /// State of one DaVinci Resolve integration popup: the shared window, the DeckLink settings
    /// and which stream mode the start button uses.
    /// </summary>
    public class DaVinciResolveIntegrationContext : INotifyPropertyChanged
    {
        public enum StreamType
        {
            DeckLink,
            ScreenShare
        }

        private bool isSettingsMenuOpened;
        private StreamType selectedStreamType = StreamType.ScreenShare;

        public DaVinciResolveIntegrationContext(long windowHandle, string windowName, Room room, StreamingContext streamingContext)
        {
            WindowHandle = windowHandle;
            WindowName = windowName;
            DeckLinkContext = new DeckLinkStreamControlContext();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id of the shared window, as WebRTC_WindowNames lists it.
        /// </summary>
        public long WindowHandle { get; }

        public string WindowName { get; }

        public DeckLinkStreamControlContext DeckLinkContext { get; }

        /// <summary>
        /// Snapshot taken when the settings panel opens, restored by its Cancel button.
        /// </summary>
        public NativeStreamDeckLinkConfiguration PreviousDeckLinkConfig { get; set; }

        /// <summary>
        /// Set once the user picks a mode from the submenu; from then on device changes no longer
        /// switch the mode.
        /// </summary>
        public bool DidUserChooseStreamMode { get; set; }

        public bool IsSettingsMenuOpened
        {
            get => isSettingsMenuOpened;
            set
            {
                isSettingsMenuOpened = value;
                OnPropertyChanged(nameof(IsSettingsMenuOpened));
            }
        }

        public StreamType SelectedStreamType
        {
            get => selectedStreamType;
            set
            {
                selectedStreamType = value;
                OnPropertyChanged(nameof(SelectedStreamType));
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
