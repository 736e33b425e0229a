/*
 * Holds the view-model state for choosing a capture camera, microphone, pixel format, audio
 * layout, color space, resolution, frame rate and bit rate, and turns those choices into values
 * for the native stream. Device lists come from the native LiveRoom interface and fill combo
 * fields whose options carry the device record, which the embedded-audio properties read back.
 * Every field's SelectedChanged is routed into ConfigurationFieldChanged so one listener hears any
 * change. Bit rate has a default that follows resolution and pixel format until the user picks
 * their own value. ColorSpaceSelectorContext wraps three color combos and converts between a
 * predefined color space choice and explicit primaries and transfer.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Fennodex.UI.NativeMethods.InteropHelpers;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// View model for the device selector; dependent display properties are kept current by raising
    /// PropertyChanged for each of them whenever the selected video device changes.
    /// </summary>
    public class NativeStreamDeviceSelectorContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared option lists for the combo fields; each entry pairs the value handed to native
        /// code with the text shown to the user.
        /// </summary>
        public static NativeStreamProperty<NativeStreamPixelFormat>[] PixelFormatValues = {
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV420P8)),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P8)),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV444P8)),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV420P10)),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P10)),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV444P10))
        };
        public static NativeStreamProperty<NativeStreamAudioChannelLayout>[] ChannelLayoutValues = {
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutMono, "Mono"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutStereo, "Stereo"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.Layout5Point1, "5.1"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.Layout7Point1, "7.1")
        };
        public static NativeStreamProperty<ColorSpaceRange>[] ColorSpaceRangeValues =
        {
            new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.LIMITED, "Legal (Video)"),
            new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.FULL, "Full")
        };

        /// <summary>
        /// Values are vertical line counts in ascending order; SetFromConfiguration relies on that
        /// order to pick the smallest entry that is at least the stored quality.
        /// </summary>
        public static NativeStreamProperty<int>[] QualityValues =
        {
            new NativeStreamProperty<int>(480, "480p"),
            new NativeStreamProperty<int>(720, "720p"),
            new NativeStreamProperty<int>(1080, "1080p"),
            new NativeStreamProperty<int>(2160, "4k"),
        };

        public static readonly Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>> ColorSpaceValues = new Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>>()
        {
            { LegacyColorSpace.BT709, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT709, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT709)) },
            { LegacyColorSpace.BT2020, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT2020, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT2020)) },
        };

        /// <summary>
        /// Each combo is built and given its default selection before any handler is attached, so
        /// these initial selections, including the first device picked by the device updates, raise
        /// none of this class's handlers.
        /// </summary>
        public NativeStreamDeviceSelectorContext()
        {
            VideoDeviceField = new NativeStreamComboField<int>();
            AudioDeviceField = new NativeStreamComboField<int>();
            PixelFormatField = new NativeStreamComboField<NativeStreamPixelFormat>(PixelFormatValues);
            PixelFormatField.SetSelected(NativeStreamPixelFormat.YUV420P8);
            AudioChannelLayoutField = new NativeStreamComboField<NativeStreamAudioChannelLayout>(ChannelLayoutValues);
            AudioChannelLayoutField.SetSelected(NativeStreamAudioChannelLayout.LayoutStereo);
            
            // The selector starts on Rec.709 and is then set from the native primitives of that
            // same space, so SetSelected finds the predefined entry instead of falling to Custom.
            ColorspaceField = new ColorSpaceSelectorContext(PredefinedColorSpace.Rec709_Gamma2_4);
            ColorspaceField.SetSelected(LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4));

            ColorSpaceRangeField = new NativeStreamComboField<ColorSpaceRange>(ColorSpaceRangeValues);
            ColorSpaceRangeField.SetSelected(ColorSpaceRange.LIMITED);

            // No resolution is selected here; GetSelectedResolutionSize passes 1080 as the
            // fallback to ValueOr.
            DeviceResolutionField = new NativeStreamComboField<int>(QualityValues);
            UpdateVideoDevices();
            UpdateAudioDevices();
            // Pixel format and resolution each get a second handler that recomputes the default
            // bit rate, and the video device gets one that refreshes the embedded-audio
            // properties.
            PixelFormatField.SelectedChanged += this.NotifyParamFieldChanged;
            PixelFormatField.SelectedChanged += OnPixelFormatChange;
            AudioChannelLayoutField.SelectedChanged += this.NotifyParamFieldChanged;
            ColorspaceField.SelectedChanged += this.NotifyParamFieldChanged;
            ColorSpaceRangeField.SelectedChanged += this.NotifyParamFieldChanged;
            VideoDeviceField.SelectedChanged += this.NotifyParamFieldChanged;
            VideoDeviceField.SelectedChanged += VideoDeviceSelectionChanged;
            AudioDeviceField.SelectedChanged += this.NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged += this.NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged += OnResolutionChange;


            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Raised with a null sender and null arguments, so listeners learn only that something
        /// changed and must read the current values back through the getters.
        /// </summary>
        public event EventHandler ConfigurationFieldChanged;

        /// <summary>
        /// Generic overload whose signature matches a combo field's SelectedChanged handler, so it
        /// can be attached to fields of any value type.
        /// </summary>
        public void NotifyParamFieldChanged<T>(object sender, T param)
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Overload for property setters that have no sender or value to pass.
        /// </summary>
        public void NotifyParamFieldChanged()
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        public NativeStreamComboField<int> VideoDeviceField { get; set; }
        public NativeStreamComboField<int> AudioDeviceField { get; set; }
        public NativeStreamComboField<NativeStreamPixelFormat> PixelFormatField { get; set; }
        public NativeStreamComboField<NativeStreamAudioChannelLayout> AudioChannelLayoutField { get; set; }
        public ColorSpaceSelectorContext ColorspaceField { get; set; }
        public NativeStreamComboField<ColorSpaceRange> ColorSpaceRangeField { get; set; }
        public NativeStreamComboField<int> DeviceResolutionField { get; set; }

        private double deviceFrameRate = DefaultDeviceFrameRate;
        private const double DefaultDeviceFrameRate = 30.0;
        /// <summary>
        /// Exposed as text for binding. The setter falls back to 30 when parsing fails or the
        /// number is zero or negative, e.g. "abc" or "-5" both give 30, shown as "30.00".
        /// </summary>
        public string DeviceFrameRate
        {
            get
            {
                return deviceFrameRate.ToString("F2");
            }
            set
            {
                // A failed TryParse also writes 0 into the field, which the next check would
                // catch, but the explicit reset keeps the intent clear.
                if (!double.TryParse(value, out deviceFrameRate))
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }
                if (deviceFrameRate <= 0)
                {
                    deviceFrameRate = DefaultDeviceFrameRate;
                }
                this.OnPropertyChanged(nameof(DeviceFrameRate));
            }
        }

        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;
        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;

        private int defaultBitRate = 1000;
        /// <summary>
        /// Setting the default moves DeviceBitRate along only while the two are still equal, i.e.
        /// while the user has not typed their own rate. Example: device 1000 and default 1000,
        /// setting 4000 makes both 4000; if the user had set 2500, the default becomes 4000 and the
        /// device rate stays 2500.
        /// </summary>
        public int DefaultBitRate
        {
            get => defaultBitRate;
            set
            {
                // Compares against the old default, so this test must run before defaultBitRate is
                // overwritten.
                if (DeviceBitRate == DefaultBitRate)
                {
                    DeviceBitRate = value;
                }
                defaultBitRate = value;
                this.OnPropertyChanged(nameof(DefaultBitRate));
            }
        }
        private int deviceBitRate = 1000;
        /// <summary>
        /// Held in thousands of the unit GetSelectedDeviceBitRate returns, and clamped into the
        /// MinBitRate to MaxBitRate range; an out-of-range value is replaced by the nearer bound,
        /// not rejected.
        /// </summary>
        public int DeviceBitRate
        {
            get => deviceBitRate;
            set
            {
                if (value > MaxBitRate)
                {
                    deviceBitRate = MaxBitRate;
                } else if (value < MinBitRate)
                {
                    deviceBitRate = MinBitRate;
                }
                else
                {
                    deviceBitRate = value;
                }
                this.OnPropertyChanged(nameof(DeviceBitRate));
            }
        }

        private bool useVideoDeviceEmbeddedAudio = true;
        /// <summary>
        /// The getter reports true only if the selected video device can capture audio, while the
        /// stored preference survives switching to a device without audio and applies again when a
        /// capable one is chosen.
        /// </summary>
        public bool UseVideoDeviceEmbeddedAudio
        {
            get => CanUseVideoDeviceEmbeddedAudio && useVideoDeviceEmbeddedAudio;
            set
            {
                useVideoDeviceEmbeddedAudio = value;
                // The audio selector's visibility depends on this flag, and the configuration
                // listener is told because GetSelectedAudioCaptureId changes with it.
                this.OnPropertyChanged(nameof(AudioSelectorVisibility));
                this.NotifyParamFieldChanged();
            }
        }

        /// <summary>
        /// Reads the device record stored as extra parameters on the selected video option; false
        /// when no video device is selected.
        /// </summary>
        public bool CanUseVideoDeviceEmbeddedAudio
        {
            get
            {
                if (!VideoDeviceField.HasSelection())
                {
                    return false;
                }
                var videoDevice = VideoDeviceField.Selected.GetExtraParams<OtherDeviceCaptureDeviceDto>();
                return videoDevice.capturesAudio;
            }
        }

        public Visibility EmbeddedAudioCheckboxVisibility => CanUseVideoDeviceEmbeddedAudio ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// The microphone picker is shown unless embedded audio is both possible and chosen.
        /// </summary>
        public Visibility AudioSelectorVisibility => !(CanUseVideoDeviceEmbeddedAudio && UseVideoDeviceEmbeddedAudio) ? Visibility.Visible : Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// All four properties are computed from the selected video device's audio capability, so
        /// each needs its own notification for bound controls to refresh.
        /// </summary>
        private void VideoDeviceSelectionChanged(object sender, int e)
        {
            OnPropertyChanged(nameof(EmbeddedAudioCheckboxVisibility));
            OnPropertyChanged(nameof(AudioSelectorVisibility));
            OnPropertyChanged(nameof(CanUseVideoDeviceEmbeddedAudio));
            OnPropertyChanged(nameof(UseVideoDeviceEmbeddedAudio));
        }

        /// <summary>
        /// Rebuilds the camera list from the native capture list and selects the first entry; an
        /// empty list leaves the options empty. Each option keeps the device record for the
        /// embedded-audio check.
        /// </summary>
        public void UpdateVideoDevices()
        {
            var videoDevicePtr = LiveRoomInterface.LiveRoom_NativeStreamGetVideoDeviceCaptureList();
            var devices = InteropHelpers.ConvertOtherDeviceList(videoDevicePtr);
            VideoDeviceField.Options.Clear();
            foreach (var device in devices)
            {
                VideoDeviceField.Options.Add(new NativeStreamProperty<int>(device.id, device.name, device));
            }
            if (VideoDeviceField.Options.Count > 0)
            {
                VideoDeviceField.SetSelected(VideoDeviceField.Options[0].Value);
            }
            
        }
        /// <summary>
        /// Same rebuild as for video devices, applied to the microphone list.
        /// </summary>
        public void UpdateAudioDevices()
        {
            var audioDevicePtr = LiveRoomInterface.LiveRoom_NativeStreamGetAudioDeviceCaptureList();
            var devices = InteropHelpers.ConvertOtherDeviceList(audioDevicePtr);
            AudioDeviceField.Options.Clear();
            foreach (var device in devices)
            {
                AudioDeviceField.Options.Add(new NativeStreamProperty<int>(device.id, device.name, device));
            }
            if (AudioDeviceField.Options.Count > 0)
            {
                AudioDeviceField.SetSelected(AudioDeviceField.Options[0].Value);
            }
        }

        /// <summary>
        /// Recomputes the default from the new pixel format and the resolution currently selected,
        /// so DeviceBitRate follows it unless the user changed it.
        /// </summary>
        private void OnPixelFormatChange(object sender, NativeStreamPixelFormat pixelFormat)
        {
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(GetSelectedResolutionSize(), pixelFormat);
        }

        /// <summary>
        /// Same as the pixel format handler, taking the new size and the currently selected pixel
        /// format.
        /// </summary>
        private void OnResolutionChange(object sender, int size)
        {
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(size, GetSelectedPixelFormat());
        }

        /// <summary>
        /// Returns -1 when no camera is selected.
        /// </summary>
        public int GetSelectedVideoCaptureId()
        {
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Value : -1;
        }

        public string GetSelectedCameraName()
        {
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Message : "";
        }

        /// <summary>
        /// Returns InvalidAudioCaptureId both when no microphone is selected and when the camera's
        /// embedded audio is used, so native code gets no separate microphone in that case.
        /// </summary>
        public int GetSelectedAudioCaptureId()
        {
            if (AudioDeviceField.Selected != null && !UseVideoDeviceEmbeddedAudio)
            {
                return AudioDeviceField.Selected.Value;
            }
            return InvalidAudioCaptureId;
        }

        /// <summary>
        /// Returns the microphone name even when embedded audio is in use; only the id reflects
        /// that choice.
        /// </summary>
        public string GetSelectedMicrophoneName()
        {
            return AudioDeviceField.Selected != null ? AudioDeviceField.Selected.Message : "";
        }

        /// <summary>
        /// Scales the stored value up by 1000, e.g. 4000 becomes 4,000,000.
        /// </summary>
        public int GetSelectedDeviceBitRate()
        {
            return deviceBitRate * 1000;
        }

        public double GetSelectedDeviceFrameRate()
        {
            return deviceFrameRate;
        }

        public int GetSelectedResolutionSize()
        {
            return DeviceResolutionField.ValueOr(1080);
        }

        /// <summary>
        /// Restores a saved configuration: devices are matched by display name, and a frame rate of
        /// zero or below becomes 30.
        /// </summary>
        public void SetFromConfiguration(NativeStreamDeviceConfiguration configuration)
        {
            VideoDeviceField.SetSelectedByMessage(configuration.CameraName);
            AudioDeviceField.SetSelectedByMessage(configuration.MicName);
            deviceFrameRate = configuration.Fps <= 0 ? DefaultDeviceFrameRate : configuration.Fps;
            this.OnPropertyChanged(nameof(DeviceFrameRate));

            // Picks the first quality at or above the stored one, e.g. 900 selects 1080 and 720
            // selects 720; above 2160 nothing matches and the resolution selection is left as it
            // was.
            foreach (var item in QualityValues)
            {
                if (configuration.Quality <= item.Value)
                {
                    DeviceResolutionField.SetSelected(item.Value);
                    break;
                }
            }
            // Runs after the resolution step so a stored rate replaces whatever default the
            // resolution handler produced. Dividing by 1000 undoes the scaling in
            // GetSelectedDeviceBitRate, e.g. 6,000,000 becomes 6000; setting the default equal
            // afterwards keeps the rate following later format and resolution changes.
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

        /// <summary>
        /// The range combo overrides whatever range GetSelection produced, which is FULL for custom
        /// and unspecified choices.
        /// </summary>
        public ColorSpacePrimitives GetSelectedColorspace()
        {
            var colorSpace = ColorspaceField.GetSelection();
            colorSpace.Range = ColorSpaceRangeField.ValueOr(ColorSpaceRange.LIMITED);
            return colorSpace;
        }

        public NativeStreamAudioChannelLayout GetSelectedAudioChannelLayout()
        {
            return AudioChannelLayoutField.ValueOr(NativeStreamAudioChannelLayout.LayoutStereo);
        }
    }

    /// <summary>
    /// Color space chooser made of a predefined-space combo plus primaries and transfer combos; the
    /// latter two count only when Custom is chosen.
    /// </summary>
    public class ColorSpaceSelectorContext : BaseDataContext
    {
        /// <summary>
        /// Option lists for the three combos; Custom must stay in the predefined list because
        /// SetSelected and GetSelection switch to the explicit primaries and transfer fields
        /// through it.
        /// </summary>
        private static readonly List<NativeStreamProperty<PredefinedColorSpace>> predefinedColorSpaces = new List<NativeStreamProperty<PredefinedColorSpace>>
        {
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec709_Gamma2_4, "Rec.709 / Gamma 2.4"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.DCI_P3_Gamma2_6, "DCI-P3 / Gamma 2.6"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.D65_P3_Gamma2_6, "D65-P3 / Gamma 2.6"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_Gamma2_4, "Rec.2020 / Gamma 2.4"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_HLG, "Rec.2020 / HLG*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.D65_P3_ST2084, "D65-P3 / ST.2084 (PQ)*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Rec2020_ST2084, "Rec.2020 / ST.2084 (PQ)*"),
            new NativeStreamProperty<PredefinedColorSpace>(PredefinedColorSpace.Custom, "Custom"),
        };

        private static readonly List<NativeStreamProperty<ColorSpacePrimaries>> predefinedPrimaries = new List<NativeStreamProperty<ColorSpacePrimaries>>
        {
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.BT709, "Rec.709"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST431, "P3-DCI"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST432, "P3-D65"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.BT2020, "Rec.2020"),
            new NativeStreamProperty<ColorSpacePrimaries>(ColorSpacePrimaries.SMPTEST428, "CIE-XYZ"),
        };
        private static readonly List<NativeStreamProperty<ColorSpaceTransfer>> predefinedTransferFunctions = new List<NativeStreamProperty<ColorSpaceTransfer>>
        {
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.IEC61966_2_1, "sRGB"),
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.GAMMA22, "Gamma 2.2"),
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.BT709, "Gamma 2.4 (BT. 1886)"),
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.GAMMA26, "Gamma 2.6"),
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.ARIB_STD_B67, "HLG*"),
            new NativeStreamProperty<ColorSpaceTransfer>(ColorSpaceTransfer.SMPTEST2084, "ST.2084 (PQ)*"),
        };

        /// <summary>
        /// The predefined handler is attached before its initial selection is set; the primaries
        /// and transfer fields start on their first option, Rec.709 and sRGB, so Custom has usable
        /// values from the start.
        /// </summary>
        public ColorSpaceSelectorContext(PredefinedColorSpace initialSelection = PredefinedColorSpace.Rec709_Gamma2_4)
        {
            PredefinedColorSpaceField = new NativeStreamComboField<PredefinedColorSpace>(predefinedColorSpaces);
            PredefinedColorSpaceField.SelectedChanged += OnPrimitiveChange;
            PredefinedColorSpaceField.SetSelected(initialSelection);

            PrimariesField = new NativeStreamComboField<ColorSpacePrimaries>(predefinedPrimaries);
            PrimariesField.SelectedChanged += OnPrimitiveChange;
            PrimariesField.Selected = PrimariesField.Options[0];

            TransferFunctionField = new NativeStreamComboField<ColorSpaceTransfer>(predefinedTransferFunctions);
            TransferFunctionField.SelectedChanged += OnPrimitiveChange;
            TransferFunctionField.Selected = TransferFunctionField.Options[0];
        }

        /// <summary>
        /// Selects the first predefined space whose native primitives have the same primaries and
        /// transfer, ignoring range and matrix; without a match it switches to Custom and sets the
        /// two explicit fields.
        /// </summary>
        public void SetSelected(ColorSpacePrimitives colorSpace)
        {
            // The map comes from a per-instance cache, so repeated calls make the native lookups
            // only once.
            var predefinedColorSpaceMap = GetPrimitivesForPredefinedColorSpace();
            PredefinedColorSpace? matchingPredefinedColorSpace = null;
            foreach (var kvp in predefinedColorSpaceMap)
            {
                if (kvp.Value.Primaries == colorSpace.Primaries &&
                    kvp.Value.Transfer == colorSpace.Transfer)
                {
                    matchingPredefinedColorSpace = kvp.Key;
                    break;
                }
            }
            if (matchingPredefinedColorSpace.HasValue)
            {
                PredefinedColorSpaceField.SetSelected(matchingPredefinedColorSpace.Value);
            }
            else
            {
                PredefinedColorSpaceField.SetSelected(PredefinedColorSpace.Custom);
                PrimariesField.SetSelected(colorSpace.Primaries);
                TransferFunctionField.SetSelected(colorSpace.Transfer);
            }
        }

        /// <summary>
        /// Predefined spaces are resolved through native code. Custom builds primitives from the
        /// two fields with FULL range and a matrix looked up from the primaries. With no usable
        /// selection every component is UNSPECIFIED with FULL range.
        /// </summary>
        public ColorSpacePrimitives GetSelection()
        {
            if (PredefinedColorSpaceField.Selected != null)
            {
                if (PredefinedColorSpaceField.Selected.Value != PredefinedColorSpace.Custom)
                {
                    return LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpaceField.Selected.Value);
                }
                else
                if (PrimariesField.Selected != null && TransferFunctionField.Selected != null)
                {
                    return new ColorSpacePrimitives
                    {
                        Primaries = PrimariesField.Selected.Value,
                        Range = ColorSpaceRange.FULL,
                        Transfer = TransferFunctionField.Selected.Value,
                        Matrix = LiveRoomInterface.LiveRoom_ColorSpaceGetYUVMatrixForPrimaries(PrimariesField.Selected.Value),
                    };
                }
            }
            return new ColorSpacePrimitives
            {
                Primaries = ColorSpacePrimaries.UNSPECIFIED,
                Range = ColorSpaceRange.FULL,
                Transfer = ColorSpaceTransfer.UNSPECIFIED,
                Matrix = ColorSpaceMatrix.UNSPECIFIED,
            };
        }


        /// <summary>
        /// True for any non-Custom predefined selection, and for Custom only when both primaries
        /// and transfer are selected; the same cases in which GetSelection returns specified
        /// values.
        /// </summary>
        public bool HasSelection()
        {
            return PredefinedColorSpaceField.Selected != null &&
                    ((PredefinedColorSpaceField.Selected.Value != PredefinedColorSpace.Custom) ||
                     (
                        PredefinedColorSpaceField.Selected.Value == PredefinedColorSpace.Custom
                        && PrimariesField.Selected != null
                        && TransferFunctionField.Selected != null
                     )
                    );
        }

        public event EventHandler SelectedChanged;

        /// <summary>
        /// Forwards a change in any of the three combos as one SelectedChanged, passing the combo
        /// as sender and no event data.
        /// </summary>
        private void OnPrimitiveChange<T>(object sender, T e)
        {
            SelectedChanged?.Invoke(sender, null);
        }

        public NativeStreamComboField<PredefinedColorSpace> PredefinedColorSpaceField { get; set; }
        public NativeStreamComboField<ColorSpacePrimaries> PrimariesField { get; set; }
        public NativeStreamComboField<ColorSpaceTransfer> TransferFunctionField { get; set; }

        private Dictionary<PredefinedColorSpace, ColorSpacePrimitives> cachedPredefinedPrimitives = null;
        /// <summary>
        /// Built on first call by asking native code for the primitives of every value in the
        /// PredefinedColorSpace enum, Custom included, and kept for the life of this instance.
        /// </summary>
        private Dictionary<PredefinedColorSpace, ColorSpacePrimitives> GetPrimitivesForPredefinedColorSpace()
        {
            if (cachedPredefinedPrimitives == null)
            {
                var enumValues = Enum.GetValues(typeof(PredefinedColorSpace));
                cachedPredefinedPrimitives = new Dictionary<PredefinedColorSpace, ColorSpacePrimitives>();
                foreach (PredefinedColorSpace colorSpace in enumValues)
                {
                    var primitives = LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(colorSpace);
                    cachedPredefinedPrimitives.Add(colorSpace, primitives);
                }
            }
            return cachedPredefinedPrimitives;
        }
    }

}
