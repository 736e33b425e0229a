/*
 * Acts as the application shell. It swaps the single view at index 0 of MainGrid between the
 * login, dashboard, account, auth-error and live-room views in answer to routed commands. It also
 * forwards callbacks from the native library (GraphQL connection errors, REST credential expiry,
 * Apple TV approval) to the UI dispatcher. On load it starts the updater, chooses the first view
 * from the login state and the saved room settings, then handles the program's own arguments and
 * those forwarded by later instances. Closing quits the native live room and Qt app while a
 * watchdog thread kills the process if that takes longer than three seconds.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennodex.UI;
using Fennodex.WPF.Account;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;
using Fennodex.WPF.Transitions;

namespace Fennodex.WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each delegate handed to native code is kept in a field, so it stays referenced for as
        /// long as the window exists.
        /// </summary>
        UI.NativeMethods.GraphQL.ConnectionErrorCallback gqlConnErrCallback;
        /// <summary>
        /// Saved when fullscreen is switched on and restored when it is switched off. Its default
        /// value is Normal, so switching off without a prior switch-on restores Normal.
        /// </summary>
        WindowState prevWindowState;
        UI.NativeMethods.RESTApi.EventCallback restCredentialsExpiredCallback;
        UI.NativeMethods.GraphQL.AttacherCodeUpdateCallback appleTVAttacherCallback;

        public MainWindow()
        {
            InitializeComponent();
            gqlConnErrCallback = new UI.NativeMethods.GraphQL.ConnectionErrorCallback(this.ConnectionError);
            restCredentialsExpiredCallback = new UI.NativeMethods.RESTApi.EventCallback(this.CredentialsExpired);
            UI.NativeMethods.GraphQL.GraphQLClient_SetConnectionErrorCallback(gqlConnErrCallback);
            // The callback is registered under a string name in asynchronous mode.
            // CredentialsExpired only queues its work on the window's dispatcher, so it never
            // touches UI elements on the calling thread.
            UI.NativeMethods.RESTApi.SetEventCallback("WPF_CredentialsExpired",
                UI.NativeMethods.RESTApi.Event.CredentialsExpired,
                restCredentialsExpiredCallback,
                UI.NativeMethods.RESTApi.EventMode.Asynchronous);

            // The version file is read relative to the current working directory. If it is
            // missing, the exception is thrown here, during construction.
            Title = "Fennodex " + System.IO.File.ReadAllText("current-version.txt");
        }

        /// <summary>
        /// Only Window_DpiChanged writes this property within this class.
        /// </summary>
        public DpiScale DpiScale { get; set; }

        #region Commands
        void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        void OnMaximizeRestoreButtonClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
        #endregion

        /// <summary>
        /// This flag is shared between OnClosing and the watchdog thread. It is cleared at the
        /// start of each close and set only after both native shutdown calls have returned.
        /// </summary>
        bool quitSuccess = false;
        const int windowCloseTimeout_ms = 3000;
        protected override void OnClosing(CancelEventArgs e)
        {
            // Start a new thread that will kill the process in case termination takes too long

            // We need this because the lib file may be waiting for a mutex that is locked because
            // the lib file thread that wants to lock is waiting for a callback to the non-existing
            // WPF side to finish.

            quitSuccess = false;
            // The watchdog sleeps 3000 ms and then kills the process unless quitSuccess has been
            // set by then. The thread is not marked as background, so it keeps the process alive
            // until its sleep ends, even when quitting is fast.
            var t = new Thread(() =>
            {
                Thread.Sleep(windowCloseTimeout_ms);
                if (quitSuccess) return;

                // LiveRoom_Quit is taking too long - kill the process now
                UI.NativeMethods.Logger.Error("LiveRoom_Quit took too long, forcing process kill...");
                Process.GetCurrentProcess().Kill();
            });
            t.Start();

            // The live room is quit before the Qt app is destroyed. If either call hangs,
            // quitSuccess stays false and the watchdog kills the process.
            UI.NativeMethods.LiveRoomInterface.LiveRoom_Quit();
            UI.NativeMethods.LiveRoomInterface.GUI_DestroyQtApp();
            quitSuccess = true;
            base.OnClosing(e);
        }

        void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the header toggles maximize. Null arguments are passed because the
            // handler ignores them.
            if (e.ClickCount == 2)
                OnMaximizeRestoreButtonClick(null, null);
        }

        /// <summary>
        /// MainGrid must already hold at least one child, because index 0 is treated as the current
        /// view. The replaced element is returned, but the callers in this class ignore it.
        /// </summary>
        UIElement ReplaceMainChild(UIElement newElement)
        {
            var mainGrid = this.FindName("MainGrid") as Grid;
            UIElement oldElement = mainGrid.Children[0];
            mainGrid.Children.RemoveAt(0);
            mainGrid.Children.Insert(0, newElement);
            return oldElement;
        }

        UIElement GetMainChild()
        {
            var mainGrid = this.FindName("MainGrid") as Grid;
            return mainGrid.Children[0];
        }

        void GoToLogin_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The login command is enabled only while logged out, while the dashboard and account
            // commands are enabled only while logged in.
            e.CanExecute = !IsLoggedIn();
        }
        void GoToLogin_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GoToLogin();
        }

        void Logout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void Logout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Logout();
        }

        void LoginComplete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void LoginComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Apple TV subscription is set up on every login completion before the dashboard
            // is shown with the post-login animation.
            this.SubscribeToAppleTVEvents();
            GoToDashboard(true);
        }

        void GoToRoomMFACode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only when the parameter carries the room hash and mode that
            // RoomMFACode needs.
            e.CanExecute = e.Parameter != null &&
                e.Parameter is CustomCommands.GoToRoomMFACodeArgs;
        }
        void GoToRoomMFACode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var args = e.Parameter as CustomCommands.GoToRoomMFACodeArgs;
            var newView = new Login.RoomMFACode(args.RoomHash, args.RoomMode);
            var container = new Login.LoginContainer{ View = newView };
            ReplaceMainChild(container);
        }

        void GoToSetupMFA_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void GoToSetupMFA_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameterless RoomMFACode is the view used for MFA setup, as opposed to a
            // room-specific code entry.
            var container = new Login.LoginContainer { View = new Login.RoomMFACode() };
            ReplaceMainChild(container);
        }
        void EnterRoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // EnterRoom runs only with a Room parameter, which the transition's end handler later
            // reads back.
            e.CanExecute = e.Parameter is Room;
        }

        void CompleteViewTransition_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This command is enabled only while a transition is running. StopTransition ends that
            // transition early.
            e.CanExecute = MainGridTransition.IsActive();
        }

        void CompleteViewTransition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainGridTransition.StopTransition();
        }

        void EnterRoom_TransitionEnded(object sender, EventArgs e)
        {
            // The event args here are the ExecutedRoutedEventArgs that EnterRoom_Executed passed
            // to StartTransition, which is how the Room reaches this handler.
            var eventArgs = (e as ExecutedRoutedEventArgs);
            Room room = eventArgs?.Parameter as Room;
            ReplaceMainChild(new LiveRoom.LiveRoom(room));
        }

        void EnterRoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The live room replaces the current view only when the transition ends, not when the
            // command runs.
            MainGridTransition.StartTransition(EnterRoom_TransitionEnded, e);
        }

        void GoToDashboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsLoggedIn();
        }
        void GoToDashboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GoToDashboard();
        }

        void GoToAccount_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsLoggedIn();
        }
        void GoToAccount_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GoToAccount();
        }

        void ToggleFullscreen_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        void ToggleFullscreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only the string "on" enters fullscreen. Any other value, including null, restores
            // the border and the saved window state.
            if (e.Parameter != null && e.Parameter as string == "on")
            {
                prevWindowState = WindowState;
                // Passing through Normal before removing the border and maximizing makes the
                // borderless maximize apply even when the window was already maximized.
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = prevWindowState;
            }
        }

        void GoToUIElem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is UIElement;
        }
        /// <summary>
        /// Any UIElement can become the main view. CanExecute has already ensured the cast
        /// succeeds.
        /// </summary>
        void GoToUIElem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var elem = e.Parameter as UIElement;
            ReplaceMainChild(elem);
        }

        void GoToAuthError_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is CustomCommands.GoToAuthErrorArgs;
        }
        void GoToAuthError_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var args = e.Parameter as CustomCommands.GoToAuthErrorArgs;
            var newView = new Login.AuthErrorView(args.Title, args.Detail);
            var container = new Login.LoginContainer { View = newView };
            ReplaceMainChild(container);
        }

        bool IsLoggedIn()
        {
            return UI.NativeMethods.RESTApi.BackendAPI_IsLoggedIn();
        }

        void GoToDashboard(bool showPostLoginAnimation = false)
        {
            var app = (UI.App)Application.Current;
            // When a temporary host server exists, the dashboard is never shown. Instead the user
            // is logged out, which ends at the login view, and the server is deleted.
            if (app.TempHostServer != null)
            {
                Logout();
                app.DeleteTempHostServer();
            }
            else
            {
                var db = new Dashboard.Dashboard(showPostLoginAnimation);
                ReplaceMainChild(db);
            }
        }

        void GoToAccount()
        {
            var ac = new Account.Account();
            ReplaceMainChild(ac);
        }

        void Logout()
        {
            // The native logout and the websocket shutdown run only while logged in. The login
            // view is shown in either case.
            if (IsLoggedIn())
            {
                UI.NativeMethods.RESTApi.Logout();
                UI.NativeMethods.GraphQL.GraphQLClient_WebsocketEnd();
            }

            GoToLogin();
        }

        void GoToLogin()
        {
            var container = new Login.LoginContainer();
            container.View = new Login.PreLogin();
            ReplaceMainChild(container);
        }

        public void CredentialsExpired()
        {
            // BeginInvoke queues the work and returns at once, so the native callback does not
            // wait for the logout.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
            {
                Logout();
                ToastPopup.Error("Your access has expired", true, 3);
            });
        }

        public void ConnectionError()
        {
            // Invoke is synchronous, so the native caller waits until the toast has been shown.
            // The null-conditional skips everything when there is no current Application.
            Application.Current?.Dispatcher.Invoke((Action)delegate
            {
                ToastPopup.Error("We are having problems connecting to our servers", true, 3);
            });
        }

        void Window_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            DpiScale = e.NewDpi;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The updater is started on every load, before the first view is chosen.
            LaunchUpdater();

            if (IsLoggedIn())
            {
                string roomId = UI.NativeMethods.Configuration.GetPropertyString("room.Id", "");
                string roomHash = UI.NativeMethods.Configuration.GetPropertyString("room.Hash", "");
                // A saved room is rejoined only when both its id and its hash are non-empty.
                // Otherwise the dashboard is shown with the post-login animation.
                if (roomId == "" || roomHash == "")
                    GoToDashboard(true);
                else
                    Login.JoinRoom.JoinWithHash(roomHash, true, true);
            }
            else
            {
                GoToLogin();
            }

            ((UI.App)Application.Current).ArgumentsReceived += Window_ProgramInstanceOpened;
            // The program's own arguments are handled after the subscription, so they go through
            // the same path as arguments from later instances.
            var options = new ArgumentOptions(Environment.GetCommandLineArgs());
            handleNewArgumentOptions(options);
        }

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            var app = (UI.App)Application.Current;
            // The null check covers the case where there is no current App when the window
            // unloads.
            if (app != null)
                app.ArgumentsReceived -= Window_ProgramInstanceOpened;
        }

        void handleNewArgumentOptions(ArgumentOptions options)
        {
            // Arguments arriving before the window has loaded are dropped. Window_Loaded handles
            // the startup arguments itself once loading is complete.
            if (!this.IsLoaded)
                return;

            // The handler is queued on the dispatcher. Because the async lambda starts there, the
            // code after the await below also resumes on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (!options.OpenRoom && !options.SSOLogin && !options.BOXLogin && !options.FrameIOLogin)
                    return;

                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
                this.Focus();
                // Turning Topmost on and then straight off brings the window to the front without
                // leaving it always on top.
                Topmost = true;
                Topmost = false;

                if (options.OpenRoom || options.BOXLogin || options.FrameIOLogin)
                {
                    // Room, BOX and Frame.io arguments go to the live room when one is showing.
                    // Otherwise the full room link is joined, even for the two login options.
                    var liveRoom = GetMainChild() as LiveRoom.LiveRoom;
                    if (liveRoom != null)
                        liveRoom.HandleNewArgumentOptions(options);
                    else
                        Login.JoinRoom.JoinWithLink(options.OpenRoomFullLink);
                }
                else if (options.SSOLogin)
                {
                    var currentView = GetMainChild();
                    string roomHash = string.Empty;
                    var connInfo = UI.NativeMethods.Configuration.GetConnectionInfo();
                    var container = currentView as Login.LoginContainer;
                    // When a login view is showing, the room hash is read from the DataContext of
                    // its current child, so a room join that was pending before SSO resumes
                    // afterwards. This assumes the Content grid has at least one child.
                    if (container != null)
                    {
                        var grid = container.FindName("Content") as Grid;
                        var control = grid.Children[0] as UserControl;
                        var context = control?.DataContext as Login.LoginContainerContext;
                        if (context != null)
                            roomHash = context.RoomHash;
                    }

                    // The SSO request uses the TrackingID from the connection settings.
                    var response = await UI.NativeMethods.RESTApi.SSOLogin(connInfo.TrackingID);
                    if (response.Status == UI.NativeMethods.RESTApi.StatusCode.Success)
                    {
                        // With a saved hash, the user joins that room directly. Without one, the
                        // LoginComplete command subscribes to Apple TV events and shows the
                        // dashboard.
                        if (roomHash != string.Empty)
                            Login.JoinRoom.JoinWithHash(roomHash, false, false);
                        else
                            CustomCommands.TryExecute(CustomCommands.LoginComplete, "", this);
                    }
                    else
                    {
                        ToastPopup.Error("SSO Login Fail", true, 3);
                    }
                }
            }));
        }

        void LaunchUpdater(bool force = false)
        {
            // When the native flag reports the Windows updater as disabled, nothing is started.
            if (!UI.NativeMethods.LiveRoomInterface.GUI_IsWindowsUpdaterEnabled())
                return;

            var t = new Thread(() =>
            {
                try
                {
                    // The process is started on its own thread with either the argument "force" or
                    // an empty argument string. Any failure to launch is only logged.
                    Process.Start("FennodexUpdater.exe", force ? "force" : "");
                }
                catch (Exception ex)
                {
                    UI.NativeMethods.Logger.Error("Updater launch error:");
                    UI.NativeMethods.Logger.Error(ex.ToString());
                }
            });
            t.Start();
        }

        public void Window_ProgramInstanceOpened(object sender, ArgumentsReceivedEventArgs e)
        {
            // This public handler is what Window_Loaded attaches to App.ArgumentsReceived and
            // Window_Unloaded detaches.
            handleNewArgumentOptions(e.Options);
        }

        void SubscribeToAppleTVEvents()
        {
            // A new delegate replaces the field on each subscription, keeping the latest one
            // referenced. A negative result is only logged.
            appleTVAttacherCallback = new UI.NativeMethods.GraphQL.AttacherCodeUpdateCallback(OnAppleTVApproved);
            int result = UI.NativeMethods.GraphQL.GraphQLClient_WebsocketAppleTVNotificationSubscribe(appleTVAttacherCallback);
            if (result < 0)
                UI.NativeMethods.Logger.Error("Failed to subscribe to AppleTV login state notification (websocket).");
        }

        void OnAppleTVApproved(IntPtr cDeviceName, bool approved)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
            {
                // The native string is converted inside the queued delegate, on the UI thread,
                // before the result dialog is shown.
                string deviceName = UI.NativeMethods.GraphQL.CStringToString(cDeviceName, true);
                AppleTV.AppleTVResultDialog.Show(approved, deviceName);
            });
        }
    }
}
