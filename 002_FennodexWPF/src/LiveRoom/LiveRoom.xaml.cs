/*
 * Hosts a native video room inside a WPF page and turns the room's native UI events into WPF
 * popups, navigation and state changes. The constructor wraps the given Room in a LiveroomContext
 * and fills the callback structures. On load, a hosted control calls BuildWindowCore to start the
 * native room and return its view; once that control reports it is loaded, the remaining native
 * callbacks and device watchers are registered. Almost every callback hands its work to the
 * Dispatcher before touching WPF objects. Fullscreen, exit-popup and device-selector state are
 * shared by several callbacks, and Unloaded tears everything down, ending with quitting the native
 * room.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.AppleTV;
using Fennodex.WPF.AudioMixer;
using Fennodex.WPF.Chat;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Dashboard.RoomAccessDialog;
using Fennodex.WPF.Drawings;
using Fennodex.WPF.Integrations;
using Fennodex.WPF.Login;
using Fennodex.WPF.Modals;
using Fennodex.WPF.PreRoom;
using Fennodex.WPF.Recordings;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Feature = Fennodex.UI.NativeMethods.RESTApi.Feature;

namespace Fennodex.WPF.LiveRoom
{
    /// LiveRoom.xaml의 상호 작용 논리
    public partial class LiveRoom
    {
        /// Backing fields

        private LiveRoomInterface.NativeUICallbacks callbacks;
        /// <summary>
        /// These delegates are kept in fields for the life of the page, so the exact instances
        /// passed to the native registration calls stay referenced by this object instead of being
        /// temporaries.
        /// </summary>
        private LiveRoomInterface.OnStartedRecordingCallback onStartedRecordingCallback;
        private LiveRoomInterface.SdlToggleCallback onNativeStreamPlaybackStatusCallback;
        private WebRTC.AudioDeviceChangeCallback audioDeviceChangeCallback;
        private LiveRoomInterface.ConnectionDroppedCallback onConnectionDroppedCallback;

        /// <summary>
        /// Holds the delegate given to the Apple TV websocket subscription in
        /// SubscribeToAppleTVRequests for the same reason: the instance stays referenced as long as
        /// the page does.
        /// </summary>
        private GraphQL.ApproveCodeCallback appleTvRequestCallback;
        private LiveRoomInterface.NativeUIEventsWrapper uiCallbacks;

        /// <summary>
        /// toggledFullscreen records whether ToggleFullscreenCallback switched fullscreen on;
        /// ExitRoom and HandleNewArgumentOptions check it so that they switch fullscreen off and
        /// restore the saved margin before navigating away.
        /// </summary>
        private bool toggledFullscreen = false;
        /// <summary>
        /// The margin ControlHostElement had before fullscreen zeroed it. If "off" arrives with no
        /// earlier "on", this is the default Thickness, which is all zeros.
        /// </summary>
        private Thickness thickness;
        private DeviceContext deviceContext;
        /// <summary>
        /// selector is the popup opened by DeviceSettingsCallback. selectorIsOpen is set there and
        /// cleared on Saved or Canceled; DeviceContext_DeviceChanged only touches the selector
        /// while the flag is true.
        /// </summary>
        private DeviceSelector selector;
        private bool selectorIsOpen = false;
        /// <summary>
        /// One mixer context is reused for every opening of the room audio mixer, so the volumes
        /// set in one opening are still there in the next.
        /// </summary>
        private AudioMixerContext audioMixerContext = new AudioMixerContext();
        private IntegrationPopupManager integrationPopupManager;
        /// <summary>
        /// One worker creates the special invite and the other activates it. Both read
        /// RoomAccessContext off the UI thread, and IsBusy guards keep each from being started
        /// twice at once.
        /// </summary>
        private readonly BackgroundWorker generateSpecialInviteBackgroundWorker;
        private readonly BackgroundWorker activateSpecialInviteBackgroundWorker;
        /// <summary>
        /// Time the exit confirmation was last cancelled. ExitCallback ignores requests until more
        /// than debounceMilis has passed since then. With the default MinValue, the first request
        /// always passes.
        /// </summary>
        private DateTime debounceLastClosed;
        private readonly double debounceMilis = 100;
        /// <summary>
        /// True while the exit confirmation is showing, so repeated exit events cannot stack a
        /// second popup.
        /// </summary>
        private bool exitPopupOpened = false;

        /// <summary>
        /// Null when DataContext is not a LiveroomContext; callers that use CurrentRoom?.x tolerate
        /// that.
        /// </summary>
        public Room CurrentRoom => (DataContext as LiveroomContext)?.Room;

        /// <summary>
        /// The DataContext must be set before the IntegrationPopupManager is built, because the
        /// manager takes the Room and Streaming objects from it. The two workers are only created
        /// here; they first run from LiveRoom_Loaded and CopySpecialInviteLink.
        /// </summary>
        public LiveRoom(Room room)
        {
            InitializeComponent();
            DataContext = new LiveroomContext(Dispatcher, room);

            BindSDLCallbacks();

            integrationPopupManager = new IntegrationPopupManager(
                Dispatcher, ((LiveroomContext) DataContext).Room, ((LiveroomContext) DataContext).Streaming);

            generateSpecialInviteBackgroundWorker = new BackgroundWorker();
            generateSpecialInviteBackgroundWorker.DoWork += GenerateSpecialInvite_Run;
            activateSpecialInviteBackgroundWorker = new BackgroundWorker();
            activateSpecialInviteBackgroundWorker.DoWork += ActivateSpecialInvite_Run;
        }

        /// <summary>
        /// Fills the NativeUICallbacks structure, which BuildWindowCore later passes to
        /// LiveRoom_VideoRoomInit; the camera, microphone and speaker toggles are left null. The
        /// kick/mute events and the recording-started callback are bound to the native side right
        /// away. Connection-dropped and stream-status callbacks are only stored here and are
        /// registered in LiveRoom_Loaded.
        /// </summary>
        private void BindSDLCallbacks()
        {
            callbacks = new LiveRoomInterface.NativeUICallbacks
            {
                deviceSettings = DeviceSettingsCallback,
                exit = ExitCallback,
                sidebar = ToggleSidebarCallback,
                audioMixer = AudioMixerCallback,
                fullscreen = ToggleFullscreenCallback,
                screenshare = OpenScreenshareCallback,
                requestSupport = RequestSupportCallback,
                ebsStreamKey = EBSStreamKeyCallback,
                roomAccess = RoomAccessCallback,
                roomSettings = RoomSettingsCallback,
                drawToolPanelToggle = ToggleDrawToolPanel,
                participantAudioMixerCallback = ParticipantAudioMixerCallback,
                liveRecordingStateCallback = LiveRecordingStateCallback,
                cameraToggle = null,
                microphoneToggle = null,
                speakerToggle = null,
                appleTVLogin = AppleTVLoginCallback,
                pushToTalkNotification = PushToTalkNotificationCallback,
                recordings = GoToRecordingsCallback,
                toggleCursor = CursorToggle,
                openHDRTonemappingSettings = OpenHDRTonemappingSettings,
                copyRoomLink = CopyRoomLink,
                copySpecialInviteLink = CopySpecialInviteLink,
                deckLinkOutput = DeckLinkOutputCallback,
                nativeStream = OpenNativeStreamCallback,
                drawingsUpdateCanUndoRedo = DrawingsUpdateCanUndoRedo,
                startAppIntegration = StartAppIntegrationCallback,
                shiftIoStreamCallback = ShiftIoStreamCallback,
                kickFromRoom = KickFromRoom,
                openStreamMetadataPanel = OpenStreamMetadataPanel,
                closeStreamMetadataPanel = CloseStreamMetadataPanel
            };

            onStartedRecordingCallback = OnStartedRecordingCallback;
            onNativeStreamPlaybackStatusCallback = OnNativeStreamPlaybackStatusCallback;
            audioDeviceChangeCallback = OnAudioDeviceChange;
            onConnectionDroppedCallback = OnConnectionDroppedCallback;
            
            uiCallbacks = new LiveRoomInterface.NativeUIEventsWrapper
            {
                onKickedFromRoomCallback = OnKickedFromRoom,
                onMutedCallback = OnParticipantMuted,
                onAllParticipantsMutedCallback = OnAllParticipantsMuted,
            };
            
            LiveRoomInterface.LiveRoom_BindUICallbacks(uiCallbacks);
            LiveRoomInterface.LiveRoom_LiveRecordingSetOnStartedCallback(onStartedRecordingCallback);
        }

        /// <summary>
        /// Runs on every CompositionTarget.Rendering frame while the page is loaded and polls the
        /// native side for capture state. The || chain stops at the first stream type that is
        /// capturing: if Elgato is capturing, the other five types are not queried that frame.
        /// </summary>
        protected void RenderLiveRoom(object sender, EventArgs e)
        {
            StreamingContext ctx = ((LiveroomContext) DataContext).Streaming;
            ctx.IsNativeStreamRunning =
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.Elgato) ||
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.Device) ||
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.DeckLink) ||
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.File) ||
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.URL) ||
                LiveRoomInterface.LiveRoom_IsNativeStreamCapturing(LiveRoomInterface.StreamType.NDI);

            ctx.IsScreenshareRunning = LiveRoomInterface.LiveRoom_IsScreenShareCapturing();
        }

        /// <summary>
        /// Called by ControlHostQt with the parent window handle; it starts the native video room
        /// and returns the native view to embed. In StreamOnly mode every feature flag is false
        /// whatever the room allows. A StreamOnly room with AllowRecording gets record = false. In
        /// other modes, the sidebar needs either chat or notes to be allowed.
        /// </summary>
        private IntPtr BuildWindowCore(HandleRef hwndParent)
        {
            var room = ((LiveroomContext) DataContext).Room;
            var isStreamOnly = room.Mode == RoomModes.StreamOnly;

            var permissions = new LiveRoomInterface.RoomPermissions
            {
                record = room.CanRecord,
                invite = room.CanInvite
            };

            var features = new LiveRoomInterface.RoomFeatures
            {
                record = !isStreamOnly && room.Features.HasFeature(Feature.AllowRecording),
                sidebar = !isStreamOnly
                          && (room.Features.HasFeature(Feature.AllowRoomChat) ||
                              room.Features.HasFeature(Feature.AllowRoomNotes)),
                watermark = !isStreamOnly && room.Features.HasFeature(Feature.AllowWatermark)
            };
            
            int initRes = LiveRoomInterface.LiveRoom_VideoRoomInit(hwndParent.Handle,
                false,
                0,
                0,
                room.Name,
                room.Id,
                callbacks,
                permissions,
                features,
                isStreamOnly);

            // On a negative init result the page navigates to the dashboard instead of calling
            // ExitRoom, and the method still goes on to return the native view below.
            if (initRes < 0)
            {
                Logger.Error("Failed to initialize SDL videoroom.");
                // If ExitRoom is called in this case (without startup success), SDL will crash.
                CustomCommands.GoToDashboard.Execute(null, this);
            }

            return LiveRoomInterface.LiveRoom_VideoRoomGetNativeVideoView();
        }

        /// <summary>
        /// Sets up the native host, starts the per-frame capture polling and begins generating the
        /// special invite in the background. The work queued from OnLoaded runs only after the host
        /// has created the native view, so native registrations that need a running room happen
        /// after BuildWindowCore.
        /// </summary>
        private void LiveRoom_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Info("Getting into room...");

            var controlHost = new Controls.ControlHostQt(BuildWindowCore);

            controlHost.OnLoaded += handle =>
                Dispatcher.InvokeAsync(() =>
                {
                    SubscribeToAppleTVRequests();

                    LiveRoomInterface.LiveRoom_VideoRoomSetConnectionDroppedCallback(onConnectionDroppedCallback);
                    LiveRoomInterface.LiveRoom_SetNativeStreamStatusCallback(onNativeStreamPlaybackStatusCallback);
                    
                    // deviceContext is created before the audio-device callback is registered on
                    // the next lines, because OnAudioDeviceChange forwards straight to it.
                    deviceContext = new DeviceContext(-1, this);
                    deviceContext.DeviceChanged += DeviceContext_DeviceChanged;
                    WebRTC.WebRTC_RegisterOnAudioDeviceChange(audioDeviceChangeCallback);
                });

            ControlHostElement.Child = controlHost;

            CompositionTarget.Rendering += RenderLiveRoom;

            // Go has caching mechanisms, it doesn't ask the engine multiple times.
            generateSpecialInviteBackgroundWorker.RunWorkerAsync(((LiveroomContext) DataContext).RoomAccess);
        }

        /// <summary>
        /// Every device change is forwarded to the native room. The open selector is refreshed only
        /// when the change involves the microphone.
        /// </summary>
        private void DeviceContext_DeviceChanged(object sender, AudioDeviceChangeArgs e)
        {
            LiveRoomInterface.LiveRoom_VideoRoomAudioDeviceUpdate(e.MicChanged);
            if (selectorIsOpen && e.MicChanged)
            {
                selector.RefreshCamera();
            }
        }

        /// <summary>
        /// Starts the native input level meter on the current microphone index, then opens the
        /// device selector. Saving triggers device renegotiation before the meter is stopped;
        /// cancelling only stops the meter. Either way, selectorIsOpen is cleared.
        /// </summary>
        private void DeviceSettingsCallback()
        {
            Dispatcher.InvokeAsync(() =>
            {
                int currentMicIdx = WebRTC.WebRTC_GetMicIndex();
                WebRTC.WebRTC_GetActualMicIndex(out currentMicIdx);

                LiveRoomInterface.LiveRoom_AudioInputLevelMeter_Start(currentMicIdx);
                selector = DeviceSelector.ShowPopup(deviceContext);
                selectorIsOpen = true;

                Action closeMicMeter = () =>
                {
                    LiveRoomInterface.LiveRoom_AudioInputLevelMeter_Stop();
                };

                selector.Saved += (s, e) =>
                {
                    LiveRoomInterface.LiveRoom_VideoRoomTriggerDeviceRenegotiation();
                    closeMicMeter();
                    selectorIsOpen = false;
                };
                selector.Canceled += (s, e) =>
                {
                    closeMicMeter();
                    selectorIsOpen = false;
                };
            });
        }

        /// <summary>
        /// Only show = true does anything. The room stream volume is reset only when stream
        /// availability differs from the last opening: streams appearing set it to 100, streams
        /// disappearing set it to 0, and an unchanged state keeps the user's volume.
        /// </summary>
        private void AudioMixerCallback(bool show, bool hasStreams)
        {
            if (show)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                {
                    if (audioMixerContext.IsStreamEnabled != hasStreams)
                    {
                        audioMixerContext.IsStreamEnabled = hasStreams;
                        // Initialize it to on"ish" or off again when streams are inserted/removed
                        // while audio mixer is opened.
                        if (hasStreams)
                            audioMixerContext.StreamVolume = 100.0;
                        else
                            audioMixerContext.StreamVolume = 0.0;
                    }

                    AudioMixer.AudioMixer.ShowPopup(audioMixerContext);
                    // ShowPopup is modal, so this runs once the mixer has closed.
                    LiveRoomInterface.LiveRoom_VideoRoomUntoggleAudioMixer();
                }));
            }
        }

        /// <summary>
        /// A request passes only if no exit popup is open and more than 100 ms have passed since
        /// the last cancel. A click 50 ms after a cancel is dropped. The popup is placed 16 px from
        /// the left and 90 px above the bottom; with ActualHeight 800, offsetY is 710.
        /// </summary>
        private void ExitCallback(float nativeX, float nativeY)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
            {
                TimeSpan debounceTimespan = DateTime.Now.Subtract(debounceLastClosed);
                if (!exitPopupOpened && debounceTimespan.TotalMilliseconds > debounceMilis)
                {
                    int offsetX = 16; // Just to the right of the LEAVE button
                    int offsetY = (int) (ActualHeight - 90); // Right above the video room controls
                    var confirmationModal = Confirmation.ShowPopup("Exit the room?", offsetX, offsetY);
                    exitPopupOpened = true;
                    confirmationModal.Confirmed += (s, e) =>
                    {
                        ExitRoom();
                        exitPopupOpened = false;
                    };
                    confirmationModal.Canceled += (_s, _e) =>
                    {
                        // Only a cancel restarts the debounce window; confirming leaves the room,
                        // so it does not need one.
                        debounceLastClosed = DateTime.Now;
                        exitPopupOpened = false;
                    };
                }
            }));
        }

        /// <summary>
        /// Fullscreen is switched off and the saved margin restored before navigating, so the main
        /// window does not stay fullscreen on the dashboard.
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
        /// Dispatcher.Invoke is synchronous, so the native caller waits until SidebarOpen has been
        /// applied on the UI thread.
        /// </summary>
        private void ToggleSidebarCallback(bool on)
        {
            Dispatcher.Invoke(() =>
            {
                var ctx = DataContext as LiveroomContext;
                if (ctx != null)
                {
                    ctx.SidebarOpen = on;
                }
            });
        }

        /// <summary>
        /// DrawToolOpen drives the slide panel. When the panel is opened, the draw tool context is
        /// enabled only after SlidePanel.AnimationSpanMilis has elapsed. When it is closed, the
        /// context is disabled at once.
        /// </summary>
        private void ToggleDrawToolPanel(bool on)
        {
            Dispatcher.Invoke(() =>
            {
                var ctx = DataContext as LiveroomContext;
                if (ctx != null)
                {
                    ctx.DrawToolOpen = on;

                    // Known quirk: toggle animation won't close/hide the tool panel in time.
                    // It closes a moment after, after one animation it is not visible. However, users wouldn't
                    // notice the difference when exiting a video room IMHO.
                    var panel = (DrawToolPanel)DrawToolContainer?.Content;
                    if (panel?.DataContext is DrawToolContext drawToolContext)
                    {
                        // Toggling it on is completely fine, the panel *HAS* to be visible but it's covered by the animation (that
                        // starts on the right-side of the screen, so the presence of the panel is beyond visible screen area).
                        // Also this looks nicer, initial X position is on the right but when enabled quickly it's not "recorded" in
                        // the animation and instead the animation just fades in.
                        if (on)
                        {
                            Task.Delay(SlidePanel.AnimationSpanMilis).ContinueWith(_t =>
                            {
                                drawToolContext.Enabled = on;
                            });
                        }
                        else
                        {
                            drawToolContext.Enabled = on;
                        }
                    }
                }
            });
        }
        
        /// <summary>
        /// The participant mixer opened most recently; closeAudioMixer closes it before a new one
        /// opens and when the page unloads.
        /// </summary>
        private AudioMixer.ParticipantAudioMixer mixer = null;
        /// <summary>
        /// Both strings are read from the native pointers during the callback itself, and only
        /// these managed copies are captured by the queued work. The native volume is multiplied by
        /// 100 for the slider, so 0.75 becomes 75.
        /// </summary>
        private void ParticipantAudioMixerCallback(IntPtr streamID, IntPtr name, float currentVolume, int x, int y)
        {
            string streamIdStr = Marshal.PtrToStringAnsi(streamID);
            string nameStr = Marshal.PtrToStringAnsi(name);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
            {
                closeAudioMixer();
                ParticipantAudioMixerContext mixerContext = new ParticipantAudioMixerContext();
                mixerContext.ParticipantVolume = currentVolume * 100;
                mixerContext.ParticipantName = nameStr;
                mixerContext.ParticipantStreamId = streamIdStr;
                mixer = AudioMixer.ParticipantAudioMixer.ShowPopup(mixerContext, x, y);
            }));
        }

        /// <summary>
        /// Turning fullscreen on saves the current margin before zeroing it; turning it off
        /// restores the saved margin. Each path updates toggledFullscreen so that ExitRoom knows
        /// which state it is leaving.
        /// </summary>
        private void ToggleFullscreenCallback(bool fs)
        {
            if (fs)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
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
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                {
                    Logger.Debug("Go away from fullscreen");
                    CustomCommands.ToggleFullscreen.Execute("off", this);
                    ControlHostElement.Margin = thickness;
                    toggledFullscreen = false;
                }));
            }
        }

        private void OpenScreenshareCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                bool allow2k = room.Features.HasFeature(Feature.AllowScreenshare2k);
                bool allow4k = room.Features.HasFeature(Feature.AllowScreenshare4k);
                Screenshare.ShowPopup(allow2k, allow4k);
            }));
        }

        /// <summary>
        /// Opens the setup popup that matches the requested native stream type. File and URL share
        /// FileStreamControl, which is told whether the room is StreamOnly and which selection type
        /// to use. Any type not listed, such as Screenshare, throws inside the dispatcher
        /// operation.
        /// </summary>
        private void OpenNativeStreamCallback(LiveRoomInterface.StreamType type)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                switch (type)
                {
                    case LiveRoomInterface.StreamType.Elgato:
                        ElgatoStreamControl.ShowPopup(((LiveroomContext) DataContext).Streaming);

                        break;
                    case LiveRoomInterface.StreamType.Device:
                        DeviceStreamControl.ShowPopup(((LiveroomContext) DataContext).Streaming);
                        break;
                    case LiveRoomInterface.StreamType.File:
                        FileStreamControl.ShowPopup(((LiveroomContext) DataContext).Room.Mode == RoomModes.StreamOnly,
                            ((LiveroomContext) DataContext).Streaming, LiveRoomInterface.FileSelectionType.LocalFile);
                        break;
                    case LiveRoomInterface.StreamType.URL:
                        FileStreamControl.ShowPopup(((LiveroomContext) DataContext).Room.Mode == RoomModes.StreamOnly,
                            ((LiveroomContext) DataContext).Streaming, LiveRoomInterface.FileSelectionType.URL);
                        break;
                    case LiveRoomInterface.StreamType.NDI:
                        NDIStreamControl.ShowPopup(((LiveroomContext) DataContext).Streaming);
                        break;
                    case LiveRoomInterface.StreamType.DeckLink:
                        DeckLinkStreamControl.ShowPopup(((LiveroomContext) DataContext).Streaming);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }));
        }

        /// <summary>
        /// A screenshare integration starts capturing the given window at once with fixed settings:
        /// the 720p preset, the minimum bitrate from ScreenshareContext and the default 720p
        /// bitrate, both multiplied by 1000, no audio capture id, and a stereo layout. DeckLink
        /// opens its popup with the integration details, and other stream types are ignored.
        /// </summary>
        private void StartAppIntegrationCallback(LiveRoomInterface.IntegrationType integrationType,
            LiveRoomInterface.StreamType streamType, int windowId)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                switch (streamType)
                {
                    case LiveRoomInterface.StreamType.Screenshare:
                        LiveRoomInterface.LiveRoom_VideoRoomScreenshare(false, windowId, 15,
                            LiveRoomInterface.ScreenshareResolution._720p,
                            ScreenshareContext.MinBitRate * 1000,
                            LiveRoomInterface.GetDefaultBitRate(LiveRoomInterface.ScreenshareResolution._720p) * 1000,
                            LiveRoomInterface.InvalidAudioCaptureId,
                            LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo);
                        break;

                    case LiveRoomInterface.StreamType.DeckLink:
                        DeckLinkStreamControl.ShowPopup(integrationType, streamType, windowId,
                            ((LiveroomContext) DataContext).Streaming);

                        break;
                }
            }));
        }

        private void ShiftIoStreamCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                ShiftioStreamControl.ShowPopup(((LiveroomContext) DataContext).Room.Mode == RoomModes.StreamOnly,
                    ((LiveroomContext) DataContext).Streaming);
            }));
        }
        
        /// <summary>
        /// The stream id is decoded from UTF-8 before the work is queued. Dispatcher?. skips the
        /// popup when no dispatcher is available.
        /// </summary>
        private void OpenStreamMetadataPanel(IntPtr streamIdPtr, float startPosX, float startPosY)
        {
            var streamId = MarshallingHelper.StringFromNativeUtf8(streamIdPtr);

            Dispatcher?.BeginInvoke((Action) (() =>
            {
                MetadataPanel.ShowPopup(streamId, startPosX, startPosY);
            }));
        }

        /// <summary>
        /// Also called from LiveRoom_Unloaded so that an open metadata panel does not outlive the
        /// room.
        /// </summary>
        private void CloseStreamMetadataPanel()
        {
            Dispatcher?.BeginInvoke((Action) MetadataPanel.ClosePopup);
        }

        private void RequestSupportCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                BrowserLauncher.LaunchHelp(DataContext as LiveroomContext);
            }));
        }

        private void EBSStreamKeyCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var ctx = DataContext as LiveroomContext;
                EBSStreamKeyPopup.ShowPopup(ctx.Room);
            }));
        }

        private void RoomAccessCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                RoomAccessDialog.Show(Configuration.GetConnectionInfo().HostName, room);
            }));
        }

        /// <summary>
        /// A true result from the edit popup means the shared Room object already holds the new
        /// name, which is then pushed to the native room and to the chat header.
        /// </summary>
        private void RoomSettingsCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                if (Dashboard.CreateRoomDialog.CreateRoom.ShowEditPopup(room))
                {
                    // Room object is a shared reference, so just update the callback.
                    LiveRoomInterface.LiveRoom_VideoRoomUpdateRoomName(room.Name);
                    var ctx = DataContext as LiveroomContext;
                    ctx.Sidebar.Chats.RoomName = room.Name;
                }
            }));
        }

        /// <summary>
        /// Starting a recording only opens the start dialog on the UI thread. Stopping sends the
        /// native stop request directly on the calling thread and resets RecordingStartedTime to
        /// MinValue.
        /// </summary>
        private void LiveRecordingStateCallback(bool active)
        {
            if (active)
            {
                Dispatcher.BeginInvoke((Action) (() =>
                {
                    var room = ((LiveroomContext) DataContext).Room;
                    StartRecording.ShowPopup(room.IsPublic);
                }));
            }
            else
            {
                LiveRoomInterface.LiveRoom_LiveRecordingStopRequest();
                ChatContext.RecordingStartedTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The notification is skipped only when the per-profile key exists and is false; a missing
        /// key shows it. When it is skipped, RecordingStartedTime is not set either. startTime is
        /// read as Unix seconds and converted to local time.
        /// </summary>
        private void OnStartedRecordingCallback(long startTime)
        {
            var profile = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
            if (Configuration.Configuration_GetPropertyBoolean("Recordings.Show.Notification." + profile, out bool show)
                && show == false)
            {
                return;
            }

            Dispatcher.BeginInvoke((Action) (() =>
            {
                ChatContext.RecordingStartedTime = DateTimeOffset.FromUnixTimeSeconds(startTime).LocalDateTime;
                RecordingNotification.ShowPopup();
            }));
        }

        private void AppleTVLoginCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var room = ((LiveroomContext) DataContext).Room;
                AppleTVLoginDialog.Show(room.Id);
            }));
        }
        
        private void OnNativeStreamPlaybackStatusCallback(bool hasIssues)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                if (hasIssues)
                {
                    ToastPopup.Warning("Video playback is slow due to low CPU resources", seconds: 6);
                }
            }));
        }
        
        /// <summary>
        /// A fatal drop navigates to the reconnect flow with the current room and the reallocation
        /// flag. A non-fatal drop only shows a toast while the native side keeps reconnecting.
        /// </summary>
        private void OnConnectionDroppedCallback(bool fatal, bool wasRoomReallocated)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (fatal)
                {
                    var param = new CustomCommands.LiveRoomReconnectionParams
                    {
                        WasRoomReallocated = wasRoomReallocated,
                        Room = CurrentRoom
                    };
                    CustomCommands.TryExecute(CustomCommands.GoToLiveRoomReconnect, param, this);
                }
                else
                {
                    ToastPopup.Error("Server connection issue, attempting to reconnect automatically...", seconds: 3);
                }
            }));
        }

        /// <summary>
        /// Maps native cursor types onto the WPF override cursor; Arrow clears the override. An
        /// active SizeNWSE override is never replaced, and types not listed keep the current
        /// cursor. The override is assigned only when it actually changes.
        /// </summary>
        private void CursorToggle(LiveRoomInterface.CursorType type)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                if (Mouse.OverrideCursor == Cursors.SizeNWSE)
                {
                    return;
                }

                Cursor toType = Mouse.OverrideCursor;
                switch (type)
                {
                    case LiveRoomInterface.CursorType.Arrow:
                        toType = null;
                        break;
                    case LiveRoomInterface.CursorType.Hand:
                        toType = Cursors.Hand;
                        break;
                    case LiveRoomInterface.CursorType.IBeam:
                        toType = Cursors.IBeam;
                        break;
                    case LiveRoomInterface.CursorType.SizeAll:
                        toType = Cursors.SizeAll;
                        break;
                }

                if (toType != Mouse.OverrideCursor)
                {
                    Mouse.OverrideCursor = toType;
                }
            }));
        }

        private void PushToTalkNotificationCallback()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                bool doNotShowNotification;
                // The notification is suppressed only when the key exists and is true; a missing
                // key or false shows it.
                bool configHasKey = Configuration.Configuration_GetPropertyBoolean(
                    Configuration.PushToTalkNotificationDisabledKey, out doNotShowNotification);
                doNotShowNotification = configHasKey && doNotShowNotification;
                
                if (!doNotShowNotification)
                {
                    string ptkKey = Configuration.GetPropertyString(Configuration.DeviceConfiguration.PushToTalkConfigKey, "");
                    var notification = PushToTalkNotification.Show(ptkKey);
                    // Each notification shown adds its own Unloaded handler, so every notification
                    // still open is closed when the page leaves.
                    Unloaded += (_s, _e) =>
                    {
                        if (notification != null)
                        {
                            notification.IsOpen = false;
                        }
                    };
                }
            }));
        }

        /// <summary>
        /// Opened from the native toolbar with no session, using an empty id and time 0.
        /// Sidebar_OnSeekRecording supplies a real session and seek time instead.
        /// </summary>
        private void GoToRecordingsCallback()
        {
            GoToRecordingsCallback("", 0);
        }

        /// <summary>
        /// Navigation happens only on Confirmed. No Canceled handler is attached, so cancelling
        /// simply leaves the user in the room.
        /// </summary>
        private void GoToRecordingsCallback(string sessionId, int sessionTime)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
            {
                var confirmationModal = Confirmation.ShowPopup(
                    "Open the recordings? You'll leave the current room.");

                confirmationModal.Confirmed += (s, e) =>
                {
                    var room = ((LiveroomContext) DataContext).Room;
                    var param = new CustomCommands.GoToRecordingsArgs(room, sessionId, sessionTime);
                    CustomCommands.TryExecute(CustomCommands.GoToRecordings, param, Application.Current.MainWindow);
                };
            }));
        }

        private void CopyRoomLink()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var ctx = ((LiveroomContext) DataContext).RoomAccess;
                if (ClipboardHelper.Copy(ctx.RoomLink))
                {
                    ToastPopup.Success("Room link copied to your clipboard");
                }
                else
                {
                    ToastPopup.Error("Error copying link to clipboard");
                }
            }));
        }

        // runs in the other (non-dispatcher) thread
        private void GenerateSpecialInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            // Any exception, including the NullReferenceException raised when the argument is not
            // a RoomAccessContext, is logged and shown as an error toast through ShowInviteError.
            try
            {
                var ctx = eventArgs.Argument as RoomAccessContext;
                // It gets generated once even if called multiple times
                ctx.GenerateRoomInvite();
            }
            catch (Exception e)
            {
                ShowInviteError(e);
            }
        }

        // runs in the other (non-dispatcher) thread
        private void ActivateSpecialInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            // Activates the current invite and then starts generating a fresh one if the generate
            // worker is idle; if that worker is still busy, no extra generation is queued.
            try
            {
                var ctx = eventArgs.Argument as RoomAccessContext;
                ctx.ActivateRoomInvite();

                if (!generateSpecialInviteBackgroundWorker.IsBusy)
                {
                    generateSpecialInviteBackgroundWorker.RunWorkerAsync(ctx);
                }
            }
            catch (Exception e)
            {
                ShowInviteError(e);
            }
        }

        /// <summary>
        /// Logging runs on the calling worker thread, and only the toast is moved to the
        /// dispatcher.
        /// </summary>
        private void ShowInviteError(Exception e)
        {
            Logger.Error(e.ToString());
            Dispatcher.BeginInvoke((Action) (() => ToastPopup.Error(RoomAccessResources.InviteError, seconds: 3)));
        }

        /// <summary>
        /// Activation runs only when the link is non-empty and the clipboard copy succeeded. The
        /// success toast appears even when activation was skipped because the worker was still
        /// busy.
        /// </summary>
        private void CopySpecialInviteLink()
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var ctx = ((LiveroomContext) DataContext).RoomAccess;
                var link = ctx.SpecialInviteLink;
                if (!string.IsNullOrEmpty(link) && ClipboardHelper.Copy(link))
                {
                    // run on the activateSpecialInviteBackgroundWorker (not on this dispatcher since it's reads SDL tokens)
                    if (!activateSpecialInviteBackgroundWorker.IsBusy)
                    {
                        activateSpecialInviteBackgroundWorker.RunWorkerAsync(ctx);
                    }

                    ToastPopup.Success("Single-use room link copied to your clipboard");
                }
                else
                {
                    ToastPopup.Error("Error copying link to clipboard");
                }
            }));
        }

        /// <summary>
        /// Synchronous like ToggleSidebarCallback: the native caller waits until the undo/redo
        /// buttons have been updated. Nothing happens if no draw tool panel is loaded.
        /// </summary>
        private void DrawingsUpdateCanUndoRedo(bool canUndo, bool canRedo)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action) (() =>
            {
                var ctx = DataContext as LiveroomContext;
                if (ctx != null)
                {
                    // Enabling/disabling buttons (undo/redo)
                    var panel = (DrawToolPanel)DrawToolContainer?.Content;
                    panel?.UpdateCanUndoRedo(canUndo, canRedo);
                }
            }));
        }

        private void OpenHDRTonemappingSettings()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
            {
                HDRTonemappingSettings.ShowPopup();
            }));
        }

        /// <summary>
        /// The stream id is read as ANSI here, while KickFromRoom and OpenStreamMetadataPanel
        /// decode theirs as UTF-8.
        /// </summary>
        private void DeckLinkOutputCallback(IntPtr streamIDRaw)
        {
            var streamID = Marshal.PtrToStringAnsi(streamIDRaw);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
            {
                DeckLinkOutputPopup.ShowPopup(streamID);
            }));
        }

        /// <summary>
        /// Both strings are decoded before queuing, so the queued popup captures only managed
        /// values. It asks to remove another participant.
        /// </summary>
        private void KickFromRoom(IntPtr streamIdPtr, IntPtr namePtr)
        {
            var name = MarshallingHelper.StringFromNativeUtf8(namePtr);
            var streamId = MarshallingHelper.StringFromNativeUtf8(streamIdPtr);
            
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                Modals.KickFromRoom.ShowPopup(name, streamId);
            }));
        }
        
        /// <summary>
        /// Called when this user has been removed. The message falls back to an empty room name and
        /// to "the room owner" when the owner is empty. The modal closes on its own after 10 or on
        /// a click outside, and ExitRoom runs right after it is shown, so the message is displayed
        /// while the page leaves the room.
        /// </summary>
        private void OnKickedFromRoom()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                string roomName = CurrentRoom?.Name ?? string.Empty;
                string ownerName = string.IsNullOrEmpty(CurrentRoom?.Owner) ? "the room owner" : CurrentRoom.Owner;
                
                var msg = $"You've been removed from the room {roomName} " +
                          $"by {ownerName}. Please contact the room owner before re-entering the room.";
                
                var modal = ConfirmationRedesigned.ShowPopup(msg, "Ok", string.Empty, -1, -1);
                modal.AutoCloseAfter(10);
                modal.CloseOnClickOut = true;
                // I am sorry for this hack, but visually it looks better like this, 
                // and the css buttons confirm/cancel are broken, requesting a full remake.
                modal.Width = 500;
                
                ExitRoom();
            }));
        }

        private void OnParticipantMuted()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                ToastPopup.Error("The room admin muted you", seconds: 3);
            }));
        }

        private void OnAllParticipantsMuted()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                ToastPopup.Success("Room muted", seconds: 3);
            }));
        }

        /// <summary>
        /// Tears down in order: popups and the integration manager first, then the audio device
        /// registration, the recording start time and the per-frame polling, and finally the native
        /// room itself, which is quit last.
        /// </summary>
        private void LiveRoom_Unloaded(object sender, RoutedEventArgs e)
        {
            CloseStreamMetadataPanel();
            
            closeAudioMixer();
            integrationPopupManager?.Close();
            integrationPopupManager = null;
            
            WebRTC.WebRTC_UnRegisterOnAudioDeviceChange();
            ChatContext.RecordingStartedTime = DateTime.MinValue;
            CompositionTarget.Rendering -= RenderLiveRoom;
            LiveRoomInterface.LiveRoom_VideoRoomQuit();
        }

        /// <summary>
        /// Ignored before the page has loaded. A prompt appears only when the link points to
        /// another subdomain or another room hash; a link to the current room does nothing.
        /// </summary>
        public void HandleNewArgumentOptions(ArgumentOptions options)
        {
            if (!IsLoaded)
            {
                // We will get any arguments that came from the url when the room is openned
                return;
            }
            if (options.OpenRoom)
            {
                if ((Configuration.GetConnectionInfo().HostNameSubDomain != options.OpenHostSubDomain)
                    || (((LiveroomContext) DataContext)?.Room.Hash != options.OpenRoomHash))
                {
                    var confirmationModal =
                        Confirmation.ShowPopup("Join the new room? You'll be leaving the current room.", "YES", "NO");

                    confirmationModal.Confirmed += (s, _e) =>
                    {
                        // Fullscreen is left and the margin restored before following the link, in
                        // the same way ExitRoom does.
                        Dispatcher.BeginInvoke((Action)(() =>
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
            }
        }

        /// <summary>
        /// Unsubscription is attached to Unloaded only when the subscribe call returned an id of
        /// zero or more. A negative id is just logged, and nothing is left to clean up.
        /// </summary>
        private void SubscribeToAppleTVRequests()
        {
            var room = CurrentRoom;
            appleTvRequestCallback = AppleTVApproveCallback;
            int subscriptionId = GraphQL.GraphQLClient_WebsocketAppleTVApproveSubscribe(room.Id, appleTvRequestCallback);
            
            if (subscriptionId >= 0)
            {
                this.Unloaded += (s, e) => {
                    GraphQL.GraphQLClient_WebsocketUnSubscribe(subscriptionId);
                };
            }
            else
            {
                Logger.Error("Failed to subscribe to AppleTV login requests (websocket).");
            }
        }

        /// <summary>
        /// Both strings are converted from the native pointers before queuing; the dialog then asks
        /// whether to approve the named device.
        /// </summary>
        private void AppleTVApproveCallback(IntPtr deviceCodeId, IntPtr deviceName)
        {
            var deviceCodeid = GraphQL.CStringToString(deviceCodeId, true);
            var dn = GraphQL.CStringToString(deviceName, true);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                var room = ((LiveroomContext)DataContext).Room;
                AppleTVRequestAccess.Show(deviceCodeid, dn);
            }));
        }

        private void Sidebar_OnSeekRecording(object sender, SeekRecordingEventArgs e)
        {
            GoToRecordingsCallback(e.SessionId, e.SeekTime);
        }

        /// <summary>
        /// Registered in LiveRoom_Loaded only after deviceContext has been assigned, so the context
        /// exists whenever this runs.
        /// </summary>
        private void OnAudioDeviceChange(int change)
        {
            deviceContext.OnAudioDeviceChange(change);
        }
        
        /// <summary>
        /// Closes only the participant mixer. The room mixer opened by AudioMixerCallback is not
        /// held in a field here.
        /// </summary>
        private void closeAudioMixer()
        {
            if (mixer != null)
            {
                mixer.IsOpen = false;
            }
        }
    }
}
