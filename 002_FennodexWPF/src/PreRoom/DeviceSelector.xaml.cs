/*
 * A settings control lets the user choose a camera, microphone, speaker, quality preset and room
 * mode, shows a live camera preview and plays a test sound. ShowPopup puts a fresh selector into a
 * non-modal popup and links the popup's life to the Saved and Canceled events. Closing without
 * saving resets the DeviceContext and puts back the room mode captured by the Room setter. Loaded
 * starts the video manager and loads the native test sound, and Unloaded shuts both down, so the
 * native audio handle lives only while the control is in the visual tree. The converters map
 * RoomModes to a label, a bool and a placeholder image path for XAML bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    public partial class DeviceSelector : UserControl
    {
        public static readonly DependencyProperty RoomProperty =
           DependencyProperty.Register("Room", typeof(Dashboard.Room), typeof(DeviceSelector));

        // Data context view model
        public DeviceContext DeviceContext { get { return DataContext as DeviceContext; } set { DataContext = value; } }
        public Dashboard.Room Room
        {
            get { return (Dashboard.Room)GetValue(RoomProperty); }
            set
            {
                SetValue(RoomProperty, value);
                // Records the mode at assignment so that a cancelled popup can put it back after
                // the user changes the Mode selection.
                originalMode = value.Mode;
            }
        }

        // Video manager
        private LobbyVideoManager videoManager;

        // Playback of test sound
        private IntPtr testAudio = IntPtr.Zero;
        /// <summary>
        /// False until the first test sound plays, so the first click is never throttled.
        /// </summary>
        private bool startTimeInitialized = false;
        private DateTime playStartTime;
        /// <summary>
        /// Length returned by the last playback, used both to throttle clicks and to time
        /// re-enabling the button.
        /// </summary>
        private int testAudioLengthMilis = 0;

        // We store the original mode so that we can revert to it if the user cancels the dialog
        private Dashboard.RoomModes originalMode;

        public event EventHandler Saved;
        public event EventHandler Canceled;

        public DeviceSelector()
        {
            InitializeComponent();
            videoManager = new LobbyVideoManager(this);

        }

        /// <summary>
        /// Returns at once because Show is non-modal; callers learn the outcome from Saved or
        /// Canceled.
        /// </summary>
        public static DeviceSelector ShowPopup(DeviceContext context)
        {
            var popup = new Controls.PopupWindow(false);
            var selector = new DeviceSelector();
            // Must run before the context is bound and edited so that Reset on cancel has the
            // starting indexes to restore.
            context.SetupOriginalIndexes();
            selector.DataContext = context;

            context.UpdateComboBoxes();

            selector.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            selector.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            popup.MainGrid.Children.Insert(0, selector);
            popup.Title = "Settings";
            popup.Width = 810;
            popup.Height = 560;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Tells a close from Save apart from any other close, such as the window's close
            // button, which counts as a cancel.
            bool saved = false;
            // Add events
            selector.Saved += (object sender, EventArgs e) =>
            {
                saved = true;
                popup.Close();
            };

            // Runs for every close, including the one the Saved handler triggers, which is why the
            // saved flag is checked first.
            popup.Closed += (object sender, EventArgs e) =>
            {
                if (!saved)
                {
                    context.Reset();

                    if (selector.Room != null)
                    {
                        selector.Room.Mode = selector.originalMode;
                    }
                    if (selector.Canceled != null)
                    {
                        selector.Canceled(selector, EventArgs.Empty);
                    }
                }
            };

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

        private void LowQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
            {
                DeviceContext.CurrentQualityPreset = Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.Low;
            }
        }

        private void MediumQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
            {
                DeviceContext.CurrentQualityPreset = Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.Medium;
            }
        }

        private void HighQuality_Checked(object sender, RoutedEventArgs e)
        {
            if (DeviceContext != null)
            {
                DeviceContext.CurrentQualityPreset = Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.High;
            }
        }

        private void DeviceSelector_Loaded(object sender, RoutedEventArgs e)
        {
            videoManager.Initialize(ControlHostElement);
            videoManager.OnLoaded = OnVideoLoaded;
            testAudio = LiveRoomInterface.LiveRoom_AudioResource_Load("Resources/media/test-playback.wav");
        }

        private void OnVideoLoaded(int videoViewId)
        {
            // If DeviceContext is null the lifted comparison is false and nothing is set;
            // otherwise only the first view id is kept, while the stored id is still negative.
            if(DeviceContext?.VideoViewId < 0)
            {
                DeviceContext.VideoViewId = videoViewId;
            }
        }

        private void DeviceSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            videoManager.ShutdownVideo();
            // Paired with the load in DeviceSelector_Loaded; the handle is not cleared here, so a
            // later Loaded loads a new one.
            LiveRoomInterface.LiveRoom_AudioResource_Destroy(testAudio);
        }

        private void Camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            videoManager.RefreshVideo();
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDevices();
        }

        public void UpdateDevices()
        {
            // Reloads the stored configuration on every mode change rather than keeping the user's
            // unsaved picks; FindIndex gives -1 when no entry matches, leaving that combo box with
            // no selection.
            if (Room.Mode == Dashboard.RoomModes.StreamOnly)
            {
                // Set default: None camera and microphone
                // and default OS speaker
                DeviceContext.CameraComboBoxIndex = DeviceContext.Cameras.FindIndex(c => c.Index == -1);
                DeviceContext.MicrophoneComboBoxIndex = DeviceContext.Microphones.FindIndex(c => c.Index == -1);

                var devices = Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.Load();
                DeviceContext.SpeakerComboBoxIndex = DeviceContext.Speakers.FindIndex(c => c.Index == devices.SpeakerIndex);
            }
            else
            {
                var devices = Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.Load();
                DeviceContext.CameraComboBoxIndex = DeviceContext.Cameras.FindIndex(c => c.Index == devices.CameraIndex);
                DeviceContext.MicrophoneComboBoxIndex = DeviceContext.Microphones.FindIndex(c => c.Index == devices.MicIndex);
                DeviceContext.SpeakerComboBoxIndex = DeviceContext.Speakers.FindIndex(c => c.Index == devices.SpeakerIndex);
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // A null Room takes the SavePreferences path, as Conference does.
            if (Room != null && Room.Mode == Dashboard.RoomModes.StreamOnly)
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
            // Copies the delegate to a local so a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            EventHandler handler = Saved;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void TestSoundButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: after a 3000 ms clip, a click 1000 ms later gives 1000, which is not over
            // 3000, so it is ignored; the first click uses TimeSpan.MaxValue and always passes.
            var timeSignceLastTest = startTimeInitialized ? DateTime.Now.Subtract(playStartTime) : TimeSpan.MaxValue;

            if (timeSignceLastTest.TotalMilliseconds > testAudioLengthMilis)
            {
                var speakerIndex = DeviceContext.SpeakerIndex;
                // The out parameter always overwrites speakerIndex. Only this call decides the
                // device, and a negative result skips playback.
                var error = WebRTC.WebRTC_GetActualSpeakerIndex(out speakerIndex);

                if (testAudio != IntPtr.Zero && speakerIndex >= 0)
                {
                    // The return value is taken as the clip length in milliseconds.
                    this.testAudioLengthMilis = LiveRoomInterface.LiveRoom_AudioResource_Play(testAudio, speakerIndex);

                    this.startTimeInitialized = true;
                    this.playStartTime = DateTime.Now;
                    this.TestSoundButton.IsEnabled = false;
                    // The continuation runs on a thread-pool thread, so the button is re-enabled
                    // through the Dispatcher on the UI thread.
                    Task.Delay(this.testAudioLengthMilis).ContinueWith(t =>
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            this.TestSoundButton.IsEnabled = true;
                        }));
                    });
                }
            }
        }
    }

    [ValueConversion(typeof(Dashboard.RoomModes), typeof(string))]
    public class RoomModeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Holds the only two modes these labels can convert; Convert throws KeyNotFoundException
        /// for any mode missing here.
        /// </summary>
        public static readonly SortedDictionary<Dashboard.RoomModes, string> ModeNames =
            new SortedDictionary<Dashboard.RoomModes, string>
            {
                { Dashboard.RoomModes.Conference, "Conference" },
                { Dashboard.RoomModes.StreamOnly, "Stream only" }
            };

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var label = value as string;
            // A label that matches no entry yields default(RoomModes), the enum's zero value,
            // through FirstOrDefault.
            return ModeNames.Where(p => p.Value == label).Select(kvp => kvp.Key).FirstOrDefault();
        }

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var mode = (Dashboard.RoomModes)value;
            return ModeNames[mode];
        }
    }

    [ValueConversion(typeof(Dashboard.RoomModes), typeof(bool))]
    public class RoomModeToBoolConverter : IValueConverter
    {
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // True maps to Conference and false to StreamOnly, so every mode other than StreamOnly
            // comes back as Conference after a round trip.
            return (bool)value ? Dashboard.RoomModes.Conference : Dashboard.RoomModes.StreamOnly;
        }

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var mode = (Dashboard.RoomModes)value;
            // Every mode except StreamOnly counts as true.
            return mode != Dashboard.RoomModes.StreamOnly;
        }
    }

    [ValueConversion(typeof(Dashboard.RoomModes), typeof(string))]
    public class RoomModeToPlaceholderImageConverter : IValueConverter
    {
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var text = (string)value;
            // Only the exact stream-only path maps back to StreamOnly; any other string, including
            // a different spelling of the same path, gives Conference.
            return text == "..\\Resources\\stream-only.png" ? Dashboard.RoomModes.StreamOnly : Dashboard.RoomModes.Conference;
        }

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var mode = (Dashboard.RoomModes)value;
            // Picks the image shown in place of video: the stream-only picture for StreamOnly and
            // the person picture for every other mode.
            string noCameraIcon = mode == Dashboard.RoomModes.StreamOnly ? "..\\Resources\\stream-only.png" : "..\\Resources\\person.png";

            return noCameraIcon;
        }
    }
}
