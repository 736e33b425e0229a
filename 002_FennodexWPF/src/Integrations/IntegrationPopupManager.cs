using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;

namespace Fennodex.WPF.Integrations
{
    /// <summary>
    /// Watches the open windows while the live room is shown and keeps one DaVinci Resolve
    /// integration popup per DaVinci Resolve window.
    /// </summary>
    public class IntegrationPopupManager
    {
        private const string DaVinciResolveWindowName = "DaVinci Resolve";

        /// <summary>
        /// Same list sizes as ScreenshareContext's window scan.
        /// </summary>
        private const int MaxWindows = 128;
        private const int MaxNameLength = 1024;

        private readonly Room room;
        private readonly StreamingContext streamingContext;
        private readonly DispatcherTimer scanTimer;
        private readonly Dictionary<int, IntegrationPopup> popups = new Dictionary<int, IntegrationPopup>();

        public IntegrationPopupManager(Dispatcher dispatcher, Room room, StreamingContext streamingContext)
        {
            this.room = room;
            this.streamingContext = streamingContext;
            // This constructor starts the timer.
            scanTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, ScanTimer_Tick, dispatcher);
        }

        /// <summary>
        /// Stops watching and closes every integration popup.
        /// </summary>
        public void Close()
        {
            scanTimer.Stop();
            foreach (var popup in popups.Values.ToList())
            {
                popup.Close();
            }
            popups.Clear();
        }

        private void ScanTimer_Tick(object sender, EventArgs e)
        {
            int[] ids = new int[MaxWindows];
            string[] names = new string[MaxWindows];
            for (int i = 0; i < MaxWindows; ++i)
            {
                names[i] = new string('\0', MaxNameLength);
            }

            int count = WebRTC.WebRTC_WindowNames(ids, names, MaxWindows, MaxNameLength);
            var found = new HashSet<int>();
            for (int i = 0; i < count; ++i)
            {
                if (names[i] == null || !names[i].Contains(DaVinciResolveWindowName))
                {
                    continue;
                }

                found.Add(ids[i]);
                if (!popups.ContainsKey(ids[i]))
                {
                    var popup = new IntegrationPopup(new DaVinciResolveStreamControl(ids[i], names[i], room, streamingContext));
                    popups.Add(ids[i], popup);
                    popup.Show();
                }
            }

            // A popup goes away with its window.
            foreach (var id in popups.Keys.Where(id => !found.Contains(id)).ToList())
            {
                popups[id].Close();
                popups.Remove(id);
            }
        }
    }
}
