/*
 * Backs the recordings view for one room. The constructor starts a thread that queries the room's
 * sessions through the native GraphQL client, then passes the handle to the UI dispatcher. There
 * the sessions are wrapped as ManagedSessionData, any with a deletion time are dropped, Sessions
 * and RoomId are published, and the native list is freed. Until that callback runs, Sessions and
 * RoomId are null. The remaining properties are view flags, and ChatsOpened and
 * RecordingsListOpened are always kept as opposites.
 */
using Fennodex.UI.NativeMethods;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Fennodex.WPF.Recordings
{
    public class RecordingsDataContext : INotifyPropertyChanged
    {
        private ManagedSessionData[] sessions;
        private string roomId;
        private bool sidebarOpen;
        private bool selectedRecording;
        private bool chatsOpened = false;
        private bool recordingsListOpened = true;

        /// <summary>
        /// Plain public fields with no change notification, so bindings are not told when they
        /// change.
        /// </summary>
        public string StartingSessionId = "";
        public int StartingSessionTime = 0;
        
        public RecordingsDataContext(string roomId)
        {
            // Set through the properties, though no handler can be attached yet during
            // construction.
            this.SidebarOpen = true;
            this.SelectedRecording = false;
            
            var thread = new Thread(() =>
            {
                // Runs on the background thread; only the handle and the count are passed to the
                // dispatcher.
                var sessionsHandle = GraphQL.GraphQLClient_RecordingsViewQuery(roomId);
                var sessionCount =  GraphQL.GraphQLClient_RecordingsSize(sessionsHandle);
                
                // BeginInvoke queues the work on the UI thread, so Sessions is assigned and
                // PropertyChanged is raised there.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => { 
                    var managed = new List<ManagedSessionData>();
                    for (var i = 0; i < sessionCount; i++)
                    {
                        var item = GraphQL.GraphQLClient_GetRecordingsSession(sessionsHandle, i);
                        var data = new ManagedSessionData(item);
                        
                        // Tests the raw pointer, so a session with any deletedAt value is skipped;
                        // for example, 5 sessions with 2 deleted yield an array of 3.
                        if (item.deletedAt == System.IntPtr.Zero)
                            managed.Add(data);
                    }

                    Sessions = managed.ToArray();
                    RoomId = roomId;
                    
                    // Freed only after the loop has read every session from the handle.
                    GraphQL.GraphQLClient_RecordingsDealloc(sessionsHandle);
                }));
            });
            thread.Start();
        }

        public ManagedSessionData[] Sessions { get => sessions; set { sessions = value; OnPropertyChanged("Sessions"); } }
        public string RoomId { get => roomId; set { roomId = value; OnPropertyChanged("RoomId"); } }
        public bool SidebarOpen { get => sidebarOpen; set { sidebarOpen = value; OnPropertyChanged("SidebarOpen");  } }
        public bool SelectedRecording { get => selectedRecording; set { selectedRecording = value; OnPropertyChanged("SelectedRecording"); } }
        /// <summary>
        /// Each setter also writes the opposite value to the other flag and notifies both names, so
        /// setting ChatsOpened to true makes RecordingsListOpened false.
        /// </summary>
        public bool ChatsOpened { get => chatsOpened; set { chatsOpened = value; recordingsListOpened = !value; OnPropertyChanged("ChatsOpened"); OnPropertyChanged("RecordingsListOpened"); } }
        public bool RecordingsListOpened { get => recordingsListOpened; set { recordingsListOpened = value; chatsOpened = !value; OnPropertyChanged("ChatsOpened"); OnPropertyChanged("RecordingsListOpened"); } }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) { if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); } }

        public RecordingsDataContext()
        {
            var test = new ManagedSessionData
            {
                DisplayName = "Test session",
                CreatedAt = "Test date"
            };
        }
    }
}
