/*
 * Holds the settings for streaming from a capture card: video devices whose names match an Elgato
 * or game pattern, all audio devices, and the pixel format, channel layout, color space, range,
 * resolution, frame rate and bit rate. Each combo field's SelectedChanged is routed to
 * ConfigurationFieldChanged, so one listener hears about any edit. WPF bindings get
 * PropertyChanged for the values computed from the selection. Changing the pixel format or
 * resolution recomputes a default bit rate, and the device bit rate follows that default until it
 * is set to a different value. SetFromConfiguration loads a saved configuration, and the
 * GetSelected methods return values in the configuration's units.
 */
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using static Fennodex.UI.NativeMethods.InteropHelpers;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace Fennodex.WPF.LiveRoom
{
    public class NativeStreamElgatoSelectorContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Used when the frame rate text does not parse, is zero or negative, or a loaded
        /// configuration has no positive Fps.
        /// </summary>
        private const double DefaultDeviceFrameRate = 30.0;

        /// <summary>
        /// Raised with a null sender and null args, so handlers can only learn that something
        /// changed, not what.
        /// </summary>
        public event EventHandler ConfigurationFieldChanged;

        /// <summary>
        /// Matches the SelectedChanged signature of every field type, so one method can be
        /// subscribed to all of them; the value passed in is ignored.
        /// </summary>
        public void NotifyParamFieldChanged<T>(object sender, T param)
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        public void NotifyParamFieldChanged()
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        public NativeStreamElgatoSelectorContext()
        {
            VideoDeviceField = new NativeStreamComboField<int>();
            AudioDeviceField = new NativeStreamComboField<int>();

            // Each field starts with a default selection so the GetSelected methods have a value
            // before the user picks anything.
            PixelFormatField = new NativeStreamComboField<NativeStreamPixelFormat>(PixelFormatValues);
            PixelFormatField.SetSelected(NativeStreamPixelFormat.YUV420P8);
            AudioChannelLayoutField = new NativeStreamComboField<NativeStreamAudioChannelLayout>(ChannelLayoutValues);
            AudioChannelLayoutField.SetSelected(NativeStreamAudioChannelLayout.LayoutStereo);
            ColorspaceField = new ColorSpaceSelectorContext(
                PredefinedColorSpace.Rec709_Gamma2_4
            );
            ColorspaceField.SetSelected(
                LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(
                    PredefinedColorSpace.Rec709_Gamma2_4
                )
            );
            ColorSpaceRangeField = new NativeStreamComboField<ColorSpaceRange>(ColorSpaceRangeValues);
            ColorSpaceRangeField.SetSelected(ColorSpaceRange.LIMITED);
            DeviceResolutionField = new NativeStreamComboField<int>(QualityValues);
            DeviceResolutionField.SetSelected(1080);

            // Seeds DefaultBitRate from the initial pixel format and resolution. It is called
            // directly because the handler is not subscribed yet.
            OnPixelFormatChange(null, PixelFormatField.Selected.Value);

            // Devices are listed before any handlers are attached, so selecting the initial
            // devices here cannot reach NotifyParamFieldChanged or VideoDeviceSelectionChanged.
            UpdateVideoDevices();
            UpdateAudioDevices();

            this.PixelFormatField.SelectedChanged += NotifyParamFieldChanged;
            this.PixelFormatField.SelectedChanged += OnPixelFormatChange;
            this.AudioChannelLayoutField.SelectedChanged += NotifyParamFieldChanged;
            this.ColorspaceField.SelectedChanged += NotifyParamFieldChanged;
            this.ColorSpaceRangeField.SelectedChanged += NotifyParamFieldChanged;
            this.VideoDeviceField.SelectedChanged += NotifyParamFieldChanged;
            this.VideoDeviceField.SelectedChanged += VideoDeviceSelectionChanged;
            this.AudioDeviceField.SelectedChanged += NotifyParamFieldChanged;
            this.DeviceResolutionField.SelectedChanged += NotifyParamFieldChanged;
            this.DeviceResolutionField.SelectedChanged += OnResolutionChange;

            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// The embedded audio properties are computed from the selected video device's data, so
        /// bindings must be told to re-read them whenever that device changes.
        /// </summary>
        private void VideoDeviceSelectionChanged(object sender, int e)
        {
            OnPropertyChanged(nameof(EmbeddedAudioCheckboxVisibility));
            OnPropertyChanged(nameof(AudioSelectorVisibility));
            OnPropertyChanged(nameof(CanUseVideoDeviceEmbeddedAudio));
            OnPropertyChanged(nameof(UseVideoDeviceEmbeddedAudio));
        }

        public void UpdateVideoDevices()
        {
            var ptr = LiveRoomInterface.LiveRoom_NativeStreamGetVideoDeviceCaptureList();
            var devices = InteropHelpers.ConvertOtherDeviceList(ptr);

            // The list is rebuilt from the current native device list each time, so a device that
            // has been unplugged disappears.
            VideoDeviceField.Options.Clear();

            // Matches names containing "elgato", "el gato" or "game" in any letter case; devices
            // that do not match are left out of the list.
            string pattern = @".*(el\s?gato|game).*";   // all Elgato/game capture devices

            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

            foreach (var device in devices)
            {
                if (regex.Match(device.name).Success)
                {
                    // The whole device record is attached as extra data so that
                    // CanUseVideoDeviceEmbeddedAudio can later read its capturesAudio flag.
                    VideoDeviceField.Options.Add(new NativeStreamProperty<int>(
                        device.id,
                        device.name,
                        device
                    ));
                }
            }

            // The first matching device is selected; if nothing matched, no selection call is
            // made.
            if (VideoDeviceField.Options.Count > 0)
            {
                VideoDeviceField.SetSelected(VideoDeviceField.Options[0].Value);
            }
        }

        /// <summary>
        /// Unlike the video list, every audio device is offered, and the name pattern only chooses
        /// which one is preselected.
        /// </summary>
        public void UpdateAudioDevices()
        {
            var ptr = LiveRoomInterface.LiveRoom_NativeStreamGetAudioDeviceCaptureList();
            var devices = InteropHelpers.ConvertOtherDeviceList(ptr);

            AudioDeviceField.Options.Clear();

            string pattern = @".*el\s?gato.*";   // all Elgato devices

            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

            int indexToSet = 0;

            for (int i = 0; i < devices.Count; i++)
            {
                OtherDeviceCaptureDeviceDto device = devices[i];

                AudioDeviceField.Options.Add(new NativeStreamProperty<int>(
                    device.id,
                    device.name,
                    device
                ));

                // indexToSet is overwritten on each match, so the last Elgato match wins. For
                // example, with [Mic, Elgato A, Elgato B], Elgato B is selected; with no match,
                // index 0 is used.
                if (regex.Match(device.name).Success)
                {
                    indexToSet = i;
                }
            }

            if (AudioDeviceField.Options.Count > 0)
            {
                AudioDeviceField.SetSelected(AudioDeviceField.Options[indexToSet].Value);
            }
        }

        private void OnPixelFormatChange(object sender, NativeStreamPixelFormat pixelFormat)
        {
            // The new pixel format comes from the event argument, because the field's Selected may
            // not hold it yet while the event is being raised.
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(GetSelectedResolutionSize(), pixelFormat);
        }

        private void OnResolutionChange(object sender, int size)
        {
            // Same recomputation as for pixel format, here with the new resolution taken from the
            // event argument.
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(size, GetSelectedPixelFormat());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public NativeStreamComboField<int> VideoDeviceField { get; set; }
        public NativeStreamComboField<int> AudioDeviceField { get; set; }
        public NativeStreamComboField<NativeStreamPixelFormat> PixelFormatField { get; set; }
        public NativeStreamComboField<NativeStreamAudioChannelLayout> AudioChannelLayoutField { get; set; }

        public ColorSpaceSelectorContext ColorspaceField { get; set; }
        public NativeStreamComboField<ColorSpaceRange> ColorSpaceRangeField { get; set; }
        public NativeStreamComboField<int> DeviceResolutionField { get; set; }

        public static NativeStreamProperty<NativeStreamPixelFormat>[] PixelFormatValues =
        {
            new NativeStreamProperty<NativeStreamPixelFormat>(
                NativeStreamPixelFormat.YUV420P8,
                NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV420P8)
            ),
            new NativeStreamProperty<NativeStreamPixelFormat>(
                NativeStreamPixelFormat.YUV422P8,
                NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P8)
            ),
            new NativeStreamProperty<NativeStreamPixelFormat>(
                NativeStreamPixelFormat.YUV444P8,
                NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV444P8)
            ),
        };

        public static NativeStreamProperty<NativeStreamAudioChannelLayout>[] ChannelLayoutValues =
        {
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(
                NativeStreamAudioChannelLayout.LayoutMono,
                "Mono"
            ),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(
                NativeStreamAudioChannelLayout.LayoutStereo,
                "Stereo"
            ),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(
                NativeStreamAudioChannelLayout.Layout5Point1,
                "5.1"
            ),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(
                NativeStreamAudioChannelLayout.Layout7Point1,
                "7.1"
            ),
        };

        public static NativeStreamProperty<ColorSpaceRange>[] ColorSpaceRangeValues =
        {
            new NativeStreamProperty<ColorSpaceRange>(
                ColorSpaceRange.LIMITED,
                "Legal (Video)"
            ),
            new NativeStreamProperty<ColorSpaceRange>(
                ColorSpaceRange.FULL,
                "Full"
            ),
        };

        /// <summary>
        /// The values are vertical line counts, listed in ascending order. SetFromConfiguration
        /// relies on that order to round a saved quality up to the nearest entry.
        /// </summary>
        public static NativeStreamProperty<int>[] QualityValues =
        {
            new NativeStreamProperty<int>(480, "480p"),
            new NativeStreamProperty<int>(720, "720p"),
            new NativeStreamProperty<int>(1080, "1080p"),
            new NativeStreamProperty<int>(2160, "4k"),
        };

        /// <summary>
        /// Maps each legacy color space to its display entry, with the name produced by
        /// GetColorSpaceName.
        /// </summary>
        public static readonly Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>> ColorSpaceValues = new Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>>()
        {
            { LegacyColorSpace.BT709, new NativeStreamProperty<LegacyColorSpace>(
                LegacyColorSpace.BT709,
                NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT709)
            ) },
            { LegacyColorSpace.BT2020, new NativeStreamProperty<LegacyColorSpace>(
                LegacyColorSpace.BT2020,
                NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT2020)
            ) },
        };

        public string DeviceFrameRate
        {
            // Shown with two decimals, e.g. 30 becomes "30.00" and 29.97 stays "29.97".
            get => deviceFrameRate.ToString("F2");
            set
            {
                // TryParse writes straight into the field and leaves zero on failure, so the
                // fallback must run before the zero-or-negative check; both cases end at 30.
                if (!double.TryParse(value, out deviceFrameRate))
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }

                if (deviceFrameRate <= 0)
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }

                OnPropertyChanged(nameof(DeviceFrameRate));
            }
        }

        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;

        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;

        private double deviceFrameRate = DefaultDeviceFrameRate;

        private int defaultBitRate = 1000;

        private int deviceBitRate = 1000;

        /// <summary>
        /// Bit rates in this class are in thousands of what the configuration stores;
        /// GetSelectedDeviceBitRate and SetFromConfiguration convert by a factor of 1000.
        /// </summary>
        public int DefaultBitRate
        {
            get => defaultBitRate;
            set
            {
                // The old default is compared before it is overwritten, so the device rate follows
                // the new default only if it was not changed by hand. Example: default 1000,
                // device 1000, new default 4000 gives device 4000; a device rate of 2500 would
                // stay at 2500. If clamping changes the copied value, the two differ afterwards
                // and later defaults are not carried over.
                if (DeviceBitRate == DefaultBitRate)
                {
                    DeviceBitRate = value;
                }

                defaultBitRate = value;
                OnPropertyChanged(nameof(DefaultBitRate));
            }
        }

        public int DeviceBitRate
        {
            get => deviceBitRate;
            set
            {
                // Clamps into [MinBitRate, MaxBitRate], so any stored value, including one copied
                // from DefaultBitRate, stays within the utility's limits.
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

                OnPropertyChanged(nameof(DeviceBitRate));
            }
        }

        /// <summary>
        /// Stores the user's choice, which defaults to on; it only takes effect when the selected
        /// video device can capture audio.
        /// </summary>
        private bool useVideoDeviceEmbeddedAudio = true;

        public bool UseVideoDeviceEmbeddedAudio
        {
            // Gated by capability, so switching to a device without audio reports false without
            // erasing the stored choice.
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
                if (!VideoDeviceField.HasSelection()) return false;

                // Reads the device record attached in UpdateVideoDevices; this assumes every video
                // option carries an OtherDeviceCaptureDeviceDto.
                return VideoDeviceField.Selected.GetExtraParams<OtherDeviceCaptureDeviceDto>().capturesAudio;
            }
        }

        public Visibility EmbeddedAudioCheckboxVisibility
        {
            get => CanUseVideoDeviceEmbeddedAudio ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility AudioSelectorVisibility
        {
            // The separate audio selector is hidden only while embedded audio is both possible and
            // chosen.
            get => (CanUseVideoDeviceEmbeddedAudio && UseVideoDeviceEmbeddedAudio) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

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
            // Returns InvalidAudioCaptureId both when no audio device is selected and when
            // embedded audio is in use, so the separate microphone is not opened alongside the
            // card's audio.
            return AudioDeviceField.Selected == null || UseVideoDeviceEmbeddedAudio ? InvalidAudioCaptureId : AudioDeviceField.Selected.Value;
        }

        public string GetSelectedMicrophoneName()
        {
            return AudioDeviceField.Selected != null ? AudioDeviceField.Selected.Message : "";
        }

        public int GetSelectedDeviceBitRate()
        {
            // Converts back to the configuration's units. Example: 6000 becomes 6000000.
            return deviceBitRate * 1000;
        }

        public double GetSelectedDeviceFrameRate()
        {
            return deviceFrameRate;
        }

        public int GetSelectedResolutionSize()
        {
            // Falls back to 1080 if the resolution field has no value.
            return DeviceResolutionField.ValueOr(1080);
        }

        public void SetFromConfiguration(NativeStreamDeviceConfiguration configuration)
        {
            // Devices are matched by display name, not by id, so a saved device is found again
            // even if its id changes.
            VideoDeviceField.SetSelectedByMessage(configuration.CameraName);
            AudioDeviceField.SetSelectedByMessage(configuration.MicName);

            // Assigns the field directly, skipping the text parser, then raises the change by hand
            // so the text box updates.
            deviceFrameRate = configuration.Fps <= 0 ? DefaultDeviceFrameRate : configuration.Fps;
            OnPropertyChanged(nameof(DeviceFrameRate));

            // Picks the smallest listed resolution not below the saved quality. Example: 900 gives
            // 1080, and 2160 gives 2160. Anything above 2160 matches nothing, and the current
            // selection stays.
            foreach (var resolution in QualityValues)
            {
                if (configuration.Quality <= resolution.Value)
                {
                    DeviceResolutionField.SetSelected(resolution.Value);
                    break;
                }
            }

            // Runs after the resolution step, so a saved bit rate replaces the default that a
            // resolution change may just have computed. Integer division drops the remainder:
            // 6500500 becomes 6500. Setting the default equal to the device rate lets later
            // defaults be carried over again.
            if (configuration.BitRate > 0)
            {
                DeviceBitRate = configuration.BitRate / 1000;
                DefaultBitRate = DeviceBitRate;
            }
        }

        public NativeStreamPixelFormat GetSelectedPixelFormat()
        {
            return PixelFormatField.ValueOr(NativeStreamPixelFormat.YUV420P8);
        }

        public ColorSpacePrimitives GetSelectedColorspace()
        {
            // The range is stored in its own field and merged into the color space selection here,
            // before it is returned.
            var space = ColorspaceField.GetSelection();
            space.Range = ColorSpaceRangeField.ValueOr(ColorSpaceRange.LIMITED);

            return space;
        }

        public NativeStreamAudioChannelLayout GetSelectedAudioChannelLayout()
        {
            // Falls back to stereo, matching the constructor's default, if the channel layout
            // field has no value.
            return AudioChannelLayoutField.ValueOr(NativeStreamAudioChannelLayout.LayoutStereo);
        }
    }
}
