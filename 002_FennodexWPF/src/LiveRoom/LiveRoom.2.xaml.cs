/*
 * Hosts a native video room inside this WPF control and relays the native library's callbacks onto
 * the UI dispatcher. The constructor creates the LiveroomContext and registers two callback sets
 * with native code. On load, creation of a Qt host is deferred; the host's window-building
 * function starts the native room and returns its video view. Once the host reports loaded, Apple
 * TV approval requests are subscribed to and device changes start being tracked. Fullscreen state,
 * meaning the flag and the saved host margin, is shared by the fullscreen toggle, ExitRoom and
 * room switching. Unloading quits the native room and drops the subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using Fennodex.WPF.Account;
using Fennodex.WPF.AppleTV;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Dashboard.CreateRoomDialog;
using Fennodex.WPF.Login;
using Fennodex.WPF.Modals;
using Fennodex.WPF.PreRoom;
using Color = System.Windows.Media.Color;
using Configuration = Fennodex.UI.NativeMethods.Configuration;

namespace Fennodex.WPF.LiveRoom
{
    public partial  class LiveRoom : UserControl
    {
        /// <summary>
        /// Kept in a field so its delegates stay reachable from this instance for as long as the
        /// control lives, because the struct is handed to native code in BuildWindowCore.
        /// </summary>
        private NativeUICallbacks callbacks;
        /// <summary>
        /// Stored in a field so the delegate passed to the websocket subscription stays reachable
        /// while the subscription is active.
        /// </summary>
        private GraphQL.ApproveCodeCallback appleTvRequestCallback;
        /// <summary>
        /// Registered with native code in BindNativeUICallbacks and kept here for the same
        /// reachability reason as callbacks.
        /// </summary>
        private NativeUIEventsWrapper uiCallbacks;

        /// <summary>
        /// True only between a fullscreen-on request and the next restore; ExitRoom and a confirmed
        /// room switch check it to leave fullscreen before navigating.
        /// </summary>
        private bool toggledFullscreen = false;
        private bool selectorIsOpen = false;

        /// <summary>
        /// Holds the host margin saved on entering fullscreen, and is written back whenever
        /// fullscreen is left.
        /// </summary>
        private Thickness thickness;
        /// <summary>
        /// Null when DataContext is not a LiveroomContext.
        /// </summary>
        public Room CurrentRoom
        {
            get
            {
                LiveroomContext ctx = DataContext as LiveroomContext;
                return ctx?.Room;
            }
        }

        DeviceContext deviceContext;
        private Settings profileSetting;
        private DeviceSelector selector;
        /// <summary>
        /// One context is reused for every mixer popup, so a volume the user set carries over
        /// between openings unless stream availability changes.
        /// </summary>
        private global::Fennodex.WPF.AudioMixer.AudioMixerContext audioMixerContext = new global::Fennodex.WPF.AudioMixer.AudioMixerContext();
        private readonly BackgroundWorker generateSpecialInviteBackgroundWorker;
        private readonly BackgroundWorker activateSpecialInviteBackgroundWorker;

        /// <summary>
        /// DataContext is assigned before InitializeComponent so the XAML bindings already find the
        /// room context on their first evaluation; native callbacks are registered last.
        /// </summary>
        public LiveRoom(Room room)
        {
            DataContext = new LiveroomContext(Dispatcher, room);
            InitializeComponent();
            BindNativeUICallbacks();
        }

        private void BindNativeUICallbacks()
        {
            callbacks = new NativeUICallbacks
            {
                exit = ExitCallback,
                sidebar = ToggleSidebarCallback,
                audioMixer = AudioMixerCallback,
                fullscreen = ToggleFullscreenCallback,
                requestSupport = RequestSupportCallback,
                roomAccess = RoomAccessCallback,
                roomSettings = RoomSettingsCallback,
                recordingStopped = OnStoppedRecordingCallback,
                recordingStartedCallback = OnStartedRecordingCallback,
                appleTVLogin = AppleTVLoginCallback,
                nativeStream = OpenNativeStreamCallback,
                kickFromRoom = KickFromRoom,
                roomInfoUpdated = null,
                roomInfoError = RoomInfoErrorCallback
            };

            uiCallbacks = new NativeUIEventsWrapper
            {
                onKickedFromRoomCallback = OnKickedFromRoom,
                onMutedCallback = OnParticipantMuted,
                onAllParticipantsMutedCallback = OnAllParticipantsMuted
            };

            LiveRoomInterface.LiveRoom_BindUICallbacks(uiCallbacks);
        }

        /// <summary>
        /// Passed to ControlHostQt as its window-building function. It initializes the native
        /// library, starts the interactive room under the host's parent window and returns the
        /// native video view for embedding. Even when starting fails, it logs, sends the app to the
        /// dashboard and still returns the view.
        /// </summary>
        private IntPtr BuildWindowCore(HandleRef hwndParent)
        {
            //get live room lib ready for us to push frames to it
            LiveRoomInterface.LiveRoom_Init(false);

            var room = ((LiveroomContext) DataContext).Room;

            // Only RoomModes.StreamOnly maps to StreamRoomMode.StreamOnly; every other mode starts
            // as Normal.
            bool isStreamOnly = room.Mode == RoomModes.StreamOnly;

            //start our LiveRoom
            bool success = LiveRoomInterface.LiveRoom_StartInteractive(
                hwndParent.Handle, room.Hash, callbacks,
                isStreamOnly ? StreamRoomMode.StreamOnly : StreamRoomMode.Normal,
                room.SkipLobby);

            if (!success)
            {
                Logger.Error("Failed to initialize Lobby.");
                CustomCommands.GoToDashboard.Execute(null, this);
            }

            return LiveRoomInterface.LiveRoom_VideoRoomGetNativeVideoView();
        }

        private void LiveRoom_Loaded(object sender, RoutedEventArgs e)
        {
            //enabling graphics drivers to get set up properly, return to the UI thread
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Logger.Info("Getting into room...");

                var hostControl = new ControlHostQt(BuildWindowCore);
                // The Apple TV subscription and device tracking are created only after the host
                // reports loaded, and are deferred again at Background priority.
                hostControl.OnLoaded += handle =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        SubscribeToAppleTVRequests();
                        deviceContext = new DeviceContext(-1, DeviceSelectionType.MainStream, this);
                        deviceContext.DeviceChanged += DeviceContext_DeviceChanged; ;
                    }));
                };

                ControlHostElement.Child = hostControl;
                // Runs right after the host is attached, against the main window rather than this
                // control.
                CustomCommands.CompleteViewTransition.Execute(null, Application.Current.MainWindow);
            }));
        }

        /// <summary>
        /// Tells native code whether the microphone was the device that changed; the open selector
        /// refreshes only for microphone changes.
        /// </summary>
        private void DeviceContext_DeviceChanged(object sender, AudioDeviceChangeArgs e)
        {
            LiveRoomInterface.LiveRoom_VideoRoomAudioDeviceUpdate(e.MicChanged);

            if (selectorIsOpen && e.MicChanged)
            {
                selector.RefreshCamera();
            }
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        [SuppressMessage("ReSharper", "RedundantCast")]
        [SuppressMessage("ReSharper", "RedundantTypeArgumentsOfMethod")]
        private void AudioMixerCallback(bool show, bool hasStreams)
        {
            if (show)
            {
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        if (audioMixerContext.IsStreamEnabled != hasStreams)
                        {
                            audioMixerContext.IsStreamEnabled = hasStreams;

                            if (hasStreams)
                                audioMixerContext.StreamVolume = 100;
                            else
                                audioMixerContext.StreamVolume = 0;
                        }

                        global::Fennodex.WPF.AudioMixer.AudioMixer.ShowPopup(audioMixerContext);
                    }));
            }
        }

        /// <summary>
        /// Queues ExitRoom on the dispatcher rather than calling it directly.
        /// </summary>
        private void ExitCallback()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(ExitRoom));
        }

        /// <summary>
        /// Leaves fullscreen and restores the saved margin before navigating, so the dashboard is
        /// not shown in the fullscreen layout.
        /// </summary>
        private void ExitRoom()
        {
            if (toggledFullscreen)
            {
                Logger.Debug("Go away from fullscreen");
                CustomCommands.ToggleFullscreen.Execute("off", Application.Current.MainWindow);
                ControlHostElement.Margin = thickness;
                toggledFullscreen = false;
            }
            CustomCommands.GoToDashboard.Execute(null, Application.Current.MainWindow);
        }

        /// <summary>
        /// Unlike the other callbacks this uses Invoke, so the caller blocks until the sidebar flag
        /// is set; nothing changes if DataContext is not a LiveroomContext.
        /// </summary>
        private void ToggleSidebarCallback(bool on)
        {
            Dispatcher.Invoke(() =>
            {
                //toggle the sidebar
                LiveroomContext ctx = DataContext as LiveroomContext;
                if (ctx != null)
                {
                    ctx.SidebarOpen = on;
                }
            });
        }

        /// <summary>
        /// Entering fullscreen saves the current host margin and then zeroes it; leaving restores
        /// the saved margin. Both paths run on the dispatcher.
        /// </summary>
        private void ToggleFullscreenCallback(bool fs)
        {
            if (fs)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    thickness = ControlHostElement.Margin;
                    Logger.Debug("Go fullscreen");
                    CustomCommands.ToggleFullscreen.Execute("on", this);
                    ControlHostElement.Margin = new Thickness(0, 0, 0, 0);
                    toggledFullscreen = true;
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Logger.Debug("Go away from fullscreen");
                    CustomCommands.ToggleFullscreen.Execute("off", this);
                    ControlHostElement.Margin = thickness;
                    toggledFullscreen = false;
                }));
            }
        }

        /// <summary>
        /// An unknown stream type throws inside the dispatched action, so the exception surfaces on
        /// the dispatcher instead of in the native caller.
        /// </summary>
        private void OpenNativeStreamCallback(StreamType type)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (type)
                {
                    case StreamType.Elgato:
                        ElgatoStreamControl.ShowPopup();
                        break;
                    case StreamType.Device:
                        DeviceStreamControl.ShowPopup();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }));
        }

        private void RequestSupportCallback()
        {
            Dispatcher.BeginInvoke(new Action(()
                => BrowserLauncher.LaunchHelp(DataContext as LiveroomContext)));
        }

        private void RoomAccessCallback()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                // The modal receives the current connection's host name together with the room's
                // hash, id and public flag.
                LiveRoomInterface.GUI_ShowRoomAccessModal(Configuration.GetConnectionInfo().HostName, room.Hash, room.Id, room.IsPublic);
            }));
        }

        private void RoomSettingsCallback()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                // The native room and the chat's room name are updated only when the edit popup
                // reports a confirmed change.
                if (CreateRoom.ShowEditPopup(Dispatcher, room))
                {
                    LiveRoomInterface.LiveRoom_VideoRoomUpdateRoom(room.Name, room.IsPublic);
                    var ctx = DataContext as LiveroomContext;
                    ctx.Sidebar.Chats.RoomName = room.Name;
                }
            }));
        }

        /// <summary>
        /// Resets directly, without the dispatcher, to DateTime.MinValue, the same value written on
        /// unload.
        /// </summary>
        private void OnStoppedRecordingCallback()
        {
            Chat.ChatContext.RecordingStartedTime = DateTime.MinValue;
        }

        private void OnStartedRecordingCallback(long startTime)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // startTime is treated as Unix seconds and converted to local time; for example,
                // 3600 becomes one hour after the Unix epoch, expressed in local time.
                Chat.ChatContext.RecordingStartedTime = DateTimeOffset.FromUnixTimeSeconds(startTime).LocalDateTime;
            }));
        }

        private void AppleTVLoginCallback()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Room room = ((LiveroomContext)DataContext).Room;
                AppleTVLoginDialog.Show(room.Id);
            }));
        }

        /// <summary>
        /// Both native UTF-8 strings are decoded before BeginInvoke, so the queued action uses only
        /// managed strings and never reads the pointers after the callback returns.
        /// </summary>
        private void KickFromRoom(IntPtr streamIdPtr, IntPtr namePtr)
        {
            var name = MarshallingHelper.StringFromNativeUtf8(namePtr);
            var streamId = MarshallingHelper.StringFromNativeUtf8(streamIdPtr);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Modals.KickFromRoom.ShowPopup(name, streamId);
            }));
        }

        private void RoomInfoErrorCallback()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action)(ExitRoom));
        }

        /// <summary>
        /// Shows the removal notice and then exits the room. The room name falls back to an empty
        /// string when no room is set, and the popup closes on its own timer or on an outside
        /// click.
        /// </summary>
        private void OnKickedFromRoom()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                string room = CurrentRoom?.Name ?? String.Empty;
                var popup = ConfirmationRedesigned.ShowPopup($"You've been removed from the room {room} by a room administrator. Please contact an administrator before re-entering the room.",
                    "Ok", String.Empty, -1, -1);
                popup.AutoCloseAfter(10);
                popup.CloseOnClickOut = true;
                popup.Width = 500;
                ExitRoom();
            }));
        }

        private void OnParticipantMuted()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ToastPopup.Error("The room admin muted you", true, 3);
            }));
        }

        private void OnAllParticipantsMuted()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ToastPopup.Success("Room muted", true, 3);
            }));
        }

        /// <summary>
        /// The subscription made in SubscribeToAppleTVRequests attaches its own Unloaded handler,
        /// so unsubscribing also happens on this event.
        /// </summary>
        private void LiveRoom_Unloaded(object sender, RoutedEventArgs e)
        {
            // reset this, in case it wasn't cleared before.
            Chat.ChatContext.RecordingStartedTime = DateTime.MinValue;
            LiveRoomInterface.LiveRoom_Quit();
        }

        /// <summary>
        /// Does nothing until the control is loaded. Only one branch runs. For example, OpenRoom
        /// for the same host and hash together with BOXLogin skips the join prompt and reports BOX
        /// authorization.
        /// </summary>
        public void HandleNewArgumentOptions(ArgumentOptions options)
        {
            if (!IsLoaded)
                return; // you'll be landing in the dashboard soon.

            // A different room means either the host name or the room hash differs; a null
            // DataContext also compares as different.
            if (options.OpenRoom && (Configuration.GetConnectionInfo().HostName != options.OpenHostSubDomain || ((LiveroomContext)DataContext)?.Room.Hash != options.OpenRoomHash))
            {
                var dialog = Confirmation.ShowPopup("Join the new room? You'll be leaving the current room.",
                    "YES", "NO", -1, -1);
                // Fullscreen is left and the margin restored before joining, mirroring ExitRoom.
                dialog.Confirmed += (s, _e) =>
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (toggledFullscreen)
                        {
                            Logger.Debug("Go away from fullscreen");
                            CustomCommands.ToggleFullscreen.Execute("off", this);
                            ControlHostElement.Margin = thickness;
                            toggledFullscreen = false;
                        }
                        JoinRoom.JoinWithLink(options.OpenRoomFullLink);
                    }));
                };
            }
            else if (options.BOXLogin)
            {
                LiveRoomInterface.LiveRoom_BoxAppAuthorized();
            }
            else if (options.FrameIOLogin)
            {
                LiveRoomInterface.LiveRoom_FrameIOAppAuthorized();
            }
        }

        /// <summary>
        /// A negative subscription id means failure and is only logged. A successful id is
        /// unsubscribed when the control unloads.
        /// </summary>
        private void SubscribeToAppleTVRequests()
        {
            var room = CurrentRoom;

            appleTvRequestCallback = AppleTVApproveCallback;
            int subscriptionId = GraphQL.GraphQLClient_WebsocketAppleTVApproveSubscribe(room.Id, appleTvRequestCallback);
            if (subscriptionId >= 0)
            {
                Unloaded += (s, e) =>
                {
                    GraphQL.GraphQLClient_WebsocketUnSubscribe(subscriptionId);
                };
            }
            else
            {
                Logger.Error("Failed to subscribe to AppleTV login requests (websocket).");
            }
        }

        /// <summary>
        /// Converts both native strings before dispatching, so the queued action uses only managed
        /// copies.
        /// </summary>
        private void AppleTVApproveCallback(IntPtr deviceCodeId, IntPtr deviceName)
        {
            string deviceCodeIdString = GraphQL.CStringToString(deviceCodeId, true);
            string deviceNameString = GraphQL.CStringToString(deviceName, true);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Room room = ((LiveroomContext)DataContext).Room;

                AppleTVRequestAccess.Show(deviceCodeIdString, deviceNameString);
            }));
        }

        /// <summary>
        /// Opens the recordings page for this room at the session and seek time carried by the
        /// sidebar event.
        /// </summary>
        private void Sidebar_OnSeekRecording(object sender, Chat.SeekRecordingEventArgs e)
        {
            var room = ((LiveroomContext)DataContext).Room;
            LiveRoomInterface.LiveRoom_OpenRecordingsTimestampURL(room.Id, e.SessionId, e.SeekTime);
        }
    }
}
