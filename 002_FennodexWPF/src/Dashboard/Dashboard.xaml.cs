/*
 * Drives the room dashboard view. The constructor puts a DashboardContext in the DataContext,
 * loads once with an animation and then starts a five-second timer that reloads quietly.
 * UpdateDashboard fetches permissions and dashboard data on a background thread. It then returns
 * to the dispatcher to initialize the context, refresh the menu bar and hide the spinner or
 * post-login animation no sooner than one second after loading began. Most room handlers check
 * InteractivityEnabled, read the Room from the sender's DataContext, close the menu popup held in
 * currentPopup and dispatch a command or dialog. Unloading stops the timer and waits briefly for a
 * running fetch.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Fennodex.WPF.Dashboard
{
	/// <summary>
	/// Interaction logic for Dashboard.xaml
	/// </summary>
	public partial class Dashboard : UserControl
	{
		/// <summary>
		/// Set after each completed update: true only when the dashboard query did not return -1,
		/// permissions refreshed, and DashboardInfo.Initialize returned true.
		/// </summary>
		public bool CorrectlyInitialized;
		/// <summary>
		/// Room menu popup last opened, recorded by Menu_Opened so scrolling and menu actions can
		/// close it; it is not cleared when the popup closes.
		/// </summary>
		private Popup currentPopup;
		/// <summary>
		/// Stops updates from overlapping: a timer tick or refresh that arrives while a fetch is
		/// running is dropped, not queued. It is read and written only on the UI thread.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Background fetch thread; the dispatcher callback resets it to null, so
		/// StopReloadDashboardTimer joins only an unfinished one.
		/// </summary>
		private Thread updateThread;
		private DispatcherTimer reloadDashboardTimer;

		public Dashboard(bool showPostLoginAnimation)
		{
			InitializeComponent();

			this.DashboardInfo = new DashboardContext
			{
				ShowPostLoginAnimation = showPostLoginAnimation
			};

			// The first load hides the content behind the post-login animation or the spinner
			// until data arrives.
			UpdateDashboard(true);

			StartReloadDashboardTimer();
		}

		private DashboardContext DashboardInfo
		{
			// The context lives in the WPF DataContext, so XAML bindings and this code share one
			// object.
			get => (DashboardContext)DataContext;
			set => DataContext = value;
		}

		private void RoomButton_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			// Tiles are bound to Room objects, so the clicked control's DataContext is the room.
			Room room = ((Control)sender).DataContext as Room;

			// When Rooms.StreamOnlyMode is true, a tile click enters the room in stream-only mode;
			// otherwise the room's current Mode is kept.
			Configuration.Configuration_GetPropertyBoolean("Rooms.StreamOnlyMode", out var streamOnlyByDefault);
			if (streamOnlyByDefault)
			{
				room.Mode = RoomModes.StreamOnly;
			}

			CustomCommands.TryExecute(CustomCommands.EnterLobby, room);
		}

		private void CreateRoomButton_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			if (CreateRoomDialog.CreateRoom.ShowCreatePopup())
			{
				// CreateRoomWithOptions() just sets the internal pointer c_roomAttributes to the room we just created
				// and returns whether or not it was successful. It does not actually go to the Lobby.
				int roomIndex = GraphQL.GraphQLClient_GetCreatedRoom();
				// -1 means no created room could be read back, and nothing is entered.
				if (roomIndex != -1)
				{
					// Buffers filled by the native call; the NUL characters left after each
					// returned text are trimmed when the Room is built.
					char[] name = new char[1024];
					char[] hash = new char[1024];
					char[] id = new char[1024];
					char[] ownerId = new char[1024];
					char[] owner = new char[1024];
					char[] organizationId = new char[1024];
					GraphQL.GraphQLClient_GetRoomData(roomIndex, name, hash, id, ownerId, owner, organizationId, out var participantCount, out var isPublic, out var isYourRoom, out var canRecord, out var canInvite);

					Room newRoom = new Room(
						new string(name).TrimEnd((char)0),
						new string(hash).TrimEnd((char)0),
						new string(id).TrimEnd((char)0),
						new string(ownerId).TrimEnd((char)0),
						new string(owner).TrimEnd((char)0),
						new string(organizationId).TrimEnd((char)0),
						participantCount,
						isPublic,
						canInvite,
						isYourRoom,
						isYourRoom)
					{
						IsYourRoom = isYourRoom,
						CanRecord = canRecord
					};
					CustomCommands.TryExecute(CustomCommands.EnterLobby, newRoom);
				}
			}
		}

		private void DashboardScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// An open room menu is closed whenever the dashboard scrolls.
			if (this.currentPopup != null)
			{
				this.currentPopup.IsOpen = false;
			}
		}

		private void MenuButton_Click(object sender, RoutedEventArgs e)
		{
			// Marking the click handled stops the routed event from bubbling on to parent
			// elements.
			e.Handled = true;
		}

		private void Menu_Opened(object sender, EventArgs e)
		{
			// The sender is the menu popup, kept so later handlers can close it.
			this.currentPopup = (Popup)sender;
		}

		private void Remove_From_Dashboard_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			e.Handled = true;
			Room room = ((Control)sender).DataContext as Room;

			if (this.currentPopup != null)
			{
				this.currentPopup.IsOpen = false;
			}

			// The popup returns true only on a confirmed removal; UpdateDashboard() then reloads
			// with its default loading animation.
			if (Modals.RemoveRoomFromDashboard.ShowPopup(room.Name, room.Id))
			{
				UpdateDashboard();
				Modals.Info.ShowPopup("Remove Room From Dashboard", "Success!", "You have removed yourself from the room. You will need to be re-invited to re-gain access to the room.");
			}
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			e.Handled = true;
			Room room = ((Control)sender).DataContext as Room;

			if (this.currentPopup != null)
			{
				this.currentPopup.IsOpen = false;
			}

			if (Modals.DeleteRoom.ShowPopup(room.Name, room.Id))
			{
				UpdateDashboard();
			}
		}

		private void RoomSettings_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			Room room = ((Control)sender).DataContext as Room;

			if (CreateRoomDialog.CreateRoom.ShowEditPopup(room))
			{
				// A successful edit leads back to the dashboard through the GoToDashboard command
				// rather than through UpdateDashboard.
				CustomCommands.GoToDashboard.Execute(null, this);
			}

			this.currentPopup.IsOpen = false;
			e.Handled = true;
		}

		private void GoToRecordings_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			Room room = ((Control)sender).DataContext as Room;
			CustomCommands.TryExecute(CustomCommands.GoToRecordings, new CustomCommands.GoToRecordingsArgs(room));
		}

		private void RoomAccess_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
			Room room = ((Control)sender).DataContext as Room;
			RoomAccessDialog.RoomAccessDialog.Show(connectionInfo.HostName, room);
			this.currentPopup.IsOpen = false;
			e.Handled = true;
		}

		private void AppleTVLogin_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			this.currentPopup.IsOpen = false;
			e.Handled = true;
			Room room = ((Control)sender).DataContext as Room;

			AppleTV.AppleTVLoginDialog.Show(room.Id);
		}

		private void CopyLink_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			this.currentPopup.IsOpen = false;
			e.Handled = true;
			Room room = ((Control)sender).DataContext as Room;

			Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
			// Built from the configured host name and the room's Hash, not its Id, under the
			// /rooms/ path.
			string link = "https://" + connectionInfo.HostName + "/rooms/" + room.Hash;

			if (Controls.ClipboardHelper.Copy(link))
			{
				Controls.ToastPopup.Success("Room link copied to clipboard");
			}
			else
			{
				Controls.ToastPopup.Error("Error copying link to clipboard");
			}
		}

		private void UniformGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Columns follow the main window width, not the grid's own size: 1920 or more gives 4,
			// 1280–1919 gives 3, 480–1279 gives 2, and narrower gives 1; a width of 1366 gives 3.
			double WindowWidth = Application.Current.MainWindow.ActualWidth;
			UniformGrid uniformGrid = (UniformGrid)sender;

			if (WindowWidth >= 1920)
			{
				uniformGrid.Columns = 4;
			}
			else if (WindowWidth >= 1280)
			{
				uniformGrid.Columns = 3;
			}
			else if (WindowWidth >= 480)
			{
				uniformGrid.Columns = 2;
			}
			else
			{
				uniformGrid.Columns = 1;
			}
		}

		private void UpdateDashboard(bool showAnimation = true)
		{
			// Shows the content. It stops the post-login animation, whose Completed handler then
			// shows the content, or else collapses the spinner and shows the content directly.
			Action hideAnim = () =>
			{
				if (DashboardInfo.ShowPostLoginAnimation)
				{
					PostLoginAnimation.StopAnimating();
				}
				else
				{
					this.SpinnerAnimation.Visibility = Visibility.Collapsed;
					this.DashboardContent.Visibility = Visibility.Visible;
				}
			};

			if (!isUpdating)
			{
				isUpdating = true;

				// With showAnimation, the content stays collapsed behind either the post-login
				// animation or the spinner until hideAnim runs.
				if (showAnimation)
				{
					if (DashboardInfo.ShowPostLoginAnimation)
					{
						this.SpinnerAnimation.Visibility = Visibility.Collapsed;
						// When the animation ends, PostLoginAnimation_Completed clears the
						// post-login flag and shows the content.
						PostLoginAnimation.Completed += PostLoginAnimation_Completed;
						PostLoginAnimation.StartAnimating();
					}
					else
					{
						this.SpinnerAnimation.Visibility = Visibility.Visible;
					}
					this.DashboardContent.Visibility = Visibility.Collapsed;
				}
				else
				{
					// Quiet timer reloads hide any animation at once, but only after a successful
					// update; a failed first load keeps its spinner.
					if (CorrectlyInitialized)
					{
						// Immediately hide the animation if we shouldn't be showing it.
						hideAnim.Invoke();
					}
				}

				// Setup the animation before launching the thread; we need it as a variable for timing reasons.
				var animationStartTime = DateTime.Now;

				// The blocking native and REST calls run off the UI thread, and their results come
				// back through Dispatcher.BeginInvoke.
				updateThread = new Thread(() =>
				{
					// Can we create a new room? Is the room counter accurate?
					bool canCreateRoom = false;
					int roomCount = 0;
					int roomCredits = 0;

					// The permissions refresh starts first, so it runs alongside the synchronous
					// dashboard query.
					Task<bool> refreshPermissionsTask = RESTApi.RefreshPermissions();
					int dashboardResult = GraphQL.GraphQLClient_GetDashboardViewData(out canCreateRoom, out roomCount, out roomCredits);

					// .Result is a blocking call on the calling thread.
					// Since this part of the code is running in a background thread, that's okay.
					bool permissionsResult = refreshPermissionsTask.Result;

					// Both calls must succeed; -1 from the dashboard query signals failure.
					var success = dashboardResult != -1 && permissionsResult;
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
					{

						if (success)
						{
							// Initialize can still reject the data, which turns success to false.
							success = this.DashboardInfo.Initialize(canCreateRoom, roomCount, roomCredits);
						}

						CorrectlyInitialized = success;
						if (CorrectlyInitialized)
						{
							// Inform the menubar to recheck state
							this.MenuBar.MenuContext.Refresh();
							if (showAnimation)
							{
								// If it is less than 1 second since loading started, wait until 1 second has been reached.
								var curtime = DateTime.Now;

								var loadTime = curtime.Subtract(animationStartTime).TotalMilliseconds;
								// A 300 ms load waits another 700 ms; a 1200 ms load gives -200
								// and hides at once.
								var waitTime = 1000 - loadTime;
								if (waitTime > 0)
								{
									// Task.Delay's continuation runs on a thread-pool thread, so
									// hideAnim is sent back to the dispatcher.
									Task.Delay(TimeSpan.FromMilliseconds(waitTime)).ContinueWith(t => Dispatcher.Invoke(hideAnim, DispatcherPriority.Normal));
								}
								else
								{
									hideAnim();
								}
							}
						}

						// Reset even after a failure, so the next timer tick can retry.
						isUpdating = false;
						updateThread = null;
					}));
				});
				updateThread.Start();
			}
		}

		private void PostLoginAnimation_Completed(object sender, EventArgs e)
		{
			DashboardInfo.ShowPostLoginAnimation = false;
			DashboardContent.Visibility = Visibility.Visible;
		}

		private void StartReloadDashboardTimer()
		{
			this.reloadDashboardTimer = new DispatcherTimer();
			this.reloadDashboardTimer.Interval = TimeSpan.FromSeconds(5);
			this.reloadDashboardTimer.Start();
			// Each tick reloads without animation; isUpdating drops ticks that arrive during a
			// running update.
			this.reloadDashboardTimer.Tick += (a, b) =>
			{
				UpdateDashboard(false);
			};
		}

		private void StopReloadDashboardTimer()
		{
			this.reloadDashboardTimer?.Stop();
			// The timer stops first so no new update starts, then this waits up to one second for
			// a running fetch thread.
			this.updateThread?.Join(1000);
		}

		private void Dashboard_Unloaded(object sender, RoutedEventArgs e)
		{
			StopReloadDashboardTimer();
		}

		private void JoinWithLinkClose_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			// Closes the join-by-link panel by unchecking its toggle and clearing the typed link.
			ToggleButton button = this.FindName("JoinWithLinkToggle") as ToggleButton;
			button.IsChecked = false;
			DashboardInfo.RoomLink = string.Empty;
		}

		private void JoinWithRoomLink_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			e.Handled = true;
			// ProcessingRoomLink stays true when JoinWithLink succeeds and is reset only on
			// failure.
			DashboardInfo.ProcessingRoomLink = true;

			if (!Login.JoinRoom.JoinWithLink(DashboardInfo.RoomLink))
			{
				DashboardInfo.ProcessingRoomLink = false;
			}
		}

		private void StreamOnly_Click(object sender, RoutedEventArgs e)
		{
			if (!this.DashboardInfo.InteractivityEnabled) return;

			Room room = ((Control)sender).DataContext as Room;
			// Forces stream-only whatever the Rooms.StreamOnlyMode setting, unlike
			// RoomButton_Click.
			room.Mode = RoomModes.StreamOnly;
			CustomCommands.TryExecute(CustomCommands.EnterLobby, room);
		}

		private void AboutButton_Click(object sender, RoutedEventArgs e)
		{
			// Not gated by InteractivityEnabled, unlike the room actions.
			Modals.About.ShowPopup();
		}
	}
}
