using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Login;
using Fennodex.WPF.AppleTV;
using Fennodex.WPF.Transitions;
using Fennodex.WPF.Actions;
using Fennodex.WPF.Modals;

namespace Fennodex.WPF.Dashboard
{
    public partial class Dashboard : UserControl
    {
        /// <summary>
        /// Static, so this one lock guards the check-and-start in UpdateDashboard for every
        /// Dashboard instance. A Mutex must be released by the thread that took it, and here
        /// WaitOne and ReleaseMutex run in the same call.
        /// </summary>
        private static Mutex updateTaskReadyMutex = new Mutex();

        /// <summary>
        /// Cleared by StopReloadDashboardTimer and never set back in this class, so after a join
        /// starts or the control unloads, no later refresh begins.
        /// </summary>
        private bool canUpdateDashboard = true;

        /// <summary>
        /// Written on the UI thread after each refresh; a timer refresh hides the spinner only once
        /// this is true.
        /// </summary>
        public bool CorrectlyInitialized; //Whether the dashboard initialized without connection error.
        private Popup currentPopup;
        private Task currentUpdateTask; // The task for updaing the dashboard.
        private DispatcherTimer reloadDashboardTimer;
        private Task joinTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="Dashboard"/> class.
        /// </summary>
        /// <param name="showPostLoginAnimation">Whether to use the in-app login animation or a spinner.</param>
        public Dashboard(bool showPostLoginAnimation)
        {
            InitializeComponent();

            // Must be set before UpdateDashboard, which reads ShowPostLoginAnimation through
            // DataContext.
            DashboardInfo = new DashboardContext() { ShowPostLoginAnimation = showPostLoginAnimation };

            //Show login spinner on login, but quickly.
            UpdateDashboard();

            // Timer refreshes pass showAnimation false, so only this first load shows the spinner
            // or the post-login animation.
            StartReloadDashboardTimer();
        }

        /// <summary>
        /// Gets or sets the dashboard's info.
        /// </summary>
        private DashboardContext DashboardInfo
        {
            get
            {
                return (DashboardContext)DataContext;
            }

            set
            {
                DataContext = value;
            }
        }

        #region User interaction
        private void RoomButton_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as Enter in Room) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            // Menu items share their tile's DataContext, which is the Room.
            Room room = ((Control)sender).DataContext as Room;
            // Stream Only mode set in Configuration?
            bool isStreamOnlyRoomId = Configuration.Configuration_FindStringInArrayProperty("Rooms.StreamOnlyMode", room.Id);
            if (isStreamOnlyRoomId)
            {
                room.Mode = RoomModes.StreamOnly;
            }
            JoinRoomWithHash(room.Hash, isStreamOnlyRoomId);                
        }

        private void CreateRoomButton_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as Create Room) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            RESTApi.DashboardRoom createdRoom;
            // createdRoom is read only when this returns true.
            bool roomCreated = CreateRoomDialog.CreateRoom.ShowCreatePopup(Dispatcher, out createdRoom);
            if (roomCreated == true)
            {
                // Built from the create response, so the new room can be entered at once without
                // waiting for a refresh.
                Room newRoom = new Room(createdRoom.DisplayName, 
                                        createdRoom.Hash, 
                                        createdRoom.Id, 
                                        createdRoom.CreatorId,
                                        createdRoom.CreatorDisplayName,
                                        createdRoom.OrganizationId,
                                        createdRoom.ParticipantCount, 
                                        createdRoom.IsPublic,
                                        true, // isOwner (same as createdRoom.IsOwner)
                                        true, // isAdmin (So creator of room can change its settings, in any mode)
                                        true); // isSharedHash
                CustomCommands.TryExecute(CustomCommands.EnterRoom, newRoom, this);
            }
        }

        private void DashboardScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (currentPopup != null)
            {
                currentPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Captures the MenuButtons' click event and prevents it from also triggering the RoomButton_Click event.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void Menu_Opened(object sender, EventArgs e)
        {
            currentPopup = (Popup)sender;
        }

        private void Remove_From_Dashboard_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as remove_from_dashboard) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            e.Handled = true;
            Room room = ((Control)sender).DataContext as Room;

            // Need to close the popup, otherwise the modal creashes the client for some reason.
            if (currentPopup != null)
            {
                currentPopup.IsOpen = false;
            }

            bool yesAnswer = RemoveRoomFromDashboard.ShowPopup(Dispatcher, room.Name, room.Id);

            if (yesAnswer)
            {
                // A yes answer refreshes the list at once instead of waiting for the next 5-second
                // tick.
                UpdateDashboard();
                Info.ShowPopup("Remove Room From Dashboard", "Success!", "You have removed yourself from the room. You will need to be re-invited to re-gain access to the room.");
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as Delete/Remove from org) are not allowed on dashboard.
            if (DashboardInfo.InteractivityEnabled == false) return;
            e.Handled = true;
            Room room = ((Control)sender).DataContext as Room;

            // Need to close the popup, otherwise the modal crashes the client for some reason.
            if (currentPopup != null)
            {
                currentPopup.IsOpen = false;
            }

            bool yesAnswer = DeleteRoom.ShowPopup(Dispatcher, room.Name, room.Id);

            if (yesAnswer)
            {
                UpdateDashboard();
            }
        }

        private void RoomSettings_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as onverting Stream Only to regular Room) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            Room room = ((Control)sender).DataContext as Room;
            if (CreateRoomDialog.CreateRoom.ShowEditPopup(Dispatcher, room))
            {
                CustomCommands.GoToDashboard.Execute(null, this);
            }
            currentPopup.IsOpen = false;
            e.Handled = true;
        }

        private void GoToRecordings_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as showing recordings) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            Room room = ((Control)sender).DataContext as Room;
            LiveRoomInterface.LiveRoom_OpenRecordingsURL(room.Id);
            e.Handled = true;
        }

        private void RoomAccess_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as manage access) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            Room room = ((Control)sender).DataContext as Room;
            LiveRoomInterface.GUI_ShowRoomAccessModal(connectionInfo.HostName, room.Hash, room.Id, room.IsPublic);
            currentPopup.IsOpen = false;
            e.Handled = true;
        }

        private void AppleTVLogin_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as changing dashboard room mode to Stream-Only) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            currentPopup.IsOpen = false;
            e.Handled = true;

            Room room = ((Control)sender).DataContext as Room;
            AppleTVLoginDialog.Show(room.Id);
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as copy room link) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;
            currentPopup.IsOpen = false;
            e.Handled = true;

            Room room = ((Control)sender).DataContext as Room;
            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            string hostName = "https://" + connectionInfo.HostName;
            string roomURL = string.Format("{0}/rooms/{1}", hostName, room.Hash);

            if (ClipboardHelper.Copy(roomURL) == true)
            {
                ToastPopup.Success("Room link copied to clipboard", true);
            }
            else
            {
                ToastPopup.Error("Error copying link to clipboard", true);
            }
        }

        //Make room tiles change size depending on window size.
        private void UniformGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Calculate number of columns
            double width = Application.Current.MainWindow.ActualWidth;
            UniformGrid grid = (UniformGrid)sender;

            if (width >= 1920)
            {
                grid.Columns = 4;
            }
            else if (width >= 1280)
            {
                grid.Columns = 3;
            }
            else if (width >= 480)
            {
                grid.Columns = 2;
            }
            else
            {
                grid.Columns = 1;
            }
        }
        #endregion

        /// <summary>
        /// This hides the spinner (or the real animation).
        /// </summary>
        private void HideAnimation()
        {
            // On the post-login path the content is shown by PostLoginAnimation_Completed when the
            // animation ends, not here.
            if (DashboardInfo.ShowPostLoginAnimation)
            {
                PostLoginAnimation.StopAnimating(); 
            }
            else
            {
                SpinnerAnimation.Visibility = Visibility.Hidden;
                DashboardContent.Visibility = Visibility.Visible;
            }
        }

        private Task UpdateDashboardTask(bool showAnimation)
        {
            // Taken before the requests start, so their time counts toward the one-second minimum
            // below.
            DateTime animationStartTime = DateTime.Now;

            return Task.Run(() =>
            {
                // The four requests run concurrently, and the wait blocks a pool thread, not the
                // UI.
                Task<bool> t1 = RESTApi.RefreshPermissions();
                Task<RESTApi.DashboardRoomsResponse> t2 = RESTApi.GetDashboardRooms();
                Task<RESTApi.CreditsResponse> t3 = RESTApi.GetUnusedCredits();
                Task<RESTApi.AccountResponse> t4 = RESTApi.GetCurrentAccount();

                // If any request task faults, WaitAll throws an AggregateException on this pool
                // thread and nothing below runs, so CorrectlyInitialized keeps its previous value.
                Task.WaitAll(t1, t2, t3, t4);

                bool refreshUserSucceeded = t1.Result;
                RESTApi.DashboardRoomsResponse dashboardResponse = t2.Result;
                RESTApi.CreditsResponse creditsResponse = t3.Result;
                RESTApi.AccountResponse accountResponse = t4.Result;

                //Determine success.
                bool success = refreshUserSucceeded
                            && dashboardResponse.Status == RESTApi.StatusCode.Success
                            && accountResponse.Status == RESTApi.StatusCode.Success
                            && (accountResponse.IsUserGuest == true || creditsResponse.Status == RESTApi.StatusCode.Success);

                int creditCount = accountResponse.IsUserGuest ? 0 : creditsResponse.credits.Count;

                // Invoke blocks this pool thread until the UI work ends, so the task completes
                // only after DashboardInfo is updated. UpdateDashboard relies on IsCompleted to
                // keep refreshes from overlapping.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (success)
                    {
                        // Initialize can still report failure, which then counts as a failed
                        // refresh.
                        success = DashboardInfo.Initialize(dashboardResponse.Rooms, accountResponse.DisplayName, creditCount);
                    }

                    CorrectlyInitialized = success;

                    if (CorrectlyInitialized)
                    {
                        //Update menu bar.
                        MenuBar.Refresh();


                        if (showAnimation)
                        {
                            DateTime now = DateTime.Now;
                            TimeSpan ts = now.Subtract(animationStartTime);

                            // Keeps the animation up for at least one second from the start of the
                            // refresh. A 300 ms load waits 700 ms more, and a 1200 ms load hides
                            // at once.
                            double waitTill = 1000 - ts.TotalMilliseconds;

                            if (waitTill > 0)
                            {
                                Task t = Task.Delay(TimeSpan.FromMilliseconds(waitTill));
                                // The delay continuation runs off the UI thread, so it goes back
                                // through the Dispatcher to touch the visuals.
                                t.ContinueWith((Task tsk) =>
                                {
                                    Dispatcher.Invoke(HideAnimation, DispatcherPriority.Normal);
                                });
                            }
                            else
                            {
                                HideAnimation();
                            }
                        }
                    }
                }));
            });
        }

        private void UpdateDashboard(bool showAnimation=true)
        {
            // The check of currentUpdateTask and the assignment below happen under the lock, so
            // two calls cannot both start a refresh.
            updateTaskReadyMutex.WaitOne();
            // While a refresh is still running, this call does nothing; it does not queue another.
            if (canUpdateDashboard && (currentUpdateTask == null || currentUpdateTask.IsCompleted))
            {
                if(showAnimation)
                {
                    //  SPINNER
                    if (DashboardInfo.ShowPostLoginAnimation)
                    {
                        SpinnerAnimation.Visibility = Visibility.Hidden;
                        // The content is shown by PostLoginAnimation_Completed, which also clears
                        // ShowPostLoginAnimation so later loads use the spinner.
                        PostLoginAnimation.Completed += PostLoginAnimation_Completed;
                        PostLoginAnimation.StartAnimating();
                    }
                    else
                    {
                        SpinnerAnimation.Visibility = Visibility.Visible;
                    }

                    DashboardContent.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Timer refreshes leave the spinner up until one refresh has succeeded.
                    if (CorrectlyInitialized)
                    {
                        HideAnimation();
                    }
                }

                currentUpdateTask = UpdateDashboardTask(showAnimation);
            }
            updateTaskReadyMutex.ReleaseMutex();
        }

        private void PostLoginAnimation_Completed(object sender, EventArgs e)
        {
            // Cleared so that HideAnimation and later refreshes take the spinner path.
            DashboardInfo.ShowPostLoginAnimation = false;
            DashboardContent.Visibility = Visibility.Visible;
        }

        private void StartReloadDashboardTimer()
        {
            reloadDashboardTimer = new DispatcherTimer();
            // Tick is attached after Start, but the first tick fires only after a full 5 seconds,
            // so the handler is in place by then.
            reloadDashboardTimer.Interval = TimeSpan.FromSeconds(5);
            reloadDashboardTimer.Start();

            reloadDashboardTimer.Tick += (object sender, EventArgs e) =>
            {
                UpdateDashboard(false);
            };
        }

        /// <summary>
        /// The returned task ends once any refresh already running has completed; no new one can
        /// start because canUpdateDashboard is now false.
        /// </summary>
        private Task StopReloadDashboardTimer()
        {
            canUpdateDashboard = false;
            reloadDashboardTimer?.Stop();

            return Task.Run(() =>
            {
                //Wait for last update
                currentUpdateTask?.Wait();
            });
        }

        #region Join from link
        private void JoinRoomWithHash(string hash, bool streamOnly)
        {
            DashboardContent.Visibility = Visibility.Hidden;
            SpinnerAnimation.Visibility = Visibility.Visible;

            //This adds a continuation to the join task.
            //It will start JoinWithHash once it has finished its work on updating the dashboard.
            this.joinTask = StopReloadDashboardTimer().ContinueWith((Task task) =>
            {
                //Wait for the task to finish.
                try
                {
                    task.Wait();
                }
                catch (AggregateException)
                {
                    // The last refresh ended in error; the join still goes ahead.
                }

                Logger.Info("Stopped updating dashboard");

                //Transfer work on the UI thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Logger.Info("JoinWithHash executed");
                    bool success = JoinRoom.JoinWithHash(hash, streamOnly);

                    //Hide the spinner animation if the join failed (hopefully we're still on the dashboard and this doesn't introduce a race condition).
                    if(success == false)
                    {
                        HideAnimation();
                    }
                }));
            });
        }

        void Dashboard_Unloaded(object sender, RoutedEventArgs e)
        {
            // This is the same stop a join performs; the returned task is not awaited here.
            StopReloadDashboardTimer();
        }

        /// <summary>
        /// Cancels out of joining with room link.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void JoinWithLinkClose_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as entering room) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;

            // Get toggle button to uncheck.
            ToggleButton joinWithLinkToggle = FindName("JoinWithLinkToggle") as ToggleButton;
            joinWithLinkToggle.IsChecked = false;

            // Get text box to clear (via binding).
            DashboardInfo.RoomLink = string.Empty;
        }

        /// <summary>
        /// Joins a user with the link specified. The link might just be the hash, in which case we will construct the link from teh text.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void JoinWithRoomLink_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as entering room) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;

            e.Handled = true;
            // The flag stays set when JoinWithLink returns true and is cleared here only on
            // failure.
            DashboardInfo.ProcessingRoomLink = true;

            // Start the process.
            if (JoinRoom.JoinWithLink(DashboardInfo.RoomLink) == false)
            {
                DashboardInfo.ProcessingRoomLink = false;
            }
        }
        #endregion

        private void StreamOnly_Click(object sender, RoutedEventArgs e)
        {
            // In Stream Only Room, some operations (such as changing dashboard room mode to Stream-Only) are not allowed on dashboard
            if (DashboardInfo.InteractivityEnabled == false) return;

            e.Handled = true;
            
            // Join directly in Stream-Only mode
            Room room = ((Control)sender).DataContext as Room;
            // Marks this Room as stream-only and joins stream-only whatever the configuration
            // says.
            room.Mode = RoomModes.StreamOnly;
            JoinRoomWithHash(room.Hash, true);
        }
        /// <summary>
        /// Opens up the about page.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            LiveRoomInterface.GUI_ShowAboutFennodexModal();
            e.Handled = true;
        }
    }
}
