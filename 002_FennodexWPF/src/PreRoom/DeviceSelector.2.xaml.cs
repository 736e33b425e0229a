/*
 * Device settings panel where the user picks camera, microphone, speaker, room mode and quality
 * preset while a live preview runs through a LobbyVideoManager. ShowPopup builds the panel with a
 * DeviceContext as its data context and hosts it in a popup window. After Save, closing the popup
 * applies the chosen devices and preset to a video view or a stream; otherwise it resets the
 * context and restores the room's original mode. Loading starts the preview, loads a test sound
 * and registers for device changes, and unloading shuts the preview down and destroys the sound.
 * Native callbacks are passed to the UI thread before they touch controls.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Fennodex.WPF.PreRoom
{
    public partial class DeviceSelector : UserControl
    {
        private LobbyVideoManager videoManager;
        private String streamId;
        private String basedStreamId;
        private DateTime playStartTime;
        private RoomModes originalMode;

        public static readonly DependencyProperty RoomProperty = DependencyProperty.Register("Room", typeof(Room), typeof(DeviceSelector));

        /// <summary>
        /// Both callback delegates are kept in fields, so the delegates handed to native code stay
        /// referenced for the control's lifetime.
        /// </summary>
        private LiveRoomInterface.AudioMeterStatusCallback audioMeterStatusCallback = null;
        private LiveRoomInterface.AudioDeviceChangeCallback audioDeviceChangeCallback = null;
        private Boolean startTimeInitialized = false;
        /// <summary>
        /// Length of the last test sound in milliseconds; together with playStartTime it blocks a
        /// new play until the previous one has had time to finish.
        /// </summary>
        private int testAudioLengthMilis = 0;
        private IntPtr testAudio = IntPtr.Zero;
        public DeviceSelector(string basedStreamId)
        {
            this.basedStreamId = this.streamId = basedStreamId;
            InitializeComponent();

            audioMeterStatusCallback = new LiveRoomInterface.AudioMeterStatusCallback(OnAudioMeterUpdate);
            audioDeviceChangeCallback = new LiveRoomInterface.AudioDeviceChangeCallback(OnAudioDeviceChange);

            videoManager = new LobbyVideoManager(this);

        }
        public Room Room
        {
            get { return (Room)GetValue(RoomProperty); }
            // Records the mode at assignment so a cancelled popup can restore it; assigning null
            // throws, because value.Mode is read.
            set { SetValue(RoomProperty, value); originalMode = value.Mode; }
        }

        public event EventHandler Saved;
        public event EventHandler Canceled;
        public DeviceContext DeviceContext
        {
            get => DataContext as DeviceContext;
            set => DataContext = value;
        }

        public void OnAudioMeterUpdate(float value)
        {
            // Meter updates can come from native code off the UI thread, so the volume is set
            // asynchronously on the dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                VolumeMeter.Volume = value;
            });
        }

        private void OnAudioDeviceChange(int change)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                this.DeviceContext.OnAudioDeviceChange(change);
            });
        }

        /// <summary>
        /// basedOnVideoView chooses the target on save: a value of 0 or more applies the devices to
        /// that video view, and the default -1 applies them to the stream named by basedOnStreamId.
        /// </summary>
        public static DeviceSelector ShowPopup(string basedOnStreamId, int basedOnVideoView = -1)
        {
            var popup = new PopupWindow(false);
            var selector = new DeviceSelector(basedOnStreamId);
            var context = new DeviceContext(-1, LiveRoomInterface.DeviceSelectionType.MainStream, popup);

            // Reload from settings
            context.SetupOriginalIndexes();

            
            selector.DataContext = context;
            context.UpdateComboBoxes();

            selector.HorizontalAlignment = HorizontalAlignment.Stretch;
            selector.VerticalAlignment = VerticalAlignment.Stretch;
            // Inserted at index 0, so later children of the popup's grid draw on top of the
            // selector where they overlap.
            popup.MainGrid.Children.Insert(0, selector);

            popup.Title = "Settings";
            popup.Width = 810;
            popup.Height = 560;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Both handlers capture this flag: Saved sets it before closing, so Closed can tell a
            // save from any other way of closing the window.
            var saved = false;
                
            selector.Saved += (sender, e) =>
            {
                saved = true;
                popup.Close();
            };


            popup.Closed += (sender, e) =>
            {
                if (!saved)
                {
                    // Closing without saving discards changes in the context and puts the room's
                    // mode back to the value recorded when Room was set.
                    context.Reset();

                    if (selector.Room != null)
                    {
                        selector.Room.Mode = selector.originalMode;
                    }

                    selector.Canceled?.Invoke(selector, EventArgs.Empty);
                }
                else
                {
                    LiveRoomInterface.StreamVideoQuality quality;
                    int outFPS, outBitrate;

                    // The chosen preset becomes a quality level, a frame rate and a bitrate for
                    // the capture calls below.
                    DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(context.CurrentQualityPreset, out quality, out outFPS, out outBitrate);


                    if (basedOnVideoView >= 0)
                    {
                        LiveRoomInterface.LiveRoom_SetVideoViewDeviceCapture(
                            basedOnVideoView,
                            context.CameraIndex,
                            context.MicrophoneIndex,
                            outFPS,
                            outBitrate,
                            LiveRoomInterface.StreamPixelFormat.YUV420P8,
                            context.DefaultVideoColorCodePoints,
                            quality,
                            LiveRoomInterface.StreamAudioChannelLayout.LayoutStereo);
                    }
                    else
                    {
                        // Unlike the video view call, this one also passes
                        // NativeStreamSelectorUtils.MinBitRate before the preset's bitrate and
                        // ends with a false argument.
                        LiveRoomInterface.LiveRoom_SetStreamDeviceCapture(
                            basedOnStreamId,
                            context.CameraIndex,
                            context.MicrophoneIndex,
                            outFPS,
                            NativeStreamSelectorUtils.MinBitRate,
                            outBitrate,
                            LiveRoomInterface.StreamPixelFormat.YUV420P8,
                            context.DefaultVideoColorCodePoints,
                            quality,
                            LiveRoomInterface.StreamAudioChannelLayout.LayoutStereo,
                            false);
                    }                    
                }
            };

            // Show returns without waiting, so the selector is returned while the popup is still
            // open; callers subscribe to Saved or Canceled to learn the outcome.
            popup.Dispatcher.Invoke(() =>
            {
                popup.Show();
            });
            return selector;
        }

        public void RefreshCamera()
        {
            videoManager.RefreshVideo();
        }

        /// <summary>
        /// Each quality handler ignores a check that fires while no DeviceContext is attached.
        /// </summary>
        private void LowQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
                DeviceContext.CurrentQualityPreset = DeviceQualityPreset.QualityPreset.Low;
        }

        private void MediumQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
                DeviceContext.CurrentQualityPreset = DeviceQualityPreset.QualityPreset.Medium;
        }

        private void HighQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
                DeviceContext.CurrentQualityPreset = DeviceQualityPreset.QualityPreset.High;
        }

        private void DeviceSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // The preview starts on the camera and microphone currently captured by the base
            // stream.
            int initialCam = LiveRoomInterface.LiveRoom_GetDeviceCaptureCameraIndex(basedStreamId);
            int initialMic = LiveRoomInterface.LiveRoom_GetDeviceCaptureMicIndex(basedStreamId);

            videoManager.Initialize(this.ControlHostElement, initialCam, initialMic, audioMeterStatusCallback);
            // Setting OnLoaded after Initialize is in time, because the manager invokes it only
            // from a delayed dispatcher callback after the host loads.
            videoManager.OnLoaded = OnVideoLoaded;
            testAudio = LiveRoomInterface.LiveRoom_AudioResource_Load("test-playback.wav");

            LiveRoomInterface.LiveRoom_RegisterOnAudioDeviceChange(audioDeviceChangeCallback);
        }

        private void OnVideoLoaded(int videoViewId)
        {
            // Runs whether or not capture started; it hands the preview's view id to the context
            // and enables it.
            DeviceContext.VideoViewId = videoViewId;
            DeviceContext.Enabled = true;
        }

        private void DeviceSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases what DeviceSelector_Loaded created, the preview and the test sound, and
            // disables the context.
            videoManager.ShutdownVideo();
            LiveRoomInterface.LiveRoom_AudioResource_Destroy(testAudio);
            DeviceContext.Enabled = false;
        }

        private void Camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RefreshVideo returns early while the camera is running, so a camera change only
            // restarts capture when the preview is not up.
            videoManager.RefreshVideo();
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDevices();
        }

        /// <summary>
        /// In StreamOnly mode the camera and microphone move to the entries whose device index is
        /// -1, and only the speaker comes from saved configuration; other modes take all three from
        /// the configuration. FindIndex gives -1 when no entry matches.
        /// </summary>
        public void UpdateDevices()
        {
            if (Room.Mode == RoomModes.StreamOnly)
            {
                DeviceContext.CameraComboBoxIndex = DeviceContext.Cameras.FindIndex(c => c.Index == -1);
                DeviceContext.MicrophoneComboBoxIndex = DeviceContext.Microphones.FindIndex(c => c.Index == -1);

                var config = DeviceConfiguration.Load();

                DeviceContext.SpeakerComboBoxIndex = DeviceContext.Speakers.FindIndex(c => c.Index == config.SpeakerIndex);
            }
            else
            {
                var config = DeviceConfiguration.Load();

                DeviceContext.CameraComboBoxIndex = DeviceContext.Cameras.FindIndex(c => c.Index == config.CameraIndex);
                DeviceContext.MicrophoneComboBoxIndex = DeviceContext.Microphones.FindIndex(c => c.Index == config.MicIndex);
                DeviceContext.SpeakerComboBoxIndex = DeviceContext.Speakers.FindIndex(c => c.Index == config.SpeakerIndex);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {

            if (DeviceContext == null) { return; }

            // StreamOnly rooms only update the context's properties, while other modes save
            // preferences; a null Room takes the saving branch.
            if (Room != null && Room.Mode == RoomModes.StreamOnly)
            {
                DeviceContext.UpdateProperties();
            }
            else
            {
                DeviceContext.SavePreferences();
            }

            OnSaved();
        }

        private void OnSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }

        private void TestSoundButton_Click(object sender, RoutedEventArgs e)
        {
            // Before the first play, TimeSpan.MaxValue lets the elapsed check pass; after that, a
            // new play is allowed only once the last sound's length has gone by.
            var timeDiff = startTimeInitialized ? DateTime.Now.Subtract(playStartTime) : TimeSpan.MaxValue;

            if (timeDiff.TotalMilliseconds > testAudioLengthMilis)
            {
                int index = DeviceContext.GetCurrentComboBoxSpeaker();
                // These 256-character buffers receive the speaker's name and id from native code.
                char[] nameBuff = new char[256];
                char[] idBuff = new char[256];

                // Turns the combo box position into the native speaker index, then reads that
                // speaker's id, which is passed to playback as the output device.
                index = LiveRoomInterface.LiveRoom_GetRealSpeakerIndex(index);
                LiveRoomInterface.LiveRoom_GetSpeakerWithGUID(index, nameBuff, idBuff);
                if (testAudio != IntPtr.Zero && index >= 0)
                {
                    // The wait is at least 5000 ms: a reported length of 3200 gives 5000, and a
                    // length of 7000 gives 7000.
                    testAudioLengthMilis = Math.Max(5000, LiveRoomInterface.LiveRoom_AudioResource_Play(testAudio, new string(idBuff)));
                    startTimeInitialized = true;
                    playStartTime = DateTime.Now;
                    TestSoundButton.IsEnabled = false;

                    // The continuation after the delay can run off the UI thread, so the button is
                    // enabled again through the dispatcher.
                    Task.Delay(testAudioLengthMilis).ContinueWith(t =>
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            TestSoundButton.IsEnabled = true;
                        });
                    });
                }
            }
        }
    }
}
