/*
 * Backs a device selection panel for one video view. It builds camera, microphone and speaker
 * lists from the native LiveRoom layer, keeps combo-box positions in step with the native capture
 * state, and exposes derived flags for bindings through INotifyPropertyChanged. Device indexes are
 * read live from native calls keyed by the view's stream ID, while combo positions and the
 * original* fields are held here. The original* values come from DeviceConfiguration, and Reset
 * pushes them back to native. OnAudioDeviceChange rebuilds the audio lists after a change and
 * moves the selections through the parent's dispatcher, and SavePreferences writes the chosen
 * device names to configuration and makes them the new originals.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.LiveRoom;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using static Fennodex.UI.NativeMethods.InteropHelpers;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// Index values in the device lists are native device indexes, with negative values reserved
    /// for the synthetic None, Default and Communications entries; combo-box positions are list
    /// positions, not device indexes.
    /// </summary>
    public class DeviceContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Gates the native capture reconfiguration in the CameraIndex, MicrophoneIndex and
        /// CurrentQualityPreset setters; while false, those setters only raise change notifications
        /// and the getters keep reporting whatever native holds.
        /// </summary>
        public bool Enabled = false;

        // Start - Configure categories for sorting
        // Device indexes are used to create a simple dropdown
        private const int NoneDeviceIndex = -1;
        /// <summary>
        /// Synthetic speaker entry for the default speaker, placed right after None;
        /// FetchAudioDeviceID maps it to a fixed string instead of a native lookup.
        /// </summary>
        private const int DefaultDeviceIndex = -2;
        /// <summary>
        /// Synthetic speaker entry for the default communications speaker; OnAudioDeviceChange
        /// matches both special entries by index rather than by name.
        /// </summary>
        private const int CommunicationsDeviceIndex = -3;
        // End - Configure categories for sorting
        
        private int videoViewId;
        /// <summary>
        /// Position in Cameras, not a device index; the CameraComboBoxIndex setter keeps it in
        /// range by falling back to 0, the None entry.
        /// </summary>
        private int cameraComboBoxIndex = 0;
        private int microphoneComboBoxIndex = 0;
        private int speakerComboBoxIndex = 0;
        /// <summary>
        /// Selections from the last load or save of DeviceConfiguration; Reset restores them, and
        /// the preset choice in several setters compares the camera against originalCameraIndex.
        /// </summary>
        private int originalCameraIndex;
        private int originalMicrophoneIndex;
        private int originalSpeakerIndex;
        private DeviceQualityPreset.QualityPreset currentQualityPreset = DeviceQualityPreset.QualityPreset.Low;
        private DeviceQualityPreset.QualityPreset originalQualityPreset;
        private double micVolume;
        /// <summary>
        /// Only its Dispatcher is used, to run reads, writes and event raising on the dispatcher's
        /// thread.
        /// </summary>
        private DispatcherObject parent;
        private readonly DeviceSelectionType selectionType;
        
        // Slide out device menu
        private List<AvailableDevice> cameras;
        private List<AvailableDevice> microphones;
        private List<AvailableDevice> speakers;
        private string pushToTalkKeyName;

        /// <summary>
        /// The three lists must exist before VideoViewId is assigned, because its setter calls
        /// Refresh, which runs UpdateComboBoxes over them. SetupOriginalIndexes then loads the
        /// saved selections and pushes them to native through Reset, and UpdateComboBoxes aligns
        /// the combo positions with the result.
        /// </summary>
        public DeviceContext(int viewId, DeviceSelectionType selectionType, DispatcherObject parent)
        {
             this.parent = parent;
             this.selectionType = selectionType;
            // Define values for the Slide out device menu
            Modes = new ObservableCollection<string>(RoomModeToStringConverter.ModeNames.Values);
        
            // - Configure Cameras
            IntPtr videoDiscoverySession = LiveRoom_GetVideoDeviceCaptureList(false);
            List<DeviceCaptureDeviceDto> deviceCaptureDevices = InteropHelpers.ConvertDeviceList(videoDiscoverySession);

            List<AvailableDevice> newCameraList = new List<AvailableDevice>();
            // Append Fake camera options.
            newCameraList.Add(new AvailableDevice(NoneDeviceIndex, "None", ""));
            // The None entry comes first, so combo position 0 is always None and unmatched cameras
            // fall back to it.
            foreach (var device in deviceCaptureDevices)
            {
                newCameraList.Add(new AvailableDevice(device.index, device.name, ""));
            }
            // -----
            Cameras = newCameraList;

            // - Configure Microphones
            Microphones = BuildMicrophoneCollection();

            // - Configure Speakers
            Speakers = BuildSpeakerCollection();

            // - Configure Push to Talk Keys
            PushToTalkKeys = new ObservableCollection<string>
            {
                "None", "Control", "Shift", "Space"
            };

            // Assigned only after the lists are built, since the setter's Refresh reads them.
            VideoViewId = viewId;
            
            // Loaded here only for the push-to-talk key; SetupOriginalIndexes loads its own copy.
            var config = DeviceConfiguration.Load();
            SetupOriginalIndexes();
            UpdateComboBoxes();
            // Set last; its setter also notifies PushToTalkKeyComboIndex, whose getter gives -1 if
            // the saved key is not one of the four names.
            PushToTalkKeyName = config.PushToTalkKey;
        }

        // Returns a string which identifies the video device of the device context
        public string GetStreamID()
        {
            // Example: a view ID of 3 gives "video_view_3_device", the key the camera and
            // microphone getters pass to native.
            return "video_view_" + videoViewId + "_device";
        }

        /// <summary>
        /// Reset pushes the loaded values to native, so live capture changes for the camera and mic
        /// only when Enabled is true, while the speaker index is set unconditionally.
        /// </summary>
        public void SetupOriginalIndexes()
        {
            var config = DeviceConfiguration.Load();
            
            originalCameraIndex = config.CameraIndex;
            originalMicrophoneIndex = config.MicIndex;
            originalSpeakerIndex = config.SpeakerIndex;
            originalQualityPreset = config.CameraQualityPreset;
            
            Reset();
        }

        /// <summary>
        /// Maps device indexes read from native back to list positions with FindIndex, which
        /// returns -1 when the index is absent from the list.
        /// </summary>
        public void UpdateComboBoxes()
        {
            // A -1 is handled by the setter, which selects None; setting the position also sets
            // CameraIndex, so the camera is written back to native when Enabled.
            CameraComboBoxIndex = Cameras.FindIndex(c => c.Index == CameraIndex);

            // The microphone and speaker positions are clamped here, because the speaker setter
            // does no validation of its own.
            int microphoneIndex = Microphones.FindIndex(c => c.Index == MicrophoneIndex);
            int speakerIndex = Speakers.FindIndex(c => c.Index == SpeakerIndex);

            if (microphoneIndex < 0)
            {
                MicrophoneComboBoxIndex = 0; // Set microphone to none
            }
            else
            {
                MicrophoneComboBoxIndex = microphoneIndex;
            }
            
            if (speakerIndex < 0)
            {
                SpeakerComboBoxIndex = 0; // Set speaker to none
            }
            else
            {
                // Only the stored position changes; the native speaker stays as it is until
                // SavePreferences or a device change applies it.
                SpeakerComboBoxIndex = speakerIndex;
            }
        }

        
        // Audio device change handling 
        public event EventHandler<AudioDeviceChangeArgs> DeviceChanged;

        /// <summary>
        /// Reconciles the audio selections after the native layer reports a change, passed as a
        /// code in change. It rebuilds fresh lists, keeps the selected device by name where it
        /// still exists, replaces the bound lists and reapplies the devices when anything differs,
        /// and raises DeviceChanged when a selection moved or change is 8 or 9.
        /// </summary>
        public void OnAudioDeviceChange(int change)
        {
            // Confirm current audio device indexes.
            List<AvailableDevice> microphoneList = BuildMicrophoneCollection();
            List<AvailableDevice> speakerList = BuildSpeakerCollection();

            // Dispatcher.Invoke blocks until the dispatcher runs the lambda, so these are the
            // values the bindings hold at this moment.
            List<AvailableDevice> currentDeviceMicList = parent.Dispatcher.Invoke(() => { return this.Microphones; });
            List<AvailableDevice> currentDeviceSpeakerList = parent.Dispatcher.Invoke(() => { return this.Speakers; });

            int currentSelectedMicrophoneIndex = parent.Dispatcher.Invoke(() => { return this.MicrophoneComboBoxIndex; });
            int currentSelectedSpeakerIndex = parent.Dispatcher.Invoke(() => { return this.SpeakerComboBoxIndex; });

            // Leaves with no update and no event if either stored position does not index its
            // current list, for example a microphone position stored out of range by
            // MicrophoneComboBoxIndex.
            if (((currentSelectedMicrophoneIndex < 0) || (currentSelectedMicrophoneIndex >= currentDeviceMicList.Count)) || ((currentSelectedSpeakerIndex < 0) || (currentSelectedSpeakerIndex >= currentDeviceSpeakerList.Count)))
            {
                return;
            }

            AvailableDevice currentMicrophone = currentDeviceMicList[currentSelectedMicrophoneIndex];
            AvailableDevice currentSpeaker = currentDeviceSpeakerList[currentSelectedSpeakerIndex];
            
            // Special entries are excluded from the name match so a real device is not mapped onto
            // one of them; they are handled by index just below.
            int newMicrophoneComboBoxIndex = microphoneList.FindIndex(c => ((c.Name == currentMicrophone.Name) && (c.Index != DefaultDeviceIndex) && (c.Index != CommunicationsDeviceIndex)));
            int newSpeakerComboBoxIndex = speakerList.FindIndex(c => ((c.Name == currentSpeaker.Name) && (c.Index != DefaultDeviceIndex) && (c.Index != CommunicationsDeviceIndex)));

            // Logic For handling device change in special case where user currently
            // has communication device selected.
            if ((currentMicrophone.Index == DefaultDeviceIndex) || (currentMicrophone.Index == CommunicationsDeviceIndex))
            {
                newMicrophoneComboBoxIndex = microphoneList.FindIndex(c => c.Index == currentMicrophone.Index);
            }

            if ((currentSpeaker.Index == DefaultDeviceIndex) || (currentSpeaker.Index == CommunicationsDeviceIndex))
            {
                newSpeakerComboBoxIndex = speakerList.FindIndex(c => c.Index == currentSpeaker.Index);
            }

            // Default usecase.
            if (newMicrophoneComboBoxIndex < 0)
            {
                newMicrophoneComboBoxIndex = 0;
            }

            if (newSpeakerComboBoxIndex < 0)
            {
                newSpeakerComboBoxIndex = speakerList.FindIndex(c => c.Index == DefaultDeviceIndex);
                if (newSpeakerComboBoxIndex < 0)
                {
                    newSpeakerComboBoxIndex = 0;
                }
            }

            // The flag stays true only when the rebuilt list has the same count, the same selected
            // position and an equal selected entry, and every entry matches by index and name; any
            // difference sets it false and the block below swaps in the new list.
            bool deviceChange = true;
            // Compare device sets (this is somewhat computationally expensive). Only do it when the counts match
            if((microphoneList.Count == currentDeviceMicList.Count) && (newMicrophoneComboBoxIndex == this.MicrophoneComboBoxIndex) && AudioDevicesAreEqual(microphoneList[newMicrophoneComboBoxIndex], currentMicrophone))
            {
                for (int i = 0; i < microphoneList.Count; i++)
                {
                    if (!AudioDevicesAreEqual(microphoneList[i], currentDeviceMicList[i]))
                    {
                        deviceChange = false;
                        break;
                    }
                }
            }
            else
            {
                deviceChange = false;
            }

            if (!deviceChange)
            {
                // Setting MicrophoneComboBoxIndex sets MicrophoneIndex, which updates this view's
                // capture when Enabled; the main capture stream is then reconfigured with the
                // current camera and the new microphone.
                parent.Dispatcher.Invoke(() =>
                {
                Microphones = microphoneList;
                MicrophoneComboBoxIndex = newMicrophoneComboBoxIndex;

                // Update the main capture stream to use the switched mic.
                DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(CameraIndex == originalCameraIndex ? originalQualityPreset : currentQualityPreset,
                    out var videoQuality, out var captureWidth, out var captureHeight);
                // Native fills this 256-char buffer; when it reports no main stream, only the
                // view's capture is changed.
                char[] streamIdData = new char[256];
                if (LiveRoom_GetMainDeviceCaptureStreamID(streamIdData))
                {
                    string mainStreamId = new string(streamIdData);
                    // Passes the native indexes stored in the list entries, not the combo
                    // positions themselves.
                    LiveRoom_SetStreamDeviceCapture(mainStreamId, Cameras[CameraComboBoxIndex].Index, Microphones[MicrophoneComboBoxIndex].Index,
                        captureWidth, NativeStreamSelectorUtils.MinBitRate, captureHeight, StreamPixelFormat.YUV420P8,
                        DefaultVideoColorCodePoints, videoQuality, StreamAudioChannelLayout.LayoutStereo, true);
                }
                });
            }

            // Reset before the speaker pass because the microphone pass may have left it false.
            deviceChange = true;
            // Compare device sets (this is somewhat computationally expensive). Only do it when the counts match
            if ((speakerList.Count == currentDeviceSpeakerList.Count) && (newSpeakerComboBoxIndex == this.SpeakerComboBoxIndex) && AudioDevicesAreEqual(speakerList[newSpeakerComboBoxIndex], currentSpeaker))
            {
                for (int i = 0; i < speakerList.Count; i++)
                {
                    if (!AudioDevicesAreEqual(speakerList[i], currentDeviceSpeakerList[i]))
                    {
                        deviceChange = false;
                        break;
                    }
                }
            }
            else
            {
                deviceChange = false;
            }

            if (!deviceChange)
            {
                // Speakers are applied to native directly here, unlike the SpeakerComboBoxIndex
                // setter, which only stores the position.
                parent.Dispatcher.Invoke(() =>
                {
                Speakers = speakerList;
                SpeakerComboBoxIndex = newSpeakerComboBoxIndex;

                LiveRoom_SetSpeakerIndex(-1); // set speaker to null prior to updating it.
                LiveRoom_SetSpeakerIndex(Speakers[SpeakerComboBoxIndex].Index);
                });
                }

            // True when the newly chosen entry's name differs from the one selected before, such
            // as a fallback to None or Default; the positions are non-negative here because of the
            // fallbacks above.
            bool newMicInUse = ((newMicrophoneComboBoxIndex >= 0) && (microphoneList[newMicrophoneComboBoxIndex].Name != currentMicrophone.Name));
            bool newSpeakerInUse = ((newSpeakerComboBoxIndex >= 0) && (speakerList[newSpeakerComboBoxIndex].Name != currentSpeaker.Name));
            // For change codes 8 and 9 the event is raised even if nothing moved, in which case
            // both flags in the args are false.
            if ((newMicInUse || newSpeakerInUse) || (change == 8) || (change == 9))
            {
                // Copied once so the null check and the later call use the same delegate.
                var handler = DeviceChanged;
                var args = new AudioDeviceChangeArgs();

                args.MicChanged = newMicInUse;
                args.SpeakerChanged = newSpeakerInUse;

                if (handler != null)
                {
                    // Queued with InvokeAsync, so handlers run after this method returns and after
                    // the synchronous list updates above have finished.
                    parent.Dispatcher.InvokeAsync(() =>
                    {
                        handler(this, args);
                    });
                }
            }
        }

        // End - Audio device change handling.
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the room-wide mic state from native on every get; the setter also persists it and
        /// notifies each derived flag that reads it.
        /// </summary>
        public bool MicEnabled
        {
            get
            {
                bool microphoneEnabled = LiveRoom_VideoRoomGetMicEnabled();
                return microphoneEnabled;
            }
            set
            {
                LiveRoom_VideoRoomSetMicEnabled(value);
                DeviceConfiguration.SaveMicEnabled(value);
                OnPropertyChanged(nameof(MicEnabled));
                OnPropertyChanged(nameof(MicSelectedDisabled));
                OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
                OnPropertyChanged(nameof(DisabledOverlayVisible));
                OnPropertyChanged(nameof(EnableInstructions));
            }
        }

        /// <summary>
        /// The setter turns video on or off for both this view and the room, then persists it; the
        /// getter reads only the room state.
        /// </summary>
        public bool CamEnabled
        {
            get
            {
                bool cameraEnabled = LiveRoom_VideoRoomGetVideoEnabled();
                return cameraEnabled;
            }
            set
            {
                LiveRoom_VideoViewSetVideoEnabled(VideoViewId, value);
                LiveRoom_VideoRoomSetVideoEnabled(value);
                DeviceConfiguration.SaveCameraEnabled(value);
                
                OnPropertyChanged(nameof(CamEnabled));
                OnPropertyChanged(nameof(CamSelectedDisabled));
                OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
                OnPropertyChanged(nameof(DisabledOverlayVisible));
                OnPropertyChanged(nameof(EnableInstructions));
                OnPropertyChanged(nameof(CameraIndex));
                OnPropertyChanged(nameof(NoCameraSelected));
                OnPropertyChanged(nameof(IsCameraPlaceholderVisible));
            }
        }

        /// <summary>
        /// True when a real microphone is chosen but muted; None never counts as disabled.
        /// </summary>
        public bool MicSelectedDisabled => MicrophoneIndex != NoneDeviceIndex && !MicEnabled;

        public bool CamSelectedDisabled => CameraIndex != NoneDeviceIndex && !CamEnabled;

        public bool MicOrCamSelectedDisabled => CamSelectedDisabled || MicSelectedDisabled;

        public bool NoMicSelected => MicrophoneIndex == NoneDeviceIndex;

        public bool NoCameraSelected => CameraIndex == NoneDeviceIndex;

        /// <summary>
        /// Shown when there is no camera, the camera is off or the mic is off; it does not test
        /// NoMicSelected.
        /// </summary>
        public bool DisabledOverlayVisible => NoCameraSelected || CamEnabled == false || MicEnabled == false;

        public bool IsCameraPlaceholderVisible => NoCameraSelected || CamEnabled == false;

        /// <summary>
        /// Example: with both a chosen camera and a chosen mic turned off, this gives "To turn on
        /// your camera or microphone, click the corresponding buttons".
        /// </summary>
        public string EnableInstructions
        {
            get
            {
                string enableText;
                string howToAction;

                if (MicSelectedDisabled && CamSelectedDisabled)
                {
                    enableText = "camera or microphone";
                    howToAction = "corresponding buttons";
                }
                else if (MicSelectedDisabled)
                {
                    enableText = "microphone";
                    howToAction = "microphone button";
                }
                else if (CamSelectedDisabled)
                {
                    enableText = "camera";
                    howToAction = "camera button";
                }
                else
                {
                    // Empty when no chosen device is disabled, which includes the case where
                    // nothing is chosen at all.
                    return string.Empty;
                }

                return $"To turn on your {enableText}, click the {howToAction}";
            }
        }
        
        public DeviceSelectionType GetSelectionType()
        {
            return selectionType;
        }

        public List<AvailableDevice> Cameras
        {
            get { return cameras; }
            set { cameras = value; }
        }

        public int CameraComboBoxIndex
        {
            get { return cameraComboBoxIndex; }
            set
            {
                // Out-of-range values, including the -1 UpdateComboBoxes can pass, select None and
                // store position 0, so the stored position stays a valid one.
                if (value < Cameras.Count && value >= 0)
                {
                    CameraIndex = Cameras[value].Index;
                    cameraComboBoxIndex = value;
                }
                else
                {
                    CameraIndex = NoneDeviceIndex;
                    cameraComboBoxIndex = 0; //Reset the combo box to the default value
                }

                OnPropertyChanged(nameof(CameraComboBoxIndex));
            }
        }

        public int CameraIndex
        {
            get
            {
                // Read live from native for this view's stream, so it reflects native state rather
                // than the last assigned value.
                int cameraIndex = LiveRoom_GetDeviceCaptureCameraIndex(GetStreamID());
                return cameraIndex;
            }
            set
            {
                // Example: with saved camera 0 and saved preset High, setting camera 0 captures at
                // High, while setting camera 1 uses the current preset.
                DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(value == originalCameraIndex ? originalQualityPreset : currentQualityPreset,
                    out var videoQuality, out var captureWidth, out var captureHeight);

                if (Enabled)
                {
                    // Keeps the current microphone and asks for a stereo channel layout.
                    LiveRoom_SetVideoViewDeviceCapture(videoViewId, value, MicrophoneIndex, captureWidth, captureHeight, StreamPixelFormat.YUV420P8,
                        DefaultVideoColorCodePoints, videoQuality, StreamAudioChannelLayout.LayoutStereo);
                }

                OnPropertyChanged(nameof(CameraIndex));
                OnPropertyChanged(nameof(NoCameraSelected));
                OnPropertyChanged(nameof(CamSelectedDisabled));
                OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
                OnPropertyChanged(nameof(EnableInstructions));
            }
        }

        public List<AvailableDevice> Microphones
        {
            get { return microphones; }
            private set {
                microphones = value;
                OnPropertyChanged(nameof(Microphones));
            }
        }

        public int MicrophoneComboBoxIndex
        {
            get { return microphoneComboBoxIndex; }
            set
            {
                // Unlike the camera setter, the raw value is stored even when out of range, while
                // the microphone itself falls back to None.
                if (value < Microphones.Count && value >= 0)
                {
                    MicrophoneIndex = Microphones[value].Index;
                }
                else
                {
                    MicrophoneIndex = NoneDeviceIndex;
                }

                microphoneComboBoxIndex = value;
                OnPropertyChanged(nameof(MicrophoneComboBoxIndex));
            }
        }

        public int MicrophoneIndex
        {
            get => LiveRoom_GetDeviceCaptureMicIndex(GetStreamID());
            set
            {
                // The preset choice compares the current camera, not the new microphone, against
                // the saved camera.
                DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(CameraIndex == originalCameraIndex ? originalQualityPreset : currentQualityPreset, 
                    out var videoQuality, out var captureWidth, out var captureHeight);

                if (Enabled)
                {
                    // Passes a mono channel layout, whereas the camera and preset setters pass
                    // stereo.
                    LiveRoom_SetVideoViewDeviceCapture(videoViewId, CameraIndex, value, captureWidth, captureHeight, StreamPixelFormat.YUV420P8,
                        DefaultVideoColorCodePoints, videoQuality, StreamAudioChannelLayout.LayoutMono);
                }

                OnPropertyChanged(nameof(MicrophoneIndex));
                OnPropertyChanged(nameof(MicSelectedDisabled));
                OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
                OnPropertyChanged(nameof(EnableInstructions));
            }
        }

        public List<AvailableDevice> Speakers
        {
            get { return speakers; }
            private set {
                speakers = value;
                OnPropertyChanged(nameof(Speakers));
            }
        }

        public int SpeakerComboBoxIndex
        {
            get { return speakerComboBoxIndex; }
            set
            {
                speakerComboBoxIndex = value;                
                OnPropertyChanged(nameof(SpeakerComboBoxIndex));
            }
        }

        /// <summary>
        /// Resolves the stored speaker position to a native index, or None's index when the
        /// position is out of range; SavePreferences uses it to apply the chosen speaker.
        /// </summary>
        public int GetCurrentComboBoxSpeaker()
        {
            if (SpeakerComboBoxIndex < Speakers.Count && SpeakerComboBoxIndex >= 0)
            {
                return Speakers[SpeakerComboBoxIndex].Index;
            }

            return NoneDeviceIndex;
        }

        public int SpeakerIndex
        {
            get
            {
                // Reads the room-wide current speaker from native; it is not keyed by this view's
                // stream.
                int speakerIndex = LiveRoom_GetCurrentSpeakerIndex();
                return speakerIndex;
            }
            set
            {
                // Applied to native unconditionally, unlike the camera and mic, which wait for
                // Enabled.
                LiveRoom_SetSpeakerIndex(value);
                OnPropertyChanged(nameof(SpeakerIndex));
            }
        }

        public int VideoViewId
        {
            get { return videoViewId; }
            set
            {
                // Every change refreshes the bindings and combo positions, since the device
                // getters are keyed by this ID through GetStreamID.
                videoViewId = value;
                Refresh();
            }
        }

        public ObservableCollection<string> PushToTalkKeys { get; private set; }

        // Maps to the 0th index of Keys
        public int PushToTalkKeyComboIndex
        {
            // Gives -1 when the current name is not in the list, which a WPF ComboBox shows as no
            // selection.
            get { return PushToTalkKeys.IndexOf(PushToTalkKeyName); }
            set
            {
                // Out-of-range values are ignored and the current name is kept.
                if (value < PushToTalkKeys.Count && value >= 0)
                {
                    PushToTalkKeyName = PushToTalkKeys[value];
                }
            }
        }

        public string PushToTalkKeyName
        {
            get { return pushToTalkKeyName; }
            set {
                pushToTalkKeyName = value;
                OnPropertyChanged(nameof(PushToTalkKeyName));
                OnPropertyChanged(nameof(PushToTalkKeyComboIndex));
            }
        }

        public ObservableCollection<string> Modes { get; private set; }

        /// <summary>
        /// Raises changes for the native-backed properties so bindings re-read them, then
        /// UpdateComboBoxes realigns the positions, which writes the same camera and microphone
        /// back through their setters.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(CameraIndex));
            OnPropertyChanged(nameof(MicrophoneIndex));
            OnPropertyChanged(nameof(SpeakerIndex));
            OnPropertyChanged(nameof(MicEnabled));
            OnPropertyChanged(nameof(MicSelectedDisabled));
            OnPropertyChanged(nameof(CamEnabled));
            OnPropertyChanged(nameof(CamSelectedDisabled));
            OnPropertyChanged(nameof(EnableInstructions));
            OnPropertyChanged(nameof(CurrentQualityPreset));
            OnPropertyChanged(nameof(NoCameraSelected));
            OnPropertyChanged(nameof(NoMicSelected));
            OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
            OnPropertyChanged(nameof(DisabledOverlayVisible));
            OnPropertyChanged(nameof(IsCameraPlaceholderVisible));

            UpdateComboBoxes();
        }

        /// <summary>
        /// CameraIndex is set first, so the MicrophoneIndex setter already sees the saved camera
        /// and picks the saved preset; the preset assignment then reconfigures capture once more
        /// when Enabled.
        /// </summary>
        public void Reset()
        {
            CameraIndex = originalCameraIndex;
            MicrophoneIndex = originalMicrophoneIndex;
            SpeakerIndex = originalSpeakerIndex;
            CurrentQualityPreset = originalQualityPreset;
        }

        /// <summary>
        /// Applies the speaker chosen in the combo box first, since the name lookup below reads the
        /// native SpeakerIndex. Devices are saved by name, not index, and the originals are then
        /// replaced so later Reset calls and preset choices use these selections.
        /// </summary>
        public void SavePreferences()
        {
            SpeakerIndex = GetCurrentComboBoxSpeaker();

            // Each lookup matches the native index against an entry in the current list to get the
            // name to save.
            var selectedCamera = cameras.Find(camera => camera.Index == CameraIndex).Name;
            var selectedMic = microphones.Find(mic => mic.Index == MicrophoneIndex).Name;
            var selectedSpeaker = speakers.Find(speaker => speaker.Index == SpeakerIndex).Name;
            DeviceConfiguration.Save(selectedCamera, selectedMic, selectedSpeaker, CurrentQualityPreset, PushToTalkKeyName);
            originalCameraIndex = CameraIndex;
            originalMicrophoneIndex = MicrophoneIndex;
            originalSpeakerIndex = SpeakerIndex;
            originalQualityPreset = CurrentQualityPreset;
            
            UpdateProperties();
        }
        
        public void UpdateProperties()
        {
            // Queued with BeginInvoke, so this method returns at once and the notifications fire
            // later on the dispatcher's thread.
            parent.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnPropertyChanged(nameof(NoCameraSelected));
                OnPropertyChanged(nameof(CamSelectedDisabled));
                OnPropertyChanged(nameof(NoMicSelected));
                OnPropertyChanged(nameof(MicOrCamSelectedDisabled));
                OnPropertyChanged(nameof(EnableInstructions));
                OnPropertyChanged(nameof(DisabledOverlayVisible));
                OnPropertyChanged(nameof(IsCameraPlaceholderVisible));
            }));
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Calls the native iterator with indexes 0, 1, 2 and so on until it returns -1, reusing
        /// one 256-char buffer. Split('\0')[0] keeps the text up to the first null, so a shorter
        /// name is not followed by leftover characters from a longer earlier one.
        /// </summary>
        private List<AvailableDevice > BuildCollection(Func<int, char[], int> iterator)
        {
            List<AvailableDevice> deviceCollection = new List<AvailableDevice>();

            char[] deviceData = new char[256];

            int index = 0;
            while (iterator(index, deviceData) != -1)
            {
                // Remove excess null characters sent back from the native component.
                var deviceDataString = new string(deviceData).Split('\0')[0]; 
                // The loop counter doubles as the native index of the entry.
                deviceCollection.Add(new AvailableDevice(index, deviceDataString, GUID: ""));
                index++;
            }

            return deviceCollection;
        }

        // Iterator for special microphone functions
        private List<AvailableDevice> BuildAudioDeviceCollection(Func<int, char[], char[], int> iterator, List<int> ignoreList = null)
        {
            List<AvailableDevice> deviceCollection = new List<AvailableDevice>();
            char[] deviceData = new char[256];
            char[] GUID = new char[256];
            int index = 0;
            // Indexes in ignoreList are skipped but still counted, so entries keep their native
            // index. Example: three devices with ignoreList {1} give entries with indexes 0 and 2.
            while (iterator(index, deviceData, GUID) != -1)
            {
                if (ignoreList == null || !ignoreList.Contains(index))
                {
                    // Remove excess null characters sent back from the native component.
                    var deviceDataString = new string(deviceData).Split('\0')[0];
                    deviceCollection.Add(new AvailableDevice(index, deviceDataString, GUID: new string(GUID).Split('\0')[0]));
                }
                index++;
            }

            return deviceCollection;
        }

        /// <summary>
        /// None comes first, then each native capture device with its own index; microphones get no
        /// Default or Communications entries.
        /// </summary>
        private List<AvailableDevice> BuildMicrophoneCollection()
        {
            IntPtr captureDeviceSession = LiveRoom_GetAudioDeviceCaptureList();
            List<DeviceCaptureDeviceDto> deviceList = InteropHelpers.ConvertDeviceList(captureDeviceSession);
            
            List<AvailableDevice> newMicrophoneList = new List<AvailableDevice>();
            // Append Fake microphone options.
            newMicrophoneList.Add(new AvailableDevice(NoneDeviceIndex, "None", ""));

            foreach (DeviceCaptureDeviceDto captureDevice in deviceList)
            {
                newMicrophoneList.Add(new AvailableDevice(captureDevice.index, captureDevice.name, ""));
            }

            return newMicrophoneList;
        }

        /// <summary>
        /// Each Insert(0, ...) puts its entry in front, so inserting Communications, then Default,
        /// then None yields [None, Default, Communications, speakers...]. Example: speakers A and B
        /// with both specials give positions 0 to 4 holding indexes -1, -2, -3, 0, 1; without a
        /// default speaker, Communications sits at position 1.
        /// </summary>
        private List<AvailableDevice> BuildSpeakerCollection()
        {
            // Build base speaker with NONE option.
            List<AvailableDevice> newSpeakerList = BuildAudioDeviceCollection(LiveRoom_GetSpeakerWithGUID);
            char[] deviceData = new char[256];
            char[] GUID = new char[256];
            var result = LiveRoom_GetDefaultCommunicationsSpeaker(deviceData, GUID);
            if (result != -1) { 
                // Remove excess null characters sent back from the native component.
                var deviceDataString = new string(deviceData).TrimEnd('\0');
                newSpeakerList.Insert(0, new AvailableDevice(CommunicationsDeviceIndex, "Communications: " + deviceDataString, GUID: new string(GUID).TrimEnd('\0')));
            }

            // The buffers are reused from the communications call; Split('\0')[0] drops any
            // leftover characters after the new name.
            result = LiveRoom_GetDefaultSpeaker(deviceData, GUID);
            if (result != -1)
            {
                // Remove excess null characters sent back from the native component.
                var deviceDataString = new string(deviceData).Split('\0')[0];
                newSpeakerList.Insert(0, new AvailableDevice(DefaultDeviceIndex, "Default: " + deviceDataString, GUID: new string(GUID).Split('\0')[0]));
            }
            newSpeakerList.Insert(0, new AvailableDevice(NoneDeviceIndex, "None", ""));
            
            return newSpeakerList;
        }

        /// <summary>
        /// Returns the empty string when the fetcher reports -1 for the index, otherwise the text
        /// with trailing nulls removed.
        /// </summary>
        private string FetchString(int index, Func<int, char[], int> fetcher)
        {
            char[] namecharArray = new char[256];
            if (fetcher(index, namecharArray) == -1)
            {
                return string.Empty;
            }
            // Remove excess null characters sent back from the native component.
            var deviceDataString = new string(namecharArray).TrimEnd('\0');
            return deviceDataString;
        }

        /// <summary>
        /// The two special indexes map to fixed strings without a native call; any other index is
        /// passed to the fetcher and its GUID buffer is returned, or the empty string when the
        /// fetcher gives -1.
        /// </summary>
        private string FetchAudioDeviceID(int index, Func<int, char[], char[], int> fetcher)
        {
            // Special mapping configuration.
            if (index == DefaultDeviceIndex)
            {
                return "eConsole";
            } else if (index == CommunicationsDeviceIndex) {
                return "eCommunications";
            }
            
            char[] deviceData = new char[256];
            char[] GUID = new char[256];
            if (fetcher(index, deviceData, GUID) == -1)
            {
                return string.Empty;
            }
            
            // Remove excess null characters sent back from the native component.
            var deviceDataString = new string(GUID).TrimEnd('\0');
            return deviceDataString;
        }

        /// <summary>
        /// Compares index and name only; the GUID is ignored, so a renamed or reindexed device
        /// counts as different.
        /// </summary>
        private bool AudioDevicesAreEqual(AvailableDevice device1, AvailableDevice device2)
        {
            return device1.Index == device2.Index && device1.Name == device2.Name;
        }

        /// <summary>
        /// Stored and notified only; nothing here sends it to native.
        /// </summary>
        public double MicVolume {
            get => micVolume;
            set
            {
                micVolume = value;
                OnPropertyChanged(nameof(MicVolume));
            }
        }

        /// <summary>
        /// The field is assigned before the preset is chosen, so the new preset is used when the
        /// camera differs from the saved one, and the saved preset when it matches.
        /// </summary>
        public DeviceQualityPreset.QualityPreset CurrentQualityPreset { 
            get => currentQualityPreset;
            set
            {
                currentQualityPreset = value;

                DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(CameraIndex == originalCameraIndex ? originalQualityPreset : currentQualityPreset,
                    out var videoQuality, out var captureWidth, out var captureHeight);

                if (Enabled)
                {
                    LiveRoom_SetVideoViewDeviceCapture(videoViewId, CameraIndex, MicrophoneIndex, captureWidth, captureHeight, StreamPixelFormat.YUV420P8,
                        DefaultVideoColorCodePoints, videoQuality, StreamAudioChannelLayout.LayoutStereo);
                }

                OnPropertyChanged(nameof(CurrentQualityPreset));
            }
        }

        /// <summary>
        /// Fetched from native on every access rather than cached.
        /// </summary>
        public VideoColorCodePoints DefaultVideoColorCodePoints => LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886);

        /// <summary>
        /// Each of these three flags compares CurrentQualityPreset against one preset, so at most
        /// one of them is true.
        /// </summary>
        public bool QualityPresetIsHigh
        {
            get { return CurrentQualityPreset == DeviceQualityPreset.QualityPreset.High; }
        }

        public bool QualityPresetIsMedium
        {
            get { return CurrentQualityPreset == DeviceQualityPreset.QualityPreset.Medium; }
        }

        public bool QualityPresetIsLow
        {
            get { return CurrentQualityPreset == DeviceQualityPreset.QualityPreset.Low; }
        }
    }
}
