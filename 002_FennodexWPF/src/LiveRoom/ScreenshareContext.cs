/*
 * Backs a screenshare setup view. It keeps the current displays and windows that can be captured,
 * the chosen source, and the stream settings: resolution, frame rate, bitrate, audio layout and
 * audio source. The constructor scans sources once, fills the option lists, restores the saved
 * bitrate and audio layout from Configuration, and hooks CompositionTarget.Rendering. About once a
 * second that handler pulls preview frames from the native layer, which routes each one through
 * CopyCapturedFrameCallback to its LocalScreenCaptureContext, then rescans sources to add new ones
 * and drop vanished ones. Dispose unhooks the render handler, and SaveSelections writes the
 * bitrate and audio layout back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Fennodex.UI.NativeMethods;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Media;

namespace Fennodex.WPF.LiveRoom
{
    public class ScreenshareContext : INotifyPropertyChanged
    {
        private LocalScreenCaptureContext chosenContext;
        private ObservableCollection<VideoResolution> resolutionOptions;
        private ObservableCollection<FrameRateOption> frameRateOptions;
        private ObservableCollection<NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>> audioChannelLayoutOptions;
        private ObservableCollection<NativeStreamProperty<int>> audioSourceOptions;

        /// <summary>
        /// Source caches keyed by native capture id; removal and frame delivery look an id up in
        /// windows before displays.
        /// </summary>
        private Dictionary<int, LocalScreenCaptureContext> displays = new Dictionary<int, LocalScreenCaptureContext>();
        private Dictionary<int, LocalScreenCaptureContext> windows = new Dictionary<int, LocalScreenCaptureContext>();

        private ObservableCollection<LocalScreenCaptureContext> availableItems = new ObservableCollection<LocalScreenCaptureContext>();
        /// <summary>
        /// Defaults to the third entry, 1080p, when the table has more than two entries.
        /// </summary>
        private VideoResolution selectedResolutionOption = ResolutionValues.Length > 2 ? ResolutionValues[2] : ResolutionValues[0];
        private FrameRateOption selectedFrameRate = null;
        /// <summary>
        /// Starts at the 1080p default bitrate, matching the default resolution; the constructor
        /// may replace it with a saved value.
        /// </summary>
        private int bitrate = LiveRoomInterface.GetDefaultBitRate(LiveRoomInterface.ScreenshareResolution._1080p);
        /// <summary>
        /// When true, changing the resolution no longer overwrites BitRate with that resolution's
        /// default.
        /// </summary>
        public bool DidUserChangeBitRate { get; set; } = false;

        /// <summary>
        /// Index 1 is Stereo, the same layout the constructor falls back to.
        /// </summary>
        private NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout> selectedAudioChannelLayout = AudioChannelLayoutValues[1];
        private NativeStreamProperty<int> selectedAudioSource = null;

        private bool firstFrame = true;
        private Stopwatch stopwatch = new Stopwatch();


        public static VideoResolution[] ResolutionValues = new VideoResolution[]
        {
            new VideoResolution(LiveRoomInterface.ScreenshareResolution._480p, "480p"),
            new VideoResolution(LiveRoomInterface.ScreenshareResolution._720p, "720p"),
            new VideoResolution(LiveRoomInterface.ScreenshareResolution._1080p, "1080p"),
            new VideoResolution(LiveRoomInterface.ScreenshareResolution._1440p, "2K"),
            new VideoResolution(LiveRoomInterface.ScreenshareResolution._2160p, "4k"),
        };

        public static FrameRateOption[] FrameRateValues = new FrameRateOption[]
        {
            new FrameRateOption(24, "24"),
            new FrameRateOption(30, "30"),
            new FrameRateOption(60, "60"),
        };

        public static NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>[] AudioChannelLayoutValues = new NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>[]
        {
            new NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>(LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutMono, "Mono"),
            new NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>(LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo, "Stereo"),
            new NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>(LiveRoomInterface.NativeStreamAudioChannelLayout.Layout5Point1, "5.1"),
            new NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>(LiveRoomInterface.NativeStreamAudioChannelLayout.Layout7Point1, "7.1"),
        };



        public event PropertyChangedEventHandler PropertyChanged;

        public ScreenshareContext()
        {
            // Do our initial capture here so when the user clicks Add Screenshare the capture is already waiting for them
            UpdateAllAvailableCaptures();
            // Rendering fires once per WPF frame, and UpdateScreenPreviews throttles it to about
            // once a second; the handler stays attached until Dispose.
            CompositionTarget.Rendering += this.UpdateScreenPreviews;

            ResolutionOptions = new ObservableCollection<VideoResolution>();
            foreach (VideoResolution res in ResolutionValues)
            {
                ResolutionOptions.Add(res);
            }

            FrameRateOptions = new ObservableCollection<FrameRateOption>();
            foreach (FrameRateOption frameRate in FrameRateValues)
            {
                FrameRateOptions.Add(frameRate);
            }
            // The last entry is 60 fps.
            SelectedFrameRate = FrameRateOptions.Last();


            // handle bitrate
            int propertyValue = 0;
            // A saved bitrate is used only if it lies in 1000..36000. Reset stores -1, which fails
            // this test and so leaves the resolution-based default active. An accepted value also
            // marks the bitrate as user-chosen.
            if (Configuration.Configuration_GetPropertyInt(Configuration.ScreenShareBitRateKey, out propertyValue))
            {
                if (propertyValue >= MinBitRate && propertyValue <= MaxBitRate)
                {
                    BitRate = propertyValue;
                    DidUserChangeBitRate = true;
                }
            }

            // handle user's preferred audio channel layout
            var audioChannelLayout = LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo;
            int layoutValue;
            if (Configuration.Configuration_GetPropertyInt(Configuration.ScreenShareAudioChannelLayoutKey, out layoutValue))
            {
                // If the stored value matches no entry in the loop below,
                // SelectedAudioChannelLayout keeps its field default, Stereo.
                audioChannelLayout = (LiveRoomInterface.NativeStreamAudioChannelLayout)layoutValue;
            }

            // build the audio channel layout dropdown
            AudioChannelLayoutOptions = new ObservableCollection<NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>>();
            foreach (var audioLayout in AudioChannelLayoutValues)
            {
                AudioChannelLayoutOptions.Add(audioLayout);
                if (audioLayout.Value == audioChannelLayout)
                {
                    this.SelectedAudioChannelLayout = audioLayout;
                }
            }

            // build the audio source dropdown
            AudioSourceOptions = new ObservableCollection<NativeStreamProperty<int>>
            {
                new NativeStreamProperty<int>(LiveRoomInterface.InvalidAudioCaptureId, "None")
            };
            // "None", carrying the invalid capture id, is first and selected by default, so Reset
            // can return to it through First().
            SelectedAudioSource = AudioSourceOptions.First();

            // The native device list is converted to DTOs, and each device's id and name becomes
            // an option after None.
            IntPtr dataPtr = LiveRoomInterface.LiveRoom_NativeStreamGetAudioDeviceCaptureList();
            List<InteropHelpers.OtherDeviceCaptureDeviceDto> optionsList = InteropHelpers.ConvertOtherDeviceList(dataPtr);
            foreach (var optionDto in optionsList)
            {
                this.AudioSourceOptions.Add(new NativeStreamProperty<int>(optionDto.id, optionDto.name));
            }
        }


        /// <summary>
        /// The getter rebuilds the collection from the two caches on every read, displays first and
        /// then windows, so a binding that re-reads it after an AvailableItems notification sees
        /// the current set; the setter only replaces the instance. Once Dispose sets it to null,
        /// the getter returns null.
        /// </summary>
        public ObservableCollection<LocalScreenCaptureContext> AvailableItems
        {
            get
            {
                if (availableItems != null)
                {
                    availableItems.Clear();

                    foreach (var display in displays.Values)
                    {
                        availableItems.Add(display);
                    }

                    foreach (var window in windows.Values)
                    {
                        availableItems.Add(window);
                    }
                }
                return availableItems;
            }
            set
            {
                availableItems = value;
                OnPropertyChanged("AvailableItems");
            }
        }


        public LocalScreenCaptureContext ChosenContext
        {
            get { return chosenContext; }
            // Also notifies ItemSelected, which is derived from whether ChosenContext is null.
            set
            {
                chosenContext = value;
                OnPropertyChanged("ChosenContext");
                OnPropertyChanged("ItemSelected");
            }
        }
        public ObservableCollection<VideoResolution> ResolutionOptions
        {
            get { return resolutionOptions; }
            set { resolutionOptions = value; }
        }

        public ObservableCollection<FrameRateOption> FrameRateOptions
        {
            get { return frameRateOptions; }
            set { frameRateOptions = value; }
        }

        public VideoResolution SelectedResolutionOption
        {
            get { return selectedResolutionOption;}
            // Unless the user chose a bitrate, switching resolution resets BitRate to that
            // resolution's default, which the BitRate setter then clamps.
            set 
            { 
                selectedResolutionOption = value;
                if (!DidUserChangeBitRate)
                {
                    this.BitRate = LiveRoomInterface.GetDefaultBitRate(selectedResolutionOption.Value);
                }
                OnPropertyChanged("SelectedResolutionOption");
            }
        }

        public FrameRateOption SelectedFrameRate
        {
            get { return selectedFrameRate;}
            set 
            { 
                selectedFrameRate = value;
                OnPropertyChanged("SelectedFrameRate");
            }
        }

        public bool ItemSelected
        {
            get { return ChosenContext != null; }
        }

        public int BitRate
        { 
            get { return bitrate; }
            // Clamps to MinBitRate..MaxBitRate; for example, 500 becomes 1000 and 50000 becomes
            // 36000.
            set 
            {
                bitrate = Math.Min(Math.Max(MinBitRate, value), MaxBitRate);
                OnPropertyChanged("BitRate");
            }
        }

        public static int MaxBitRate { get { return 36000; } }
        public static int MinBitRate { get { return 1000; } }

        public ObservableCollection<NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout>> AudioChannelLayoutOptions
        {
            get { return audioChannelLayoutOptions; }
            set { audioChannelLayoutOptions = value; }
        }

        public NativeStreamProperty<LiveRoomInterface.NativeStreamAudioChannelLayout> SelectedAudioChannelLayout
        {
            get { return selectedAudioChannelLayout; }
            set
            {
                selectedAudioChannelLayout = value;
                OnPropertyChanged("SelectedAudioChannelLayout");
            }
        }

        public ObservableCollection<NativeStreamProperty<int>> AudioSourceOptions
        {
            get { return audioSourceOptions; }
            set { audioSourceOptions = value; }
        }

        public NativeStreamProperty<int> SelectedAudioSource
        {
            get { return selectedAudioSource; }
            set
            {
                selectedAudioSource = value;
                OnPropertyChanged("SelectedAudioSource");
            }
        }


        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// An id present in both caches would be started in both modes; each context's own flag
        /// keeps a second call for the same source from starting it again.
        /// </summary>
        public void StartCapture(int id, int width, int height)
        {
            if (displays.ContainsKey(id))
            {
                displays[id].StartCapture(width, height, false);
            }
            if (windows.ContainsKey(id))
            {
                windows[id].StartCapture(width, height, true);
            }
        }


        public bool ItemExists(int id)
        {
            return displays.ContainsKey(id) || windows.ContainsKey(id);
        }

        private void UpdateAllAvailableCaptures()
        {
            // Save a copy of the chosen context before updating any available captures
            LocalScreenCaptureContext tempChosenContext = ChosenContext;

            bool didChange = UpdateAvailableCaptures(true);
            // The call sits to the left of || so the display scan always runs, even when the
            // window scan already reported a change.
            didChange = UpdateAvailableCaptures(false) || didChange;

            if (didChange)
            {
                OnPropertyChanged("AvailableItems");
            }

            // Removing a vanished source clears ChosenContext; if the chosen id is still cached,
            // the saved selection is put back.
            if (tempChosenContext != null && ChosenContext == null && ItemExists(tempChosenContext.Id))
            {
                // If somehow ChosenContext was left as null but there is actually a valid context, then restore it here
                ChosenContext = tempChosenContext;
            }
        }

        private bool UpdateAvailableCaptures(bool windowCaptures)
        {
            bool didChange = false;

            // The native calls fill up to 128 ids and names; each name slot is pre-filled with
            // 1024 NUL characters, the same length passed to the native call.
            int[] id_list = new int[128];
            string[] name_list = new string[128];
            int array_length = 128;
            for (int i = 0; i < array_length; ++i)
            {
                name_list[i] = new string('\0', 1024);
            }

            int count;
            Dictionary<int, LocalScreenCaptureContext> dictionaryToModify;
            if (windowCaptures)
            {
                // The return value is taken as the number of filled entries. Ids not yet cached
                // get a new context while existing ones are kept as they are, so a renamed source
                // keeps its old label.
                count = WebRTC.WebRTC_WindowNames(id_list, name_list, array_length, 1024);
                dictionaryToModify = windows;
            }
            else
            {
                count = WebRTC.WebRTC_ScreenNames(id_list, name_list, array_length, 1024);
                dictionaryToModify = displays;
            }

            var foundSourceIds = new HashSet<int>();
            for (int i = 0; i < count; ++i)
            {
                int id = id_list[i];
                if (!dictionaryToModify.ContainsKey(id))
                {
                    didChange = true;
                    dictionaryToModify.Add(id, new LocalScreenCaptureContext(id, name_list[i], windowCaptures));
                }

                foundSourceIds.Add(id);
            }

            // Remove cached sources that no longer exist
            var idsToRemove = new List<int>();
            // Ids are collected first and removed in a second pass, so the Keys enumeration is not
            // modified while it runs.
            foreach (var id in dictionaryToModify.Keys)
            {
                if (!foundSourceIds.Contains(id))
                {
                    idsToRemove.Add(id);
                }
            }

            foreach (var id in idsToRemove)
            {
                // notify is false here because the caller raises a single AvailableItems change
                // for the whole scan.
                RemoveCaptureContext(id, false);
                didChange = true;
            }
            
            return didChange;
        }

        public void RemoveCaptureContext(int id, bool notify)
        {
            // Because of short-circuiting, displays is tried only when the id was not a window.
            // Clearing a matching ChosenContext also raises ItemSelected.
            if (windows.Remove(id) || displays.Remove(id))
            {
                if (ChosenContext != null && ChosenContext.Id == id)
                {
                    ChosenContext = null;
                }

                if (notify)
                {
                    OnPropertyChanged("AvailableItems");
                }
            }
        }

        /// <summary>
        /// Called per frame by the native frame fetch; unchanged or empty frames are skipped. The
        /// native buffer is copied into a managed array of width*height*4 bytes (640x360 gives
        /// 921600) before LoadFrame, which assumes tightly packed BGRA.
        /// </summary>
        public void CopyCapturedFrameCallback(int captureId, int width, int height, IntPtr ptrData, bool frameChanged)
        {
            if (!frameChanged || width == 0 || height == 0)
            {
                return;
            }

            // Load the pixel data into a byte array
            byte[] byteData = new byte[width * height * 4];
            Marshal.Copy(ptrData, byteData, 0, width * height * 4);

            // Windows are checked before displays, the same order RemoveCaptureContext uses;
            // frames for ids in neither cache are dropped.
            if (windows.ContainsKey(captureId))
            {
                windows[captureId].LoadFrame(width, height, byteData);
            }
            else if (displays.ContainsKey(captureId))
            {
                displays[captureId].LoadFrame(width, height, byteData);
            }
        }

        protected void UpdateScreenPreviews(object sender, EventArgs e)
        {
            // The stopwatch starts on the first render tick, so the first fetch happens about a
            // second later.
            if (firstFrame)
            {
                stopwatch.Start();
                firstFrame = false;
            }
            if (stopwatch.ElapsedMilliseconds < 1000)
            {
                return;
            }

            // Frames are pulled first, then sources are rescanned; Restart makes the next pass
            // wait another second from this point.
            LiveRoomInterface.LiveRoom_GetLocalScreenCaptureFrames(CopyCapturedFrameCallback);

            UpdateAllAvailableCaptures();

            stopwatch.Restart();
        }

        /// <summary>
        /// Unhooking Rendering stops further preview passes. The caches and the stopwatch are set
        /// to null here, and the members that read them assume Dispose has not yet been called.
        /// </summary>
        public void Dispose()
        {
            this.windows.Clear();
            this.windows = null;
            this.displays.Clear();
            this.displays = null;
            this.AvailableItems = null;
            this.ChosenContext = null;
            this.stopwatch.Stop();
            this.stopwatch = null;
            CompositionTarget.Rendering -= this.UpdateScreenPreviews;
        }


        /// <summary>
        /// Restores the defaults: 60 fps, the third resolution (1080p) with its bitrate, the None
        /// audio source and the Stereo layout. Storing -1 makes the constructor ignore the saved
        /// bitrate next time. DidUserChangeBitRate is cleared only after SelectedResolutionOption's
        /// setter has run.
        /// </summary>
        public void Reset()
        {
		    this.SelectedFrameRate = FrameRateOptions.Last();
		    this.SelectedResolutionOption = ResolutionOptions[2];
            this.BitRate = LiveRoomInterface.GetDefaultBitRate(LiveRoomInterface.ScreenshareResolution._1080p);
            this.DidUserChangeBitRate = false;
            Configuration.Configuration_SetPropertyInt(Configuration.ScreenShareBitRateKey, -1);
            this.SelectedAudioSource = this.AudioSourceOptions.First();
            this.SelectedAudioChannelLayout = AudioChannelLayoutValues.ElementAtOrDefault(1);
        }

        /// <summary>
        /// Only persists the clamped value and marks the bitrate as user-chosen; BitRate itself is
        /// not set here.
        /// </summary>
        public void OnUserModifiedBitRate(int bitRate)
        {
            int clampedValue = Math.Min(Math.Max(MinBitRate, bitRate), MaxBitRate);
            Configuration.Configuration_SetPropertyInt(Configuration.ScreenShareBitRateKey, clampedValue);
            DidUserChangeBitRate = true;
        }

        /// <summary>
        /// The bitrate is clamped again before saving so the stored value passes the constructor's
        /// 1000..36000 check; the audio layout is stored as its int value, which the constructor
        /// casts back.
        /// </summary>
        public void SaveSelections()
        {
            int clampedValue = Math.Min(Math.Max(MinBitRate, BitRate), MaxBitRate);
            Configuration.Configuration_SetPropertyInt(Configuration.ScreenShareBitRateKey, clampedValue);

            if (SelectedAudioChannelLayout != null)
            {
                Configuration.Configuration_SetPropertyInt(Configuration.ScreenShareAudioChannelLayoutKey, (int)SelectedAudioChannelLayout.Value);
            }
        }
    }
}
