/*
 * View model for choosing a live stream's capture devices and encoding settings, using combo
 * fields plus frame-rate and bit-rate values. The constructor fills the device lists from the
 * native capture lists and selects the defaults. Only then does it attach handlers, so afterwards
 * every selection change raises ConfigurationFieldChanged. A pixel format or resolution change
 * recomputes DefaultBitRate, and DeviceBitRate follows it until the user sets a different rate.
 * Consumers read the result through the Get methods, which fall back to defaults when nothing is
 * selected. SetFromConfiguration restores devices, frame rate, resolution and bit rate from a
 * saved configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Fennodex.UI.NativeMethods;
using Fennodex.UI.NativeMethods.Configuration;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using static Fennodex.UI.NativeMethods.LegacyColorSpace;
using static Fennodex.UI.NativeMethods.LiveRoomInterface.StreamPixelFormat;
using static Fennodex.UI.NativeMethods.LiveRoomInterface.StreamVideoQuality;

namespace Fennodex.WPF.LiveRoom
{
    public class NativeStreamDeviceSelectorContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Fallback frame rate for unparsable, zero or negative input.
        /// </summary>
        const double DefaultDeviceFrameRate = 30.0;
        public NativeStreamComboField<int> VideoDeviceField { get; set; }
        public NativeStreamComboField<int> AudioDeviceField { get; set; }
        public NativeStreamComboField<StreamPixelFormat> PixelFormatField { get; set; }
        public NativeStreamComboField<StreamAudioChannelLayout> AudioChannelLayoutField { get; set; }
        public ColorSpaceSelectorContext ColorspaceField { get; set; }
        public NativeStreamComboField<VideoRange> ColorSpaceRangeField { get; set; }
        public NativeStreamComboField<StreamVideoQuality> DeviceResolutionField { get; set; }
        private double deviceFrameRate = DefaultDeviceFrameRate;
        /// <summary>
        /// Exposed as text for binding. The getter formats with two decimals, so 30 shows as
        /// "30.00". The setter parses with the current culture, so "abc" or "-5" both end up as 30.
        /// </summary>
        public string DeviceFrameRate
        {
            get => deviceFrameRate.ToString("F2");
            set
            {
                // TryParse writes 0 to the field on failure, so the field must be reset here
                // rather than left as parsed.
                if (!double.TryParse(value, out deviceFrameRate))
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }

                if (deviceFrameRate <= 0)
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }

                OnPropertyChanged();
            }
        }

        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;
        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;

        private int defaultBitRate = NativeStreamSelectorUtils.MinBitRate;

        /// <summary>
        /// Recommended rate, in the same thousands-scaled units as DeviceBitRate. The comparison
        /// must run before defaultBitRate is overwritten: DeviceBitRate moves only while it still
        /// equals the old default. Example: with default 3000 and device 3000, setting 6000 moves
        /// the device to 6000. If the device had been edited to 4000, it stays at 4000.
        /// </summary>
        public int DefaultBitRate
        {
            get => defaultBitRate;
            set
            {
                if (DeviceBitRate == DefaultBitRate)
                {
                    DeviceBitRate = value;
                }

                defaultBitRate = value;
                OnPropertyChanged();
            }
        }

        private int deviceBitRate = NativeStreamSelectorUtils.MinBitRate;

        /// <summary>
        /// Clamped to MinBitRate..MaxBitRate (1000..36000). For example, 50000 is stored as 36000
        /// and 0 as 1000. Change is raised even when the value is clamped.
        /// </summary>
        public int DeviceBitRate
        {
            get => deviceBitRate;
            set
            {
                if (value > MaxBitRate)
                {
                    deviceBitRate = MaxBitRate;
                }
                else if (value < MinBitRate)
                {
                    deviceBitRate = MinBitRate;
                }
                else
                {
                    deviceBitRate = value;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored preference, which defaults to on. The public getter still reports false when the
        /// selected video device cannot capture audio.
        /// </summary>
        private bool useVideoDeviceEmbeddedAudio = true;

        /// <summary>
        /// The setter raises change for AudioSelectorVisibility and ConfigurationFieldChanged,
        /// since either may depend on this flag.
        /// </summary>
        public bool UseVideoDeviceEmbeddedAudio
        {
            get => CanUseVideoDeviceEmbeddedAudio && useVideoDeviceEmbeddedAudio;
            set
            {
                useVideoDeviceEmbeddedAudio = value;
                OnPropertyChanged(nameof(AudioSelectorVisibility));
                NotifyParamFieldChanged();
            }
        }

        public bool CanUseVideoDeviceEmbeddedAudio
        {
            get
            {
                // With no video device selected, embedded audio is unavailable.
                if (!VideoDeviceField.HasSelection()) return false;

                // Reads the capturesAudio flag of the device record attached as extra data when
                // UpdateVideoDevices built the option.
                return VideoDeviceField.Selected.GetExtraParams<InteropHelpers.DeviceCaptureDeviceDto>().capturesAudio;
            }

        }

        public Visibility EmbeddedAudioCheckboxVisibility =>
            CanUseVideoDeviceEmbeddedAudio ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The separate microphone selector is hidden only when embedded audio is both possible and
        /// chosen.
        /// </summary>
        public Visibility AudioSelectorVisibility =>
            CanUseVideoDeviceEmbeddedAudio && UseVideoDeviceEmbeddedAudio
                ? Visibility.Collapsed
                : Visibility.Visible;


        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        public event PropertyChangedEventHandler PropertyChanged;
        
        #region Values
        /// <summary>
        /// Static option lists shared by all instances. Pixel-format and colour-space labels come
        /// from NativeStreamSelectorUtils.
        /// </summary>
        public static NativeStreamProperty<StreamPixelFormat>[] PixelFormatValues =  {
            new NativeStreamProperty<StreamPixelFormat>(YUV420P8, NativeStreamSelectorUtils.GetPixelFormatName(YUV420P8)),
            new NativeStreamProperty<StreamPixelFormat>(YUV422P8, NativeStreamSelectorUtils.GetPixelFormatName(YUV422P8)),
            new NativeStreamProperty<StreamPixelFormat>(YUV444P8, NativeStreamSelectorUtils.GetPixelFormatName(YUV444P8)),
            new NativeStreamProperty<StreamPixelFormat>(YUV420P10, NativeStreamSelectorUtils.GetPixelFormatName(YUV420P10)),
            new NativeStreamProperty<StreamPixelFormat>(YUV422P10, NativeStreamSelectorUtils.GetPixelFormatName(YUV422P10)),
            new NativeStreamProperty<StreamPixelFormat>(YUV444P10, NativeStreamSelectorUtils.GetPixelFormatName(YUV444P10)),
        };
        public static NativeStreamProperty<StreamAudioChannelLayout>[] ChannelLayoutValues =  {
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.LayoutMono, "Mono"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.LayoutStereo, "Stereo"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.Layout5Point1, "5.1"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.Layout7Point1, "7.1")
        };

        public static NativeStreamProperty<VideoRange>[] ColorSpaceRangeValues = {
            new NativeStreamProperty<VideoRange>(VideoRange.LIMITED, "Legal (Video)"),
            new NativeStreamProperty<VideoRange>(VideoRange.FULL, "Full")
        };


        public static NativeStreamProperty<StreamVideoQuality>[] QualityValues = {
            new NativeStreamProperty<StreamVideoQuality>(Q480p, "480p"),
            new NativeStreamProperty<StreamVideoQuality>(Q720p, "720p"),
            new NativeStreamProperty<StreamVideoQuality>(Q1080p, "1080p"),
            new NativeStreamProperty<StreamVideoQuality>(Q2160p, "4K")
        };
        /// <summary>
        /// Colour-space options keyed by their own value, for direct lookup.
        /// </summary>
        public static readonly Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>> ColorSpaceValues =
            new Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>>()
            {
                { BT709, new NativeStreamProperty<LegacyColorSpace>(BT709, NativeStreamSelectorUtils.GetColorSpaceName(BT709)) },
                { BT2020, new NativeStreamProperty<LegacyColorSpace>(BT2020, NativeStreamSelectorUtils.GetColorSpaceName(BT2020)) }
            };

        #endregion

        /// <summary>
        /// Raised with a null sender and null args, so listeners learn only that some setting
        /// changed and must re-read the Get methods.
        /// </summary>
        public event EventHandler ConfigurationFieldChanged;

        /// <summary>
        /// Matches the (sender, value) shape of SelectedChanged so it can be subscribed directly.
        /// Both arguments are ignored.
        /// </summary>
        public void NotifyParamFieldChanged<T>(object sender, T param)
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }
        public void NotifyParamFieldChanged()
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// No resolution is selected here. GetSelectedQuality therefore falls back to Q1080p, and
        /// DefaultBitRate stays at MinBitRate until a format or resolution change.
        /// </summary>
        public NativeStreamDeviceSelectorContext()
        {
            VideoDeviceField = new NativeStreamComboField<int>();
            AudioDeviceField = new NativeStreamComboField<int>();
            PixelFormatField = new NativeStreamComboField<StreamPixelFormat>(PixelFormatValues);
            PixelFormatField.SetSelected(YUV420P8);
            AudioChannelLayoutField = new NativeStreamComboField<StreamAudioChannelLayout>(ChannelLayoutValues);
            AudioChannelLayoutField.SetSelected(StreamAudioChannelLayout.LayoutStereo);
            ColorspaceField = new ColorSpaceSelectorContext(PredefinedColorSpace.Rec709_BT1886);
            ColorspaceField.SetSelected(LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886));
            ColorSpaceRangeField = new NativeStreamComboField<VideoRange>(ColorSpaceRangeValues);
            ColorSpaceRangeField.SetSelected(VideoRange.LIMITED);
            DeviceResolutionField = new NativeStreamComboField<StreamVideoQuality>(QualityValues);
            
            // Device lists are loaded and first entries selected before any handler is attached.
            // Any change events from these initial selections therefore reach no handler of this
            // class.
            UpdateVideoDevices();
            UpdateAudioDevices();
            PixelFormatField.SelectedChanged += NotifyParamFieldChanged;
            // Second handler on the same event: besides the generic notification, a format change
            // recomputes the default bit rate.
            PixelFormatField.SelectedChanged += OnPixelFormatChange;
            AudioChannelLayoutField.SelectedChanged += NotifyParamFieldChanged;
            ColorspaceField.SelectedChanged += NotifyParamFieldChanged;
            ColorSpaceRangeField.SelectedChanged += NotifyParamFieldChanged;
            VideoDeviceField.SelectedChanged += NotifyParamFieldChanged;
            VideoDeviceField.SelectedChanged += VideoDeviceSelectionChanged;
            AudioDeviceField.SelectedChanged += NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged += NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged += OnResolutionChange;
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Embedded-audio availability depends on the chosen device, so every property derived from
        /// it is re-announced.
        /// </summary>
        private void VideoDeviceSelectionChanged(object sender, int e)
        {
            // Rerender Video Audio Checkbox
            OnPropertyChanged(nameof(EmbeddedAudioCheckboxVisibility));
            OnPropertyChanged(nameof(AudioSelectorVisibility));
            OnPropertyChanged(nameof(CanUseVideoDeviceEmbeddedAudio));
            OnPropertyChanged(nameof(UseVideoDeviceEmbeddedAudio));
        }

        /// <summary>
        /// Rebuilds the video options from the native list. Each option uses the device index as
        /// value, the name as text, and the device record as extra data for
        /// CanUseVideoDeviceEmbeddedAudio. The first device is then selected. With an empty list,
        /// no selection call is made.
        /// </summary>
        public void UpdateVideoDevices()
        {
            var cameraPtr = LiveRoomInterface.LiveRoom_GetVideoDeviceCaptureList(true);
            var cameraDevices = InteropHelpers.ConvertDeviceList(cameraPtr);
            VideoDeviceField.Options.Clear();
            foreach (var deviceCaptureDeviceDto in cameraDevices)
            {
                VideoDeviceField.Options.Add(new NativeStreamProperty<int>(deviceCaptureDeviceDto.index, deviceCaptureDeviceDto.name, deviceCaptureDeviceDto));
            }

            if (VideoDeviceField.Options.Count > 0)
            {
                VideoDeviceField.SetSelected(VideoDeviceField.Options[0].Value);
            }
        }

        /// <summary>
        /// Same rebuild as UpdateVideoDevices, for audio capture devices.
        /// </summary>
        public void UpdateAudioDevices()
        {
            var audioPtr = LiveRoomInterface.LiveRoom_GetAudioDeviceCaptureList();
            var audioDevices = InteropHelpers.ConvertDeviceList(audioPtr);
            AudioDeviceField.Options.Clear();
            foreach (var deviceCaptureDeviceDto in audioDevices)
            {
                AudioDeviceField.Options.Add(new NativeStreamProperty<int>(deviceCaptureDeviceDto.index, deviceCaptureDeviceDto.name, deviceCaptureDeviceDto));
            }

            if (AudioDeviceField.Options.Count > 0)
            {
                AudioDeviceField.SetSelected(AudioDeviceField.Options[0].Value);
            }
        }

        private void OnPixelFormatChange(object sender, StreamPixelFormat pixelFormat)
        {
            // The selected quality's integer value is passed as the frame height. Assigning
            // DefaultBitRate may also move DeviceBitRate, as explained there.
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality((int)GetSelectedQuality(), pixelFormat);
        }
        private void OnResolutionChange(object sender, StreamVideoQuality size)
        {
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality((int)size, GetSelectedPixelFormat());
        }


        /**
         * Getter methods for context values
         */
        public int GetSelectedVideoCaptureId()
        {
            // Returns -1 when no video device is selected.
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Value : -1;
        }

        public string GetSelectedCameraName()
        {
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Message : "";
        }

        public int GetSelectedAudioCaptureId()
        {
            // Also returns -1 when embedded video audio is in use, so no separate audio device is
            // reported.
            return AudioDeviceField.Selected != null && !UseVideoDeviceEmbeddedAudio ? AudioDeviceField.Selected.Value : -1;
        }

        public string GetSelectedMicrophoneName()
        {
            return AudioDeviceField.Selected != null ? AudioDeviceField.Selected.Message : "";
        }

        public int GetSelectedDeviceBitRate()
        {
            // The rate is stored scaled down by 1000 and scaled back up here; for example, 5000
            // returns 5,000,000.
            return deviceBitRate * 1000;
        }

        public double GetSelectedDeviceFrameRate()
        {
            return deviceFrameRate;
        }

        public StreamVideoQuality GetSelectedQuality()
        {
            return DeviceResolutionField.ValueOr(Q1080p);
        }

        public void SetFromConfiguration(NativeStreamDeviceConfiguration configuration)
        {
            // Devices are matched by their saved names rather than indices.
            VideoDeviceField.SetSelectedByMessage(configuration.CameraName);
            AudioDeviceField.SetSelectedByMessage(configuration.MicName);
            // The backing field is written directly, skipping the setter's text parsing. The
            // property change is therefore raised by hand.
            deviceFrameRate = configuration.Fps <= 0 ? DefaultDeviceFrameRate : configuration.Fps;
            OnPropertyChanged(nameof(DeviceFrameRate));
            // Selects the first entry, in QualityValues order, whose integer value is not below
            // the saved quality. If the saved quality exceeds every entry, no resolution is
            // selected.
            foreach (var stuff in QualityValues)
            {
                if (configuration.Quality > (int)stuff.Value)
                {
                    continue;
                }
                DeviceResolutionField.SetSelected(stuff.Value);
                break;
            }
            // Applied after the resolution so the saved rate overwrites any default recomputed by
            // that selection. Integer division truncates, so 5,500,600 becomes 5500, and the
            // setter then clamps it. Setting DefaultBitRate to the same value keeps the two equal,
            // so later format or resolution changes move DeviceBitRate again.
            if (configuration.BitRate > 0)
            {
                DeviceBitRate = configuration.BitRate / 1000;
                DefaultBitRate = DeviceBitRate;
            }
        }

        public StreamPixelFormat GetSelectedPixelFormat()
        {
            // The fallback matches the constructor's initial pixel-format selection.
            return PixelFormatField.ValueOr(YUV420P8);
        }

        public VideoColorCodePoints GetSelectedColorspace()
        {
            var selectedColorSpace = ColorspaceField.GetSelection();
            // The colour-space selection carries no range of its own here. It is taken from the
            // range field and defaults to LIMITED.
            selectedColorSpace.Range = ColorSpaceRangeField.ValueOr(VideoRange.LIMITED);
            return selectedColorSpace;
        }

        public StreamAudioChannelLayout GetSelectedAudioChannelLayout()
        {
            return AudioChannelLayoutField.ValueOr(StreamAudioChannelLayout.LayoutStereo);
        }
    }
}
