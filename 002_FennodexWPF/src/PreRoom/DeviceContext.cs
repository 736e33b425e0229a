/*
 * Binds the pre-room device settings to WPF. It lists cameras, microphones and speakers from the
 * native WebRTC layer, maps combo box positions to native device indices, and saves the chosen
 * devices, quality preset and push-to-talk key. The device, enable and quality properties hold no
 * state of their own: their getters query the native layer, and their setters write to it and then
 * raise PropertyChanged for every flag derived from them. WebRTC_Init must succeed before anything
 * else in the constructor runs. Audio hot-plug notifications enter through OnAudioDeviceChange,
 * which rebuilds the lists, carries the selection over by Guid or role, saves, and raises
 * DeviceChanged on the parent's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using System.Windows.Threading;

namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// Property names are passed to OnPropertyChanged as strings, so renaming a property also means
    /// renaming it in every OnPropertyChanged call that mentions it.
    /// </summary>
    public class DeviceContext : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the Dispatcher used by OnAudioDeviceChange and UpdateProperties to reach
        /// UI-bound state and to raise events on the UI thread.
        /// </summary>
        private DispatcherObject parent;

        public DeviceContext(int viewId, DispatcherObject parent) {
            this.parent = parent;

            // Any status other than Success aborts construction with an exception, so no
            // enumeration below runs against an uninitialised native layer.
            int ret = Fennodex.UI.NativeMethods.WebRTC.WebRTC_Init();
            if(ret != (int)WebRTCStatus.eWebRTC_Status_Success)    {
                throw new InvalidOperationException("Hardware initialization failed.");
            }

            // Mode names come from the values of the converter's ModeNames dictionary, in that
            // dictionary's enumeration order.
            Modes = new ObservableCollection<string>(RoomModeToStringConverter.ModeNames.Values);

            // The capture id used by the native stream is left out of the camera list, but
            // BuildCollection still counts past it, so the other entries keep their native
            // indices. Example: capture ids 0, 1 and 2 with the native stream on 1 give entries 0
            // and 2, and after the None row is inserted the list is None(-1), 0, 2.
            List<int> ignoreList = new List<int>() { WebRTC.WebRTC_GetNativeStreamVideoCaptureId() };
            Cameras = BuildCollection(WebRTC.WebRTC_GetVideoCapture, ignoreList);
            Cameras.Insert(0, new AvailableDevice(NoneDeviceIndex, "None"));

            // We're defaulting to the implementation that gets named audio devices and 
            // prepends communications and default entries IF they exist.
            Microphones = BuildMicrophoneCollection();
            Speakers = BuildSpeakerCollection();
            // Fixed key names. PushToTalkKeyComboIndex finds the saved name in this list, so a
            // saved name that is not listed here reads as position -1.
            PushToTalkKeys = new ObservableCollection<string>() { "None", "Control", "Shift", "Space" };

            // Assigning through the property calls Refresh, which raises change notifications for
            // the derived flags.
            VideoViewId = viewId;

            // Records the native selection before UpdateComboBoxes runs. Its setters can change
            // that selection, for example to None when the current device has no row, so Reset
            // returns to the state found at construction.
            SetupOriginalIndexes();
            UpdateComboBoxes();

            // Of the loaded configuration, only the push-to-talk key is used in this constructor.
            var deviceConfig = Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.Load();
            PushToTalkKeyName = deviceConfig.PushToTalkKey;
        }

        /// <summary>
        /// Snapshots the current native camera, microphone, speaker and quality preset, which Reset
        /// later writes back.
        /// </summary>
        public void SetupOriginalIndexes()    {
            originalCameraIndex = CameraIndex;
            originalMicrophoneIndex = MicrophoneIndex;
            originalSpeakerIndex = SpeakerIndex;
            originalQualityPreset = CurrentQualityPreset;
        }

        /// <summary>
        /// Aligns each combo box position with the native selection by searching the lists for the
        /// native index. The assignments go through the setters, so they also write the found
        /// device back to the native layer. A camera with no row gives FindIndex -1, which the
        /// CameraComboBoxIndex setter turns into None at position 0. A microphone or speaker with
        /// no row is sent to position 0, which is the None row in both audio lists.
        /// </summary>
        public void UpdateComboBoxes()    {
            CameraComboBoxIndex = Cameras.FindIndex(c =>
                c.Index == CameraIndex);

            // Example: with both role rows present, the microphone list is None, Default,
            // Communications, device 0, device 1, so a native microphone index of 1 is found at
            // position 4.
            int newMicrophoneComboBoxIndex = Microphones.FindIndex(c =>
                c.Index == MicrophoneIndex);

            int newSpeakerComboBoxIndex = Speakers.FindIndex(c =>
                c.Index == SpeakerIndex);

            if (newMicrophoneComboBoxIndex < 0) {
                MicrophoneComboBoxIndex = 0;
            } else {
                MicrophoneComboBoxIndex = newMicrophoneComboBoxIndex;
            }

            if (newSpeakerComboBoxIndex < 0) {
                SpeakerComboBoxIndex = 0;
            } else {
                SpeakerComboBoxIndex = newSpeakerComboBoxIndex;
            }
        }

        /// <summary>
        /// Raised on the dispatcher after an audio change when the selected microphone or speaker
        /// Guid changed, or when a device was added or removed.
        /// </summary>
        public event EventHandler<AudioDeviceChangeArgs> DeviceChanged;
        /// <summary>
        /// Handles a native audio change notification, passed as a WebRTCAudioDeviceChange value.
        /// The new lists are built on the calling thread, and the current lists and positions are
        /// read through the dispatcher, so this method can run on a thread other than the UI
        /// thread.
        /// </summary>
        public void OnAudioDeviceChange(int change) {
            var newMicrophones = BuildMicrophoneCollection();
            var newSpeakers = BuildSpeakerCollection();
            var oldMicrophones = parent.Dispatcher.Invoke(() => Microphones);
            var oldSpeakers = parent.Dispatcher.Invoke(() => Speakers);

            var oldMicrophoneComboBoxIndex = parent.Dispatcher.Invoke(() => MicrophoneComboBoxIndex);
            var oldSpeakerComboBoxIndex = parent.Dispatcher.Invoke(() => SpeakerComboBoxIndex);

            // Sanity check.
            if(oldMicrophoneComboBoxIndex < 0 || oldMicrophoneComboBoxIndex >= oldMicrophones.Count ||
                oldSpeakerComboBoxIndex < 0 || oldSpeakerComboBoxIndex >= oldSpeakers.Count) {
                // An out-of-range position leaves no current device to carry over, so the change
                // is ignored: no list is swapped, nothing is saved and DeviceChanged is not
                // raised.
                return;
            }
            
            // The selected entries are taken from the old lists so their Guid and role index can
            // be looked up in the rebuilt lists.
            AvailableDevice currentMicrophone = oldMicrophones[oldMicrophoneComboBoxIndex];
            AvailableDevice currentSpeaker = oldSpeakers[oldSpeakerComboBoxIndex];

            // A concrete device is matched by Guid. The Default and Communications rows are
            // skipped because they may carry the same Guid as the device behind them. A device
            // whose Guid no longer appears yields -1.
            int newMicrophoneComboBoxIndex = 
                newMicrophones.FindIndex(c => c.Guid == currentMicrophone.Guid 
                    && c.Index != CommunicationsDeviceIndex && c.Index != DefaultDeviceIndex);
            int newSpeakerComboBoxIndex = 
                newSpeakers.FindIndex(c => c.Guid == currentSpeaker.Guid 
                    && c.Index != CommunicationsDeviceIndex && c.Index != DefaultDeviceIndex);

            // When the user picked a role row, the selection follows the role rather than the
            // device behind it, so it stays on Default or Communications even after the system
            // moves that role. If the role row is gone, the result is -1.
            if (currentMicrophone.Index == DefaultDeviceIndex || currentMicrophone.Index == CommunicationsDeviceIndex)  {
                newMicrophoneComboBoxIndex =
                    newMicrophones.FindIndex(c => c.Index == currentMicrophone.Index);
            }

            if (currentSpeaker.Index == DefaultDeviceIndex || currentSpeaker.Index == CommunicationsDeviceIndex) {
                newSpeakerComboBoxIndex =
                    newSpeakers.FindIndex(c => c.Index == currentSpeaker.Index);
            }

            // A lost microphone falls back to position 0, the None row.
            if (newMicrophoneComboBoxIndex < 0) {
                newMicrophoneComboBoxIndex = 0;
            }

            // A lost speaker falls back to the Default row when one exists, and to None only
            // otherwise. Example: the selected headset is unplugged and its Guid is not found;
            // Default sits at position 1, so the speaker becomes position 1.
            if (newSpeakerComboBoxIndex < 0) {
                newSpeakerComboBoxIndex = newSpeakers.FindIndex(c => c.Index == DefaultDeviceIndex);
                if (newSpeakerComboBoxIndex < 0) {
                    newSpeakerComboBoxIndex = 0;
                }
            }

            // The old list is kept only when the count, the selected position, the selected entry
            // and every entry in order match by index, Guid and name. Any difference replaces the
            // whole list.
            bool microphonesAreEqual = true;
            if (newMicrophones.Count == oldMicrophones.Count && newMicrophoneComboBoxIndex == MicrophoneComboBoxIndex &&
                AudioDevicesAreEqual(newMicrophones[newMicrophoneComboBoxIndex], currentMicrophone)) {
                for (int i = 0; i < newMicrophones.Count; ++i) {
                    if (!AudioDevicesAreEqual(newMicrophones[i], oldMicrophones[i])) {
                        microphonesAreEqual = false;
                        break;
                    }
                }
            } else {
                microphonesAreEqual = false;
            }

            if(!microphonesAreEqual) {
                // Both assignments run on the dispatcher because the list and the position are
                // bound to the UI. The position setter also selects the device in the native
                // layer.
                parent.Dispatcher.Invoke(() => {
                    Microphones = newMicrophones; /* Update the combobox backend before we set the index */
                    MicrophoneComboBoxIndex = newMicrophoneComboBoxIndex;
                });
            }

            // Uses the same comparison as the microphone list.
            bool speakersAreEqual = true;
            if (newSpeakers.Count == oldSpeakers.Count && newSpeakerComboBoxIndex == SpeakerComboBoxIndex && 
                AudioDevicesAreEqual(newSpeakers[newSpeakerComboBoxIndex], currentSpeaker)) {
                for (int j = 0; j < newSpeakers.Count; ++j) {
                    if (!AudioDevicesAreEqual(newSpeakers[j], oldSpeakers[j])) {
                        speakersAreEqual = false;
                        break;
                    }
                }
            } else {
                speakersAreEqual = false;
            }

            if(!speakersAreEqual) {
                parent.Dispatcher.Invoke(() => {
                    Speakers = newSpeakers; /* Update the combobox backend before we set the index */
                    SpeakerComboBoxIndex = newSpeakerComboBoxIndex;
                });
            }

            // Saves the selection that results from the change, even when neither list was
            // replaced, and makes it the new Reset point.
            SavePreferences();

            // A change is judged by Guid alone. Falling back to None, whose Guid is empty, counts
            // as a change for any device that had a non-empty Guid.
            bool microphoneChanged = newMicrophoneComboBoxIndex >= 0 && newMicrophones[newMicrophoneComboBoxIndex].Guid != currentMicrophone.Guid;
            bool speakerChanged = newSpeakerComboBoxIndex >= 0 && newSpeakers[newSpeakerComboBoxIndex].Guid != currentSpeaker.Guid;

            // Added or removed devices raise the event even when the selection stayed the same.
            // The handler is copied first and called through InvokeAsync, so this method does not
            // wait for it.
            if(microphoneChanged || speakerChanged || change == (int)WebRTCAudioDeviceChange.eWebRTC_AudioDevice_DeviceAdded
                || change == (int)WebRTCAudioDeviceChange.eWebRTC_AudioDevice_DeviceRemoved) {
                var deviceChangedHandler = DeviceChanged;
                AudioDeviceChangeArgs args = new AudioDeviceChangeArgs() { MicChanged = microphoneChanged, SpeakerChanged = speakerChanged };
                if(deviceChangedHandler != null)    {
                    parent.Dispatcher.InvokeAsync(() => deviceChangedHandler(this, args));
                }
            }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Enable/Disable

        /// <summary>
        /// The getter also switches the input level meter on or off to match, so reading this
        /// property has a native side effect.
        /// </summary>
        public bool MicEnabled {
            get {
                bool enabled = LiveRoomInterface.LiveRoom_VideoRoomGetMicEnabled();
                LiveRoomInterface.LiveRoom_AudioInputLevelMeter_SetEnabled(enabled);
                return enabled;
            }
            set {
                // Applies the state to the room and to the level meter, saves it, and then
                // notifies every property derived from it.
                LiveRoomInterface.LiveRoom_VideoRoomSetMicEnabled(value);
                LiveRoomInterface.LiveRoom_AudioInputLevelMeter_SetEnabled(value);
                Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.SaveMicEnabled(value);

                OnPropertyChanged("MicEnabled");
                OnPropertyChanged("MicSelectedDisabled");
                OnPropertyChanged("MicOrCamSelectedDisabled");
                OnPropertyChanged("DisabledOverlayVisible");
                OnPropertyChanged("EnableInstructions");
            }
        }

        public bool CamEnabled {
            get {
                return LiveRoomInterface.LiveRoom_VideoRoomGetVideoEnabled();
            }
            set {
                // The local view is addressed by VideoViewId, and the room-wide video state is set
                // separately.
                LiveRoomInterface.LiveRoom_VideoViewSetVideoEnabled(VideoViewId, value);
                LiveRoomInterface.LiveRoom_VideoRoomSetVideoEnabled(value);
                Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.SaveCameraEnabled(value);

                OnPropertyChanged("CamEnabled");
                OnPropertyChanged("CamSelectedDisabled");
                OnPropertyChanged("MicOrCamSelectedDisabled");
                OnPropertyChanged("DisabledOverlayVisible");
                OnPropertyChanged("EnableInstructions");
                OnPropertyChanged("IsCameraPlaceholderVisible");
            }
        }

        /// <summary>
        /// True when a real microphone is chosen but switched off. Choosing None never counts as
        /// disabled.
        /// </summary>
        public bool MicSelectedDisabled {
            get {
                return MicrophoneIndex != NoneDeviceIndex && !MicEnabled;
            }
        }

        public bool CamSelectedDisabled {
            get {
                return CameraIndex != NoneDeviceIndex && !CamEnabled;
            }
        }

        public bool MicOrCamSelectedDisabled {
            get {
                return CamSelectedDisabled || MicSelectedDisabled;
            }
        }

        public bool NoMicSelected {
            get {
                return MicrophoneIndex == NoneDeviceIndex;
            }
        }

        public bool NoCameraSelected {
            get {
                return CameraIndex == NoneDeviceIndex;
            }
        }

        /// <summary>
        /// True when no camera is chosen, the camera is off, or the microphone is off. A None
        /// microphone with the camera on does not make the overlay visible.
        /// </summary>
        public bool DisabledOverlayVisible {
            get {
                return NoCameraSelected || !CamEnabled || !MicEnabled;
            }
        }

        public bool IsCameraPlaceholderVisible {
            get {
                return NoCameraSelected || (!CamEnabled);
            }
        }

        /// <summary>
        /// Builds the hint from the two SelectedDisabled flags. Example: only the camera disabled
        /// gives "To turn on your camera, click the camera button"; neither disabled gives an empty
        /// string.
        /// </summary>
        public string EnableInstructions {
            get {
                string target, tutorial;
                if (MicSelectedDisabled && CamSelectedDisabled) {
                    target = "camera or microphone";
                    tutorial = "corresponding buttons";
                } else if (MicSelectedDisabled) {
                    target = "microphone";
                    tutorial = "microphone button";
                } else if (CamSelectedDisabled) {
                    target = "camera";
                    tutorial = "camera button";
                } else {
                    return String.Empty;
                }

                return string.Format("To turn on your {0}, click the {1}", target, tutorial);
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Row index of the None entry in every device list, and the value sent to the native layer
        /// to select no device.
        /// </summary>
        private const int NoneDeviceIndex = -1;
        /// <summary>
        /// Native selection recorded by SetupOriginalIndexes or SavePreferences and written back by
        /// Reset.
        /// </summary>
        private int originalCameraIndex;

        public List<AvailableDevice> Cameras { get; set; }

        int cameraComboBoxIndex = 0;
        /// <summary>
        /// This is a position in Cameras, not a native index. An out-of-range value, including -1,
        /// selects None and stores 0, the position of the None row.
        /// </summary>
        public int CameraComboBoxIndex {
            get {
                return cameraComboBoxIndex;
            }
            set {
                if (value < Cameras.Count && value >= 0) {
                    CameraIndex = Cameras[value].Index;
                    cameraComboBoxIndex = value;
                } else {
                    CameraIndex = NoneDeviceIndex;
                    cameraComboBoxIndex = 0;
                }

                OnPropertyChanged("CameraComboBoxIndex");
            }
        }

        /// <summary>
        /// Reads and writes the native capture selection directly; the setter notifies every
        /// camera-derived flag.
        /// </summary>
        public int CameraIndex {
            get {
                int index = WebRTC.WebRTC_GetVideoCaptureIndex();
                return index;
            }
            set {
                WebRTC.WebRTC_SetVideoCapture(value);
                OnPropertyChanged("CameraIndex");
                OnPropertyChanged("NoCameraSelected");
                OnPropertyChanged("CamSelectedDisabled");
                OnPropertyChanged("MicOrCamSelectedDisabled");
                OnPropertyChanged("EnableInstructions");
                OnPropertyChanged("DisabledOverlayVisible");
                OnPropertyChanged("IsCameraPlaceholderVisible");
            }
        }

        #endregion

        #region Microphone

        /// <summary>
        /// Indices of the Default and Communications role rows. They are negative, so they never
        /// collide with enumerated indices, which start at 0.
        /// </summary>
        private const int DefaultDeviceIndex = -2;
        private const int CommunicationsDeviceIndex = -3;

        private int originalMicrophoneIndex;

        List<AvailableDevice> microphones;
        /// <summary>
        /// The private setter means lists are replaced only by the constructor and
        /// OnAudioDeviceChange. The notification lets bound combo boxes pick up the new items.
        /// </summary>
        public List<AvailableDevice> Microphones {
            get {
                return microphones;
            }
            private set {
                microphones = value;
                OnPropertyChanged("Microphones");
            }
        }

        int microphoneComboBoxIndex = 0;
        /// <summary>
        /// Unlike CameraComboBoxIndex, an out-of-range value is stored as given, while the native
        /// layer receives None.
        /// </summary>
        public int MicrophoneComboBoxIndex {
            get {
                return microphoneComboBoxIndex;
            }
            set {
                if (value < Microphones.Count && value >= 0) {
                    MicrophoneIndex = Microphones[value].Index;
                } else {
                    MicrophoneIndex = NoneDeviceIndex;
                }

                microphoneComboBoxIndex = value;
                OnPropertyChanged("MicrophoneComboBoxIndex");
            }
        }

        public int MicrophoneIndex {
            get {
                int index = WebRTC.WebRTC_GetMicIndex();
                return index;
            }
            set {
                // The level meter is pointed at the index the native layer reports as actually in
                // use after the request. That index can differ from the requested value, so the
                // meter follows the device really selected.
                int actualIndex = WebRTC.WebRTC_SetMic(value);
                WebRTC.WebRTC_GetActualMicIndex(out value);
                LiveRoomInterface.LiveRoom_AudioInputLevelMeter_ChangeSource(value);

                OnPropertyChanged("MicrophoneIndex");
                OnPropertyChanged("MicSelectedDisabled");
                OnPropertyChanged("MicOrCamSelectedDisabled");
                OnPropertyChanged("EnableInstructions");
            }
        }

        #endregion

        #region Speaker

        private int originalSpeakerIndex;

        List<AvailableDevice> speakers;
        public List<AvailableDevice> Speakers {
            get {
                return speakers;
            }
            private set {
                speakers = value;
                OnPropertyChanged("Speakers");
            }
        }

        int speakerComboBoxIndex = 0;
        /// <summary>
        /// Uses the same mapping as MicrophoneComboBoxIndex: out-of-range values are stored as
        /// given and select None in the native layer.
        /// </summary>
        public int SpeakerComboBoxIndex {
            get {
                return speakerComboBoxIndex;
            }
            set {
                if (value < Speakers.Count && value >= 0) {
                    SpeakerIndex = Speakers[value].Index;
                } else {
                    SpeakerIndex = NoneDeviceIndex;
                }

                speakerComboBoxIndex = value;
                OnPropertyChanged("SpeakerComboBoxIndex");
            }
        }

        /// <summary>
        /// Unlike MicrophoneIndex, the setter raises only its own notification.
        /// </summary>
        public int SpeakerIndex {
            get {
                int index = WebRTC.WebRTC_GetSpeakerIndex();
                return index;
            }
            set {
                WebRTC.WebRTC_SetSpeaker(value);

                OnPropertyChanged("SpeakerIndex");
            }
        }

        #endregion

        private int videoViewId;
        /// <summary>
        /// Setting the id calls Refresh, so bindings re-read every derived flag.
        /// </summary>
        public int VideoViewId {
            get { return videoViewId; }
            set {
                videoViewId = value;
                Refresh();
            }
        }

        public ObservableCollection<string> PushToTalkKeys { get; private set; }
        /// <summary>
        /// Maps between a list position and PushToTalkKeyName. Out-of-range writes are ignored, and
        /// a name missing from PushToTalkKeys reads as -1.
        /// </summary>
        public int PushToTalkKeyComboIndex {
            get {
                return PushToTalkKeys.IndexOf(PushToTalkKeyName);
            }
            set {
                if (value < PushToTalkKeys.Count && value >= 0) {
                    PushToTalkKeyName = PushToTalkKeys[value];
                }
            }
        }

        string pushToTalkKeyName;
        /// <summary>
        /// Raises both the name and the combo position, because the position is derived from the
        /// name.
        /// </summary>
        public string PushToTalkKeyName {
            get {
                return pushToTalkKeyName;
            }
            set {
                pushToTalkKeyName = value;
                OnPropertyChanged("PushToTalkKeyName");
                OnPropertyChanged("PushToTalkKeyComboIndex");
            }
        }

        public ObservableCollection<string> Modes { get; private set; }

        #region Convenience functions

        /// <summary>
        /// Raises notifications on the calling thread for the enable flags, the selection flags and
        /// the quality preset. UpdateProperties posts a selection-derived subset through the
        /// dispatcher instead.
        /// </summary>
        public void Refresh() {
            OnPropertyChanged("MicEnabled");
            OnPropertyChanged("MicSelectedDisabled");
            OnPropertyChanged("CamEnabled");
            OnPropertyChanged("CamSelectedDisabled");
            OnPropertyChanged("EnableInstructions");
            OnPropertyChanged("CurrentQualityPreset");
            OnPropertyChanged("NoCameraSelected");
            OnPropertyChanged("NoMicSelected");
            OnPropertyChanged("MicOrCamSelectedDisabled");
            OnPropertyChanged("DisabledOverlayVisible");
            OnPropertyChanged("IsCameraPlaceholderVisible");
        }

        /// <summary>
        /// Writes the recorded selection back through the native setters. The combo box positions
        /// are not touched here.
        /// </summary>
        public void Reset() {
            CameraIndex = originalCameraIndex;
            MicrophoneIndex = originalMicrophoneIndex;
            SpeakerIndex = originalSpeakerIndex;
            CurrentQualityPreset = originalQualityPreset;
        }

        /// <summary>
        /// An index whose fetcher reports NotFound is saved as an empty string. The Default and
        /// Communications rows are saved by their role names, which Load maps back to -2 and -3.
        /// </summary>
        public void SavePreferences() {
            // The camera is stored by the name its fetcher writes, because that fetcher has no id
            // buffer. The microphone and speaker are stored by device id.
            string cameraGuid = FetchString(CameraIndex, 
                WebRTC.WebRTC_GetVideoCapture);

            string microphoneGuid = FetchAudioDeviceID(MicrophoneIndex, 
                WebRTC.WebRTC_GetMicWithGUID);

            string speakerGuid = FetchAudioDeviceID(SpeakerIndex, 
                WebRTC.WebRTC_GetSpeakerWithGUID);

            Fennodex.UI.NativeMethods.Configuration.DeviceConfiguration.Save(cameraGuid, microphoneGuid, speakerGuid, 
                CurrentQualityPreset, PushToTalkKeyName);

            // The saved state becomes the new baseline for Reset.
            originalCameraIndex = CameraIndex;
            originalMicrophoneIndex = MicrophoneIndex;
            originalSpeakerIndex = SpeakerIndex;
            originalQualityPreset = CurrentQualityPreset;

            // The notifications are posted to the dispatcher because this method is also reached
            // from OnAudioDeviceChange.
            UpdateProperties();
        }

        public void UpdateProperties() {
            // BeginInvoke queues the notifications and returns at once, so they arrive after the
            // caller has finished.
            parent.Dispatcher.BeginInvoke(new Action(() => {
                OnPropertyChanged("NoCameraSelected");
                OnPropertyChanged("CamSelectedDisabled");
                OnPropertyChanged("NoMicSelected");
                OnPropertyChanged("MicOrCamSelectedDisabled");
                OnPropertyChanged("EnableInstructions");
                OnPropertyChanged("DisabledOverlayVisible");
                OnPropertyChanged("IsCameraPlaceholderVisible");
            }));
        }
        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot cause a NullReferenceException.
        /// </summary>
        void OnPropertyChanged(string name) {
            var changed = PropertyChanged;
            if (changed != null)
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Enumerates from 0 until the native side returns NotFound. An ignored index is skipped
        /// but still consumed, so each entry keeps its native index. Names are read into a 256-char
        /// buffer, which is reused, so each name is cut at its first NUL.
        /// </summary>
        List<AvailableDevice> BuildCollection(Func<int, char[], int> iterator, List<int> ignoreList = null)
        {
            List<AvailableDevice> collection = new List<AvailableDevice>();
            char[] name = new char[256];
            int index = 0;
            while (iterator(index, name) != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound)
            {
                if (ignoreList == null || !ignoreList.Contains(index))
                {
                    collection.Add(new AvailableDevice(index, new string(name).Split('\0')[0]));
                }
                index++;
            }
            return collection;
        }

        /// <summary>
        /// Uses the same enumeration as BuildCollection, but the iterator also fills an id buffer
        /// that becomes the entry's Guid. Both buffers are reused and cut at the first NUL.
        /// </summary>
        private List<AvailableDevice> BuildAudioDeviceCollection(Func<int, char[], char[], int> iterator, List<int> ignoreList = null)  {
            List<AvailableDevice> collection = new List<AvailableDevice>();
            char[] name = new char[256];
            char[] id = new char[256];
            int index = 0;
            while(iterator(index, name, id) != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound) {
                if (ignoreList == null || !ignoreList.Contains(index))  {
                    collection.Add(new AvailableDevice(index, new string(name).Split('\0')[0], new string(id).Split('\0')[0]));
                }
                index++;
            }
            return collection;
        }

        /// <summary>
        /// Builds the list as None, Default, Communications and then the enumerated devices,
        /// because each row is inserted at position 0 in reverse order. Example: devices A and B
        /// with both roles present give None(-1), Default(-2), Communications(-3), A(0), B(1).
        /// Without a communications device, Default is followed directly by A.
        /// </summary>
        private List<AvailableDevice> BuildMicrophoneCollection()  {
            var result = BuildAudioDeviceCollection(WebRTC.WebRTC_GetMicWithGUID);

            char[] commMicName = new char[256];
            char[] commMicGuid = new char[256];
            int ret = WebRTC.WebRTC_GetDefaultCommunicationsMic(commMicName, commMicGuid);
            if (ret != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound) {
                // These buffers are new and zero-filled, so trimming trailing NULs is enough.
                string commString = new string(commMicName).TrimEnd('\0');
                // The role row keeps the Guid reported for the device behind the role, which is
                // why OnAudioDeviceChange leaves role rows out when matching by Guid.
                result.Insert(0, new AvailableDevice(CommunicationsDeviceIndex, "Communications - " + commString, new string(commMicGuid).TrimEnd('\0')));
            }

            char[] defaultMicName = new char[256];
            char[] defaultMicGuid = new char[256];
            ret = WebRTC.WebRTC_GetDefaultMic(defaultMicName, defaultMicGuid);
            if (ret != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound) {
                string defaultString = new string(defaultMicName).TrimEnd('\0');
                result.Insert(0, new AvailableDevice(DefaultDeviceIndex, "Default - " + defaultString, new string(defaultMicGuid).TrimEnd('\0')));
            }

            result.Insert(0, new AvailableDevice(NoneDeviceIndex, "None"));

            return result;
        }

        /// <summary>
        /// Builds the speaker list with the same layout and role rows as BuildMicrophoneCollection.
        /// </summary>
        private List<AvailableDevice> BuildSpeakerCollection()     {
            var result = BuildAudioDeviceCollection(WebRTC.WebRTC_GetSpeakerWithGUID);

            char[] commSpeakerName = new char[256];
            char[] commSpeakerGuid = new char[256];
            int ret = WebRTC.WebRTC_GetDefaultCommunicationsSpeaker(commSpeakerName, commSpeakerGuid);
            if (ret != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound) {
                string commString = new string(commSpeakerName).TrimEnd('\0');
                result.Insert(0, new AvailableDevice(CommunicationsDeviceIndex, "Communications - " + commString, new string(commSpeakerGuid).TrimEnd('\0')));
            }

            char[] defaultSpeakerName = new char[256];
            char[] defaultSpeakerGuid = new char[256];
            ret = WebRTC.WebRTC_GetDefaultSpeaker(defaultSpeakerName, defaultSpeakerGuid);
            if (ret != (int)Fennodex.UI.NativeMethods.WebRTCStatus.eWebRTC_Status_NotFound) {
                string defaultString = new string(defaultSpeakerName).TrimEnd('\0');
                result.Insert(0, new AvailableDevice(DefaultDeviceIndex, "Default - " + defaultString, new string(defaultSpeakerGuid).TrimEnd('\0')));
            }

            result.Insert(0, new AvailableDevice(NoneDeviceIndex, "None"));

            return result;
        }

        /// <summary>
        /// Returns the name the fetcher writes into a new buffer, or an empty string when the
        /// fetcher reports NotFound.
        /// </summary>
        private string FetchString(int index, Func<int, char[], int> fetcher) {
            char[] buffer = new char[256];
            if (fetcher(index, buffer) == (int)WebRTCStatus.eWebRTC_Status_NotFound) {
                return String.Empty;
            }
            return new string(buffer).TrimEnd('\0');
        }

        private string FetchAudioDeviceID(int index, Func<int, char[], char[], int> fetcher) {
            // The FetchString function doesn't return the IDs for the Communications and Default devices,
            // which we need here under certain conditions so we just use the strings directly.
            if(index == DefaultDeviceIndex) {
                return "eConsole";
            } else if(index == CommunicationsDeviceIndex) {
                return "eCommunications";
            }

            // The fetcher fills both buffers, but only the id is returned.
            char[] buffer = new char[256];
            char[] id = new char[256];
            if (fetcher(index, buffer, id) == (int)WebRTCStatus.eWebRTC_Status_NotFound) {
                return String.Empty;
            }
            return new string(id).TrimEnd('\0');
        }

        /// <summary>
        /// Index, Guid and name must all match, so a renamed device or a shifted native index
        /// counts as different.
        /// </summary>
        private bool AudioDevicesAreEqual(AvailableDevice device1, AvailableDevice device2)  {
            return device1.Index == device2.Index && device1.Guid == device2.Guid && device1.Name == device2.Name;
        }

        private double micVolume;
        /// <summary>
        /// A plain stored value passed on to bindings; it does not touch the native layer.
        /// </summary>
        public double MicVolume {
            get {
                return micVolume;
            }
            set {
                micVolume = value;
                OnPropertyChanged("MicVolume");
            }
        }

        private Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset originalQualityPreset;
        /// <summary>
        /// Has no stored state. The getter recovers the preset from the native camera target width,
        /// and the setter turns the preset into width, height and frame rate for the local camera.
        /// A read therefore reflects whatever width the native side is using.
        /// </summary>
        public Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset CurrentQualityPreset {
            get {
                return Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.GetCameraQualityPresetFromTargetWidth(Fennodex.UI.NativeMethods.WebRTC.WebRTC_GetLocalCameraTargetWidth());
            }
            set {
                Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.GetCameraPropertiesFromQualityPreset(value, out int width, out int height, out int fps);
                Fennodex.UI.NativeMethods.LiveRoomInterface.LiveRoom_SetLocalCameraProperties(width, height, fps);

                OnPropertyChanged("CurrentQualityPreset");
            }
        }

        /// <summary>
        /// Each read queries the native target width through CurrentQualityPreset.
        /// </summary>
        public bool QualityPresetIsHigh {
            get {
                return CurrentQualityPreset == Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.High;
            }
        }

        public bool QualityPresetIsMedium {
            get {
                return CurrentQualityPreset == Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.Medium;
            }
        }

        public bool QualityPresetIsLow {
            get {
                return CurrentQualityPreset == Fennodex.UI.NativeMethods.Configuration.DeviceQualityPreset.QualityPreset.Low;
            }
        }
        #endregion
    }
}
