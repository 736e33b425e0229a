/*
 * Shows a pre-room lobby for one room. The constructor starts fetching the room's features and
 * authorization, then joins the room in the background or sends the user to an MFA page, and
 * meanwhile shows a spinner in a separate borderless window laid over the main window. The spinner
 * goes away once the room update and the local video preview have both reported in, or at once on
 * a forced removal; device and placeholder handling is wired up at that point. A DispatcherTimer
 * refreshes the participant count every five seconds on a worker thread. On unload the control
 * releases its native audio callback, video and level meter, and it shuts the live-room library
 * down only if the user did not go on into the live room.
 */
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Dashboard;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static Fennodex.UI.NativeMethods.GraphQL;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using static Fennodex.UI.NativeMethods.RESTApi;
using static Fennodex.UI.NativeMethods.WebRTC;
using Room = Fennodex.WPF.Dashboard.Room;

namespace Fennodex.WPF.PreRoom
{
    public partial class Lobby : UserControl
    {
        /// <summary>
        /// Wraps DataContext; because of the `as` cast it reads null whenever DataContext holds
        /// anything other than a LobbyContext.
        /// </summary>
        LobbyContext lobbyContext
        {
            get
            {
                return DataContext as LobbyContext;
            }

            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Set only by GoToLiveRoom_OnClick; Lobby_Unloaded reads it to decide whether to call
        /// LiveRoom_GlobalQuit.
        /// </summary>
        private bool joinedRoom = false;
        private LobbyVideoManager videoManager;
        private Room room;

        /// <summary>
        /// Kept in a field so the delegate handed to WebRTC_RegisterOnAudioDeviceChange stays
        /// referenced by this control for as long as the control lives.
        /// </summary>
        private Fennodex.UI.NativeMethods.WebRTC.AudioDeviceChangeCallback audioDeviceChangeCallback;

        /// <summary>
        /// Both tasks start in the constructor. updateRoomData blocks on roomAuthTask.Result on its
        /// worker thread, and the completion callback awaits featuresTask on the UI thread.
        /// </summary>
        private Task<FeaturesResponse> featuresTask;
        private Task<RoomAuthorizationResponse> roomAuthTask;

        private Action<string, string> updateRoomData = null;
        /// <summary>
        /// Stays -1 until OnVideoLoaded supplies the real view id, so the LobbyContext is first
        /// built with -1.
        /// </summary>
        private int videoViewId = -1;
        /// <summary>
        /// Counts the non-forced RemoveOverlays calls still needed: one after a successful room
        /// update and one from OnVideoLoaded. For example, the first call takes it from 2 to 1 and
        /// does nothing, and the second takes it to 0 and removes the overlays. Later calls push it
        /// below zero and no longer trigger removal unless forced.
        /// </summary>
        private int overlayHold = 2;
        private Window loadingOverlay = null;

        private DispatcherTimer reloadLobbyTimer;
        /// <summary>
        /// isUpdating and updateThread are only changed on the UI thread, either in
        /// UpdateParticipantCount or in its dispatcher callback, so at most one refresh thread runs
        /// at a time.
        /// </summary>
        private bool isUpdating = false;
        private Thread updateThread = null;

        public Lobby(Room room)
        {
            lobbyContext = new LobbyContext(videoViewId, room, this);
            this.room = room ?? throw new ArgumentNullException(nameof(room));

            InitializeComponent();
            // The spinner window is shown immediately and covers the main window until
            // RemoveOverlays closes it.
            InitializeOffscreenLoadingOverlay();

            videoManager = new LobbyVideoManager(this);

            videoManager.OnLoaded = OnVideoLoaded;
            videoManager.OnConfigureDevices = OnConfigureDevices;
            videoManager.DelayCaptureMilis = 1000;

            audioDeviceChangeCallback = OnAudioDeviceChange;

            // Starting both requests here lets them run while the rest of the control initializes.
            featuresTask = FeaturesByRoomID(room.Id);
            roomAuthTask = GetRoomAuthorization(room.Id);


            UpdateRoom();
            StartReloadLobbyTimer();
        }

        void InitializeVideo()
        {
            videoManager.Initialize(this.ControlHostElement);
        }
        
        private void UpdateRoom()
        {
            // Runs on a thread-pool thread through BeginInvoke. If the room is MFA-protected and
            // the user neither signed in with org SSO nor has already passed room MFA, it switches
            // to the UI thread and goes to the MFA code page when the account is verified, or to
            // MFA setup otherwise. In that case the room is not replaced. In every other case it
            // joins the room and swaps in the returned room object.
            updateRoomData = (string id, string hash) =>
            {
                var roomAuth = roomAuthTask.Result;
                if (roomAuth.IsMFAProtected && !roomAuth.DidUserSignInWithOrgSSO && !room.UserVerifiedRoomMFA)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (roomAuth.IsAccountAuthVerified)
                        {
                            // Forced removal closes the spinner without waiting for the hold
                            // count, since the lobby is being left.
                            RemoveOverlays(true);
                            CustomCommands.TryExecute(CustomCommands.GoToRoomMFACode, room, Application.Current.MainWindow);
                        }
                        else
                        {
                            RemoveOverlays(true);
                            CustomCommands.TryExecute(CustomCommands.GoToSetupMFA, null, Application.Current.MainWindow);
                        }
                    }));
                }
                else
                {
                    var oldMode = room.Mode;
                    // The native join returns a pointer, which Room.RoomFromPtr turns into a
                    // managed room.
                    var roomPtr = GraphQLClient_JoinRoomSequence(id, hash);
                    var newRoom = Room.RoomFromPtr(roomPtr);
                    // Carries the Mode already set on the current room, and a room MFA the user
                    // already passed, over to the freshly joined room, so the join result does not
                    // replace them.
                    newRoom.Mode = oldMode;
                    newRoom.UserVerifiedRoomMFA = room.UserVerifiedRoomMFA;
                    room = newRoom;
                }
            };

            // Runs when updateRoomData finishes and marshals back to the UI thread. EndInvoke
            // rethrows any exception from the worker, including a failed authorization task
            // surfacing through .Result.
            var callback = new AsyncCallback((ar) =>
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    async () =>
                    {
                        try
                        {
                            updateRoomData.EndInvoke(ar);
                        }
                        catch (Exception ex)
                        {
                            // The room could not be authorized or joined, so the lobby is left
                            // instead of going on with the room it was opened with.
                            Fennodex.UI.NativeMethods.Logger.Error("Error while updating the lobby's room: " + ex.Message);
                            RemoveOverlays(true);
                            Login.JoinRoom.GoToUnexpectedError();
                            return;
                        }
                        // The features are attached to whichever room object is current after the
                        // swap, so the newly joined room carries them when it is published to the
                        // context.
                        room.Features = await featuresTask;
                        lobbyContext.Room = room;
                        // A non-forced call, so it counts as the room-update half of overlayHold.
                        RemoveOverlays();
                    }));
            });
            // Passes the id and hash of the room the lobby was opened with.
            updateRoomData.BeginInvoke(room.Id, room.Hash, callback, null);
        }

        /// <summary>
        /// Called back by LobbyVideoManager. It reads the mode from lobbyContext.Room, which keeps
        /// the mode carried over from the original room.
        /// </summary>
        private void OnConfigureDevices()
        {
            // If a room only has Stream capability, use dummy device settings (camera/mic will never be needed)
            if (lobbyContext.Room.Mode == RoomModes.StreamOnly)
            {
                // -1 is the camera and mic index for "none", matching the -1 indices OnVideoLoaded
                // stores for stream-only rooms. The speaker is still configured so the stream can
                // be heard.
                WebRTC_SetVideoCapture(-1);
                WebRTC_SetMic(-1);

                var config = DeviceConfiguration.Load();
                WebRTC_SetSpeaker(config.SpeakerIndex);
            }
            else
            {
                var config = DeviceConfiguration.Load();
                WebRTC_SetVideoCapture(config.CameraIndex);
                WebRTC_SetMic(config.MicIndex);
                WebRTC_SetSpeaker(config.SpeakerIndex);

                // Turns the saved quality preset into a capture width, height and frame rate.
                DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(config.CameraQualityPreset, out int width, out int height, out int fps);
                LiveRoom_SetLocalCameraProperties(width, height, fps);

                var micIndex = config.MicIndex;
                // An out argument is always assigned by the callee, so the configured index is
                // replaced by the one WebRTC_GetActualMicIndex reports, and the level meter
                // follows that device.
                WebRTC_GetActualMicIndex(out micIndex);
                LiveRoom_AudioInputLevelMeter_Start(micIndex);


                // Copies the saved enable flags into the context. They drive the placeholder
                // visibility that Device_PropertyChanged handles once RemoveOverlays subscribes
                // it.
                lobbyContext.Device.CamEnabled = config.CameraEnabled;
                lobbyContext.Device.MicEnabled = config.MicEnabled;
            }
        }

        private void OnVideoLoaded(int videoViewId)
        {
            // The placeholder stays visible until Device_PropertyChanged decides otherwise.
            CameraPlaceholder.Visibility = Visibility.Visible;
            this.videoViewId = videoViewId;
            this.lobbyContext.VideoViewId = videoViewId;

            // Update device context with device indices (-1) since we never load devices on stream only rooms
            if (room.Mode == RoomModes.StreamOnly)
            {
                lobbyContext.Device.CameraIndex = -1;
                lobbyContext.Device.MicrophoneIndex = -1;
            }

            RemoveOverlays();
        }

        /// <summary>
        /// Subscribing to device changes and registering the native audio callback both happen
        /// here, so neither is active until the spinner is removed.
        /// </summary>
        private void RemoveOverlays(bool force = false)
        {
            overlayHold--;

            if (force || overlayHold == 0)
            {
                lobbyContext.Device.PropertyChanged += Device_PropertyChanged;
                lobbyContext.Device.CamEnabled = lobbyContext.Device.CamEnabled; // Force RefreshPlaceholderVisibility

                WebRTC_RegisterOnAudioDeviceChange(audioDeviceChangeCallback);

                // Closing the window also runs its Closed handler, which detaches every
                // main-window handler added in InitializeOffscreenLoadingOverlay.
                loadingOverlay.Close();
                MainGrid.Children.Remove(OnScreenOverlay);
            }
        }

        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceContext.IsCameraPlaceholderVisible))
            {
                // Stream-only rooms always show the placeholder. The video host is also given
                // width 0 so that, besides being collapsed, it takes up no layout space.
                if (lobbyContext.Device.IsCameraPlaceholderVisible || room.Mode == RoomModes.StreamOnly)
                {
                    ControlHostElement.Width = 0;
                    ControlHostElement.Visibility = Visibility.Collapsed;

                    CameraPlaceholder.Visibility = Visibility.Visible;
                }
                else
                {
                    // NaN restores automatic sizing after the width was forced to 0.
                    ControlHostElement.Width = double.NaN; // Auto
                    ControlHostElement.Visibility = Visibility.Visible;

                    CameraPlaceholder.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnAudioDeviceChange(int change)
        {
            // The callback can arrive off the UI thread. It hops to the dispatcher, then runs the
            // device update on a thread-pool task so the UI thread is not held while the device
            // list changes.
            this.Dispatcher.Invoke(async () =>
            {
                var ctx = lobbyContext; // Ensure reference to lobby context does not go out of scope while the asynchronous action is being invoked
                await Task.Factory.StartNew(() =>
                {
                    ctx.Device.OnAudioDeviceChange(change);
                });
            });
        }

        private void DeviceSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var device = (DataContext as LobbyContext).Device;
            var popup = DeviceSelector.ShowPopup(device);

            // Saving in the popup refreshes the preview so new device choices take effect in the
            // lobby.
            popup.Saved += (object s, EventArgs _e) =>
            {
                videoManager.RefreshVideo();
            };
            popup.Room = lobbyContext.Room;
            popup.Mode.SelectedItem = lobbyContext.Room.Mode;
            popup.Mode.Visibility = Visibility.Visible;
            popup.UpdateDevices();
        }

        private void Lobby_Loaded(object sender, RoutedEventArgs ev)
        {
            // The live-room library is initialized before the video host, since LobbyVideoManager
            // starts the preview inside it. Lobby_Unloaded undoes this with LiveRoom_GlobalQuit.
            LiveRoom_GlobalInit();
            InitializeVideo();
        }

        private void InitializeOffscreenLoadingOverlay()
        {
            // A separate borderless window tracks the main window's position, size, DPI,
            // visibility and activation to act as a loading cover.
            loadingOverlay = new Window();

            var mainWindow = Application.Current.MainWindow;
            var positionAndResize = new Action(() => {
                // Example: a non-maximized main window at Left 100, Top 50, 1280×720, with a
                // 23-pixel caption, gives an overlay at Left 105, Top 78, 1270 wide and 687 high.
                double titleHeight = SystemParameters.WindowCaptionHeight;
                double margin = 5; // Minimal space to allow showing window border

                bool windowMaximized = mainWindow.WindowState == WindowState.Maximized;
                loadingOverlay.Left = (windowMaximized ? 0 : mainWindow.Left) + margin;
                loadingOverlay.Top = (windowMaximized ? 0 : mainWindow.Top) + titleHeight + margin;
                loadingOverlay.Width = mainWindow.ActualWidth - (2 * margin);
                loadingOverlay.Height = mainWindow.ActualHeight - titleHeight - (2 * margin);
            });

            loadingOverlay.Content = new Transitions.FullscreenSpinner();
            loadingOverlay.Visibility = Visibility.Visible;
            loadingOverlay.WindowStyle = WindowStyle.None;
            loadingOverlay.ResizeMode = ResizeMode.NoResize;
            loadingOverlay.ShowInTaskbar = false;

            EventHandler onMainClosed = (object s, EventArgs e) =>
            {
                loadingOverlay?.Close();
            };
            EventHandler onLocationChanged = (object s, EventArgs e) =>
            {
                positionAndResize.Invoke();
            };
            SizeChangedEventHandler onSizeChanged = (object s, SizeChangedEventArgs e) =>
            {
                positionAndResize.Invoke();
            };
            // Re-activating the overlay whenever the main window is activated keeps it in front of
            // the main window.
            EventHandler onActivated = (object s, EventArgs e) => loadingOverlay.Activate();
            DependencyPropertyChangedEventHandler onVisibleChanged = (object s, DependencyPropertyChangedEventArgs e) =>
            {
                // Mirrors the main window's visibility so the overlay is not left on screen when
                // the main window hides.
                loadingOverlay.Visibility = mainWindow.IsVisible ? Visibility.Visible : Visibility.Hidden;
            };
            DpiChangedEventHandler onDpiChanged = (object s, DpiChangedEventArgs e) =>
            {
                positionAndResize.Invoke();
            };
            mainWindow.Closed += onMainClosed;
            mainWindow.LocationChanged += onLocationChanged;
            mainWindow.SizeChanged += onSizeChanged;
            mainWindow.Activated += onActivated;
            mainWindow.IsVisibleChanged += onVisibleChanged;
            mainWindow.DpiChanged += onDpiChanged;
            loadingOverlay.Closed += (object s, EventArgs e) =>
            {
                mainWindow.Closed -= onMainClosed;
                mainWindow.LocationChanged -= onLocationChanged;
                mainWindow.SizeChanged -= onSizeChanged;
                mainWindow.Activated -= onActivated;
                mainWindow.IsVisibleChanged -= onVisibleChanged;
                mainWindow.DpiChanged -= onDpiChanged;
            };

            // Positions the window once before it is first shown, since the move and size handlers
            // only fire on later changes.
            positionAndResize.Invoke();
            loadingOverlay.Show();
            loadingOverlay.Activate();
        }

        private void Lobby_Unloaded(object sender, RoutedEventArgs e)
        {
            WebRTC_UnRegisterOnAudioDeviceChange();
            
            if (videoManager != null)
                videoManager.ShutdownVideo();

            LiveRoom_AudioInputLevelMeter_Stop();
            StopReloadLobbyTimer();

            // When the user goes on to the live room, the library stays initialized for that room.
            if (!joinedRoom)
            {
                LiveRoom_GlobalQuit();
            }
        }

        private void StartReloadLobbyTimer()
        {
            reloadLobbyTimer = new DispatcherTimer();
            reloadLobbyTimer.Interval = TimeSpan.FromSeconds(5);
            reloadLobbyTimer.Start();
            // Each tick runs on the UI thread, and UpdateParticipantCount skips ticks while a
            // refresh is still running.
            reloadLobbyTimer.Tick += (a, b) =>
            {
                UpdateParticipantCount();
            };

            // Also stops the timer and waits for the refresh thread when the application exits.
            Application.Current.Exit += (object sender, ExitEventArgs args) =>
            {
                StopReloadLobbyTimer();
            };
        }

        private void StopReloadLobbyTimer()
        {
            reloadLobbyTimer?.Stop();
            // Waits at most one second for a running refresh thread. The worker posts its result
            // with BeginInvoke, so it does not block on the UI thread during this Join.
            updateThread?.Join(TimeSpan.FromSeconds(1));
        }

        private void UpdateParticipantCount()
        {
            if (!isUpdating)
            {
                isUpdating = true;
                updateThread = new Thread(() =>
                {
                    // Reads the count by running a full join sequence with the current room's id
                    // and hash.
                    var roomDataRef = GraphQLClient_JoinRoomSequence(room.Id, room.Hash);
                    var participantCount = GraphQLClient_RoomDataGetParticipantCount(roomDataRef);
                    // -1 means the count could not be read, so the previous count is kept.
                    var success = participantCount != -1;

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (success)
                        {
                            lobbyContext.RoomParticipantCount = participantCount;
                        }
                        isUpdating = false;
                        updateThread = null;
                    }));
                });
                updateThread.Start();
            }
        }


        private void GoToLiveRoom_OnClick(object sender, RoutedEventArgs e)
        {
            // Set before the transition so that, when this control unloads afterwards,
            // Lobby_Unloaded leaves the live-room library running.
            joinedRoom = true;
            CustomCommands.TransitionToLiveRoom.Execute(null, this);
        }
    }
}
