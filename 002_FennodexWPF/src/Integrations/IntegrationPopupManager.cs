using System;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;

namespace Fennodex.WPF.Integrations
{
    /// <summary>
    /// Opens the DaVinci Resolve integration popup while the live room is shown. The live room
    /// hands it no window, so the window list is read as ScreenshareContext reads it, every 2 s,
    /// until a window named DaVinci Resolve appears.
    /// </summary>
    public class IntegrationPopupManager
    {
        private const string DaVinciResolveWindowName = "DaVinci Resolve";

        private readonly Room room;
        private readonly StreamingContext streamingContext;
        private readonly DispatcherTimer scanTimer;
        private IntegrationPopup popup;

        public IntegrationPopupManager(Dispatcher dispatcher, Room room, StreamingContext streamingContext)
        {
            this.room = room;
            this.streamingContext = streamingContext;
            // This constructor starts the timer.
            scanTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, ScanTimer_Tick, dispatcher);
        }

        /// <summary>
        /// Stops looking and closes the popup.
        /// </summary>
        public void Close()
        {
            scanTimer.Stop();
            popup?.Close();
        }

        /// <summary>
        /// Opens the popup for the first DaVinci Resolve window listed; the scan then stops.
        /// </summary>
        private void ScanTimer_Tick(object sender, EventArgs e)
        {
            int[] ids = new int[128];
            string[] names = new string[128];
            for (int i = 0; i < names.Length; ++i)
            {
                names[i] = new string('\0', 1024);
            }

            int count = WebRTC.WebRTC_WindowNames(ids, names, names.Length, 1024);
            for (int i = 0; i < count; ++i)
            {
                if (names[i].Contains(DaVinciResolveWindowName))
                {
                    scanTimer.Stop();
                    popup = new IntegrationPopup(new DaVinciResolveStreamControl(ids[i], names[i], room, streamingContext));
                    popup.Show();
                    return;
                }
            }
        }
    }
}
