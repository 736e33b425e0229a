/*
 * The window shows one view at a time as the first child of the MainGrid grid, and its routed
 * command handlers swap that child to move between login, dashboard, lobby, live room, recordings
 * and account screens. At construction it registers delegates with the native connection, GraphQL
 * and REST layers, so expired credentials, connection errors and forced updates come back as calls
 * that marshal onto the UI dispatcher. On load it launches the updater and sends a logged-in
 * session either to the dashboard or straight into a stored stream-only room. It also handles
 * command-line options from this instance and from later ones. Closing runs the native global quit
 * on its own thread and kills the process if that does not finish in time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennodex.WPF.Dashboard;
using System.ComponentModel;
using Fennodex.WPF.Account;
using Fennodex.UI;
using Fennodex.WPF.Login;
using Fennodex.WPF.PreRoom;
using Fennodex.WPF.LiveRoom;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using Fennodex.WPF.Controls;
using System.Diagnostics;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.GraphQL;
using static Fennodex.UI.NativeMethods.RESTApi;
using System.Text.Json;
using Fennodex.WPF.Recordings;
using Fennodex.WPF.Transitions;
using System.IO;
using static Fennodex.UI.NativeMethods.SDL;
using static Fennodex.UI.NativeMethods.Configuration;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Runtime;
using NativeMethods = Fennodex.UI.NativeMethods;
using Room = Fennodex.WPF.Dashboard.Room;


namespace Fennodex.WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		const int windowCloseTimeout_ms = 2000; //call GlobalQuit and wait 2000ms for it to return.

		/// <summary>
		/// These delegates are kept in fields because native code only gets a function pointer, so
		/// a delegate used as a native callback must stay reachable from managed code for as long
		/// as the callback can fire.
		/// </summary>
		private NativeMethods.Connections.CredentialsExpiredCallback conCredExpCallback;
		private NativeMethods.GraphQL.CredentialsExpiredCallback gqlCredExpCallback;
		private NativeMethods.GraphQL.ConnectionErrorCallback gqlConnErrCallback;
		private WindowState prevWindowState;
		private NativeMethods.GraphQL.ForceUpdate gqlForceUpdateCallback;
		private NativeMethods.RESTApi.EventCallback restForceUpdateCallback;
		/// <summary>
		/// Assigned only when SubscribeToAppleTVEvents runs, and each call replaces it with a new
		/// delegate.
		/// </summary>
		private NativeMethods.GraphQL.AttacherCodeUpdateCallback appleTVAttacherCallback;

		public MainWindow()
        {
			InitializeComponent();

			// Both credentials-expired delegate types point at CredentialsExpired, and both
			// force-update delegate types point at OnForceUpdate, so either native source leads to
			// the same handling.
			conCredExpCallback = new NativeMethods.Connections.CredentialsExpiredCallback(this.CredentialsExpired);
			gqlCredExpCallback = new NativeMethods.GraphQL.CredentialsExpiredCallback(this.CredentialsExpired);
			gqlConnErrCallback = new NativeMethods.GraphQL.ConnectionErrorCallback(this.ConnectionError);
			gqlForceUpdateCallback = new ForceUpdate(OnForceUpdate);
			restForceUpdateCallback = new NativeMethods.RESTApi.EventCallback(OnForceUpdate);

			NativeMethods.Connections.Connections_SetCredentialsExpiredCallback(conCredExpCallback);
			NativeMethods.GraphQL.GraphQLClient_SetCredentialsExpiredCallback(gqlCredExpCallback);
			NativeMethods.GraphQL.GraphQLClient_SetConnectionErrorCallback(gqlConnErrCallback);
			NativeMethods.GraphQL.GraphQLClient_SetForceUpdateRequiredCallback(gqlForceUpdateCallback);
			// The REST event is registered in asynchronous mode; OnForceUpdate puts its work on
			// the dispatcher itself, so it does not matter which thread calls it.
			NativeMethods.RESTApi.SetEventCallback("WPF_ForceUpdate", NativeMethods.RESTApi.Event.ForceUpdate, restForceUpdateCallback, NativeMethods.RESTApi.EventMode.Asynchronous);

			this.Closing += OnWindowClosing;

			// The version file is read from the application directory when the window is built.
			Title = "Fennodex " + System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "desktop-current-version.txt"));
		}

		/// <summary>
		/// Set when the window is loaded and on each DPI change; the recordings view passes it to the native view.
		/// </summary>
		public DpiScale DpiScale { get; set; }

		private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void OnMaximizeRestoreButtonClick(object sender, RoutedEventArgs e)
		{
			// Any state other than Maximized, including Minimized, becomes Maximized; only a
			// maximized window goes back to Normal.
			WindowState =  WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}


		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// The close is not cancelled; the shutdown work is queued with BeginInvoke and runs on
			// the UI thread after this handler returns.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				Fennodex.UI.NativeMethods.LiveRoomInterface.LiveRoom_StopScreenshareBorder();

				// GlobalQuit runs on a separate thread so the wait for it can be limited; calling
				// it directly here would block with no timeout.
				Thread LiveRoomGlobalQuitThread = new Thread(Fennodex.UI.NativeMethods.LiveRoomInterface.LiveRoom_GlobalQuit);
				LiveRoomGlobalQuitThread.Start();

				// Join blocks the UI thread for up to 2000 ms and returns false if the quit thread
				// is still running, which leads to the process being killed.
				bool thread_joined = LiveRoomGlobalQuitThread.Join(windowCloseTimeout_ms);

				if(!thread_joined)
				{
					NativeMethods.Logger.Error("LiveRoom_GlobalQuit took too long, forcing process kill...");
					Process.GetCurrentProcess().Kill();
				}
			}));
		}

		private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A double click on the header acts like the maximize/restore button; the null
			// arguments are never read by that handler.
			if (e.ClickCount == 2)
				OnMaximizeRestoreButtonClick(null, null);
		}

		/// <summary>
		/// Replaces the child element of the MainGrid grid with the new element
		/// </summary>
		/// <param name="newElement">The element to put in place of the current child.</param>
		/// <returns>The old UIElement that used to be the inner child of MainGrid.</returns>
		private UIElement ReplaceMainChild(UIElement newElement)
		{
			// The grid must already hold at least one child, or Children[0] throws. Inserting at
			// index 0 keeps the new view in the same slot, so any later children of the grid still
			// draw over it.
			Grid MainGrid = this.FindName("MainGrid") as Grid;
			UIElement oldElement = MainGrid.Children[0];
			MainGrid.Children.RemoveAt(0);
		
			MainGrid.Children.Insert(0, newElement);

			return oldElement;
		}


		/// <summary>
		/// Gets the wrapped element that is inside the MainGrid element.
		/// </summary>
		/// <returns>The element that is currently displayed</returns>
		private UIElement GetMainChild()
		{
			Grid MainGrid = this.FindName("MainGrid") as Grid;
			return MainGrid.Children[0];
		}


		private void GoToLogin_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The logged-in state is read from the native GraphQL client each time WPF requeries
			// the command.
			e.CanExecute = !IsLoggedIn();
		}

		private void GoToLogin_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			this.GoToLogin();
		}


		

		private void Logout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoggedIn();
		}

		private void Logout_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Back to Login
			PreLogin preLoginView = new PreLogin();
			LoginContainer loginContainer = new LoginContainer();
			loginContainer.View = preLoginView;
			// The login view is put in place before the native session is torn down: credentials
			// reset, websocket closed, then REST logout.
			ReplaceMainChild(loginContainer);

			GraphQLClient_ResetCredentials();
			GraphQLClient_WebsocketEnd();
			RESTApi.Logout();
		}



		private void LoginComplete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void LoginComplete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			//subscribe to appleTV login notification
			SubscribeToAppleTVEvents();

			GoToDashboard(true);
		}


		
		private void EnterLobby_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The command needs a Room parameter with a non-empty Id.
			e.CanExecute = e.Parameter != null && !string.IsNullOrEmpty((e.Parameter as Room).Id);
		}

		private void EnterLobby_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ReplaceMainChild(new Lobby(e.Parameter as Room));
		}


		private void GoToRoomMFACode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// A room link string, a Room, or recordings arguments are accepted; the handler below
			// checks them in that order and uses the matching RoomMFACode constructor.
			e.CanExecute = e.Parameter != null && (e.Parameter is string || e.Parameter is Room || e.Parameter is CustomCommands.GoToRecordingsArgs);
		}

		private void GoToRoomMFACode_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Login.RoomMFACode roomMfaView = null;
			var roomLink = e.Parameter as string;

			if (roomLink != null)
			{
				roomMfaView = new RoomMFACode(roomLink);
			}
			else
			{
				var room = e.Parameter as Room;
				if (room != null) 
				{
					roomMfaView = new RoomMFACode(room);
				}
				else 
				{
					var recordingsArgs = e.Parameter as CustomCommands.GoToRecordingsArgs;
					if (recordingsArgs != null) 
					{
						roomMfaView = new RoomMFACode(recordingsArgs);
					}
				}
			}

			// Because the CanExecute check guarantees one of the three types, roomMfaView is set
			// whenever this runs through the command system.
			LoginContainer loginContainer = new LoginContainer() { View = roomMfaView };

			ReplaceMainChild(loginContainer);
		}

		private void GoToSetupMFA_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void GoToSetupMFA_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			LoginContainer loginContainer = new LoginContainer() { View = new RoomMFACode() };

			ReplaceMainChild(loginContainer);
		}

		
		private void EnterRoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The `is` test is false for null, so a missing parameter disables the command.
			e.CanExecute = e.Parameter is Room;
		}

		private void EnterRoom_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Room room = e.Parameter as Room;
			ReplaceMainChild(new LiveRoom.LiveRoom(room));
		}


		private void GoToDashboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoggedIn();
		}

		private void GoToDashboard_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			GoToDashboard();
		}

		private void GoToAccount_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsLoggedIn();
		}

		private void GoToAccount_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			GoToAccount();
		}

		private void ToggleFullscreen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		
		private void ToggleFullscreen_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only the string "on" enters fullscreen; null or any other value restores the
			// bordered window.
			if (e.Parameter != null && (e.Parameter as String) == "on")
			{
				// Make Fullscreen
				prevWindowState = WindowState;
				// The state passes through Normal so that assigning Maximized after removing the
				// border is a real state change, not a no-op on a window that was already
				// maximized.
				WindowState = WindowState.Normal;
				WindowStyle = WindowStyle.None;
				WindowState = WindowState.Maximized;
			}
			else
			{
				// Shrink to its prev state
				WindowStyle = WindowStyle.SingleBorderWindow;
				// If "on" never ran, prevWindowState still holds its default, WindowState.Normal.
				WindowState = prevWindowState;
			}
		}

		private void TransitionToLiveRoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when the command comes from a Lobby, which StartLiveRoomTransition
			// relies on to read the room.
			e.CanExecute = e.Source is Lobby;
		}

		private void TransitionToLiveRoom_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			StartLiveRoomTransition();
		}

		private void GoToUIElem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is UIElement;
		}

		private void GoToUIElem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ReplaceMainChild(e.Parameter as UIElement);
		}

		private void GoToRecordings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is CustomCommands.GoToRecordingsArgs;
		}

		private void GoToRecordings_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CustomCommands.GoToRecordingsArgs args = e.Parameter as CustomCommands.GoToRecordingsArgs;
			// The recordings view gets the room, session id and session time carried by the
			// command arguments.
			ReplaceMainChild(new Recordings.Recordings(args.Room, args.SessionId, args.SessionTime));
		}

		private void GoToLiveRoomReconnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is CustomCommands.LiveRoomReconnectionParams;
		}

		private void GoToLiveRoomReconnect_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CustomCommands.LiveRoomReconnectionParams args = e.Parameter as CustomCommands.LiveRoomReconnectionParams;
			// The reconnection view is told whether the room was reallocated.
			ReplaceMainChild(new LiveRoomReconnection(args.Room, args.WasRoomReallocated));
		}

		private void GoToAuthError_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = e.Parameter is CustomCommands.GoToAuthErrorArgs;
		}

		private void GoToAuthError_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CustomCommands.GoToAuthErrorArgs args = e.Parameter as CustomCommands.GoToAuthErrorArgs;

			LoginContainer loginContainer = new LoginContainer() { View = new AuthErrorView(args.Title, args.Detail) };
			ReplaceMainChild(loginContainer);
		}

		private bool IsLoggedIn()
        {
			return GraphQLClient_IsLoggedIn();
		}

		private void GoToDashboard(bool showPostLoginAnimation = false)
        {
			App app = (App)Application.Current;
			var hostServer = app.TempHostServer;
			// A temporary host server on the App takes precedence: it is deleted and the login
			// view is shown even if the user is logged in.
			if (hostServer != null)
            {
				// A temporary host server exists: delete it and go to login
				app.DeleteTempHostServer();
				GoToLogin();
			}
			else
            {
				// Go to dashboard
				Dashboard.Dashboard dashboardView = new Dashboard.Dashboard(showPostLoginAnimation);
				ReplaceMainChild(dashboardView);
			}
		}

		private void GoToRoom(string roomId, String roomHash)
        {
			// The async lambda becomes an async void Action, so Invoke returns when it reaches its
			// first await, not when the room view is shown. Code after the await resumes on the UI
			// thread through the dispatcher.
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
			{
				// start fetching the room features
				var featuresTask = FeaturesByRoomID(roomId);

				// The features request is started before this synchronous native join call, so the
				// two overlap instead of running one after the other.
				IntPtr ptr = GraphQLClient_JoinRoomSequence(roomId, roomHash);
				Room room = Room.RoomFromPtr(ptr);
				room.Mode = RoomModes.StreamOnly;

				// finish getting the features
				room.Features = await featuresTask;

				// reset cameras and mics to off
				WebRTC.WebRTC_SetVideoCapture(-1);
				WebRTC.WebRTC_SetMic(-1);

				// set the speaker
				DeviceConfiguration deviceConfiguration = DeviceConfiguration.Load();
				// The speaker index comes from the saved device configuration, while camera and
				// mic are switched off.
				WebRTC.WebRTC_SetSpeaker(deviceConfiguration.SpeakerIndex);

				LobbyToLiveRoom transition = new LobbyToLiveRoom();
				transition.DataContext = this.DataContext;
				ReplaceMainChild(transition);
				// Room is assigned after the transition is in the tree, the same order
				// StartLiveRoomTransition uses.
				transition.Room = room;
			}));
		}

		private void GoToAccount()
        {
			Account.Account accountView = new Account.Account();
			ReplaceMainChild(accountView);
		}

		private void GoToLogin()
        {
			PreLogin preLoginView = new PreLogin();

			LoginContainer loginContainer = new LoginContainer();
			loginContainer.View = preLoginView;
			ReplaceMainChild(loginContainer);
		}

		private void StartLiveRoomTransition()
        {
			LobbyToLiveRoom transition = new LobbyToLiveRoom();
			transition.DataContext = this.DataContext;
			// ReplaceMainChild returns the previous view, which must be the Lobby whose
			// LobbyContext supplies the room.
			var lobby = ReplaceMainChild(transition) as Lobby;
			transition.Room = (lobby.DataContext as LobbyContext).Room;
		}

		public void CredentialsExpired()
		{
			// This may be called from native code. The logout and toast run synchronously on the
			// UI thread, and they are skipped if Application.Current is null.
			Application.Current?.Dispatcher.Invoke(() => {
				// The routed command is targeted at this window so it does not depend on keyboard
				// focus.
				CustomCommands.Logout.Execute(null, this);
				ToastPopup.Error("Session was terminated", true, 3.0d);
			});
			// After the UI has switched to login, the websocket is closed and the live room
			// globally quit on the calling thread.
			GraphQLClient_WebsocketEnd();
			LiveRoomInterface.LiveRoom_GlobalQuit();
		}

		public void ConnectionError()
		{
			Application.Current?.Dispatcher.Invoke(() => {
				ToastPopup.Error("We are having problems connecting to our servers", true, 3.0d);
			});
		}

		private void Window_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			DpiScale = e.NewDpi;

			// Only the horizontal DPI scale is passed to the SDL live room view.
			SDLinterface_UpdateWindowScale(EventTarget.LiveRoomView, (float)e.NewDpi.DpiScaleX);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The updater is launched without force on every load; forced launches come from
			// OnForceUpdate.
			LaunchUpdater();
			DpiScale = VisualTreeHelper.GetDpi(this);

			// Handle Login Persistence
			if (IsLoggedIn())
			{
				// If so, go to dashboard or room
				var roomId = Configuration.GetPropertyString(Configuration.ROOM_ID_STREAM_ONLY_KEY, "");
				var roomHash = Configuration.GetPropertyString(Configuration.ROOM_HASH_STREAM_ONLY_KEY, "");
				
				// Both the stored room id and the room hash must be present to rejoin a
				// stream-only room; otherwise the dashboard opens with the post-login animation.
				if (roomId == "" || roomHash == "")
				{
					GoToDashboard(true);
				}
				else
				{
					GoToRoom(roomId, roomHash);
				}

			}

			((App)Application.Current).ArgumentsReceived += Window_ProgramInstanceOpened;
			// The handler is hooked before this instance's own arguments are processed. IsLoaded
			// is already true during Loaded, so these startup options are not dropped.
			ArgumentOptions options = new ArgumentOptions(Environment.GetCommandLineArgs());
			handleNewArgumentOptions(options);

		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			var app = ((App)Application.Current);
			if (app != null)
			{
				// Unhooking keeps the App from calling into a window that is no longer loaded.
				app.ArgumentsReceived -= Window_ProgramInstanceOpened;
			}
		}

		private void handleNewArgumentOptions(ArgumentOptions options)
		{
			// Options that arrive before the window has loaded are ignored.
			if (!IsLoaded)
			{
				return;
			}

			Dispatcher.BeginInvoke(new Action(async () =>
			{
				if (options.OpenRoom || options.SSOLogin)
				{
					if (this.WindowState == WindowState.Minimized)
					{
						this.WindowState = WindowState.Normal;
					}

					this.Activate();
					this.Focus();
					// Setting Topmost on and then off brings the window to the front without
					// leaving it always on top.
					this.Topmost = true;
					this.Topmost = false;

					// When both flags are set, OpenRoom wins and SSO login is not attempted.
					if (options.OpenRoom)
					{
						UIElement currentView = GetMainChild();
						// During a call the live room handles the link itself instead of leaving
						// the room.
						if (currentView is Fennodex.WPF.LiveRoom.LiveRoom)
						{
							// We are In a call
							var liveRoom = currentView as Fennodex.WPF.LiveRoom.LiveRoom;

							liveRoom.HandleNewArgumentOptions(options);
						}
						else
						{
							// Go to login if necessary, then join
							JoinRoom.JoinWithLink(options.OpenRoomFullLink);
						}
					}
					else if (options.SSOLogin)
					{
						UIElement currentView = GetMainChild();
						string roomHash = string.Empty;

						ConnectionInfo connInfo = GetConnectionInfo();
						if (currentView is LoginContainer container)
						{
							// The room hash is taken from the login view on screen, if it has one,
							// so a successful SSO login can go on to join that room.
							Grid grid = container.FindName("Content") as Grid;
							UIElement content = grid.Children[0];

							if (content is UserControl control && control.DataContext is LoginContainerContext context)
							{
								roomHash = context.RoomHash;
							}
						}

						// The tracking id is read before the await; the UI thread stays free while
						// the SSO request is pending.
						RESTApi.SSOLoginResponse restResponse = await RESTApi.SSOLogin(connInfo.TrackingID);

						if (restResponse.Status == RESTApi.StatusCode.Success)
						{
							if (roomHash != string.Empty)
							{
								Fennodex.WPF.Login.JoinRoom.JoinWithHash(roomHash);
							}
							else
							{
								// With no pending room, success is treated like a finished login,
								// which opens the dashboard and subscribes to AppleTV events.
								CustomCommands.TryExecute(CustomCommands.LoginComplete);
							}
						}
						else
						{
							ToastPopup.Error("SSO Login Fail", true, 3.0d);
						}
					}
				}
			}));

		}

		private void LaunchUpdater(bool force = false)
		{
			// Process.Start runs on a background thread, and any exception from it is logged
			// rather than rethrown. The argument is "force" for a forced update and empty
			// otherwise.
			Thread updaterThread = new Thread(() =>
			{
				try
				{
					Process.Start("Fennodex.WinUpdater.exe", force ? "force" : "");
				}
				catch(Exception e)
				{
					NativeMethods.Logger.Error("Updater launch error:");
					NativeMethods.Logger.Error(e.ToString());
				}

			});
			updaterThread.Start();
		}


		private void OnForceUpdate()
		{
			// The synchronous Invoke blocks the calling thread until the logout and forced updater
			// launch have run on the UI thread.
			Application.Current.Dispatcher.Invoke(new Action(() => {
				CustomCommands.Logout.Execute(null, this);
				LaunchUpdater(true);
			}));
		}

		public void Window_ProgramInstanceOpened(object sender, ArgumentsReceivedEventArgs e)
		{
			handleNewArgumentOptions(e.Options);
		}

		private void SubscribeToAppleTVEvents()
		{
			appleTVAttacherCallback = new AttacherCodeUpdateCallback(AppleTVApprovedCallback);
			// A negative return code means the subscription failed; the field above keeps the
			// delegate alive for the native subscription.
			int errCode = GraphQLClient_WebsocketAppleTVNotificationSubscribe(appleTVAttacherCallback);

			if (errCode < 0)
			{
				Logger.Error("Failed to subscribe to AppleTV login state notification (websocket).");
			}
		}

		//Callback for AppleTV notifications. Corresponds to the callback type expected by NativeMethods.GraphQL.GraphQLClient_WebsocketAppleTVNotificationSubscribe
		private void AppleTVApprovedCallback(IntPtr cDeviceName, bool approved)
		{
			// BeginInvoke returns at once, so the native caller is not held up while the string is
			// converted and the dialog is shown on the UI thread.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				string deviceName = CStringToString(cDeviceName, true);
				Fennodex.WPF.AppleTV.AppleTVResultDialog.Show(approved, deviceName);
			}));
		}

		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// Top and Left are device-independent WPF units cast to int, which drops fractions,
			// and the same position is sent to both the live room and video SDL views.
			Fennodex.UI.NativeMethods.SDL.SDLinterface_PushWindowMovedEvent(EventTarget.LiveRoomView, (int)( Top), (int)(Left));
			Fennodex.UI.NativeMethods.SDL.SDLinterface_PushWindowMovedEvent(EventTarget.VideoView, (int)( Top), (int)( Left));
		}
	}
}
