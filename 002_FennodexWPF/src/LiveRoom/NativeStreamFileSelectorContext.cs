/*
 * Backs a WPF stream-source selector. It holds the chosen local file or URL, asks the native layer
 * for the media's metadata, and exposes combo-box fields and bound properties for resolution,
 * pixel format, sample rate, channel layout, frame rate, bit rate, color space and playback
 * privileges. CheckVideoFile fills in source-derived defaults on the dispatcher's thread,
 * SetFromConfiguration restores saved choices, and the Get* methods read back the values to
 * stream. Resolution and pixel-format changes recompute the default bit rate. That new default
 * replaces the user's bit rate only while the user's value still equals the old default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Controls;

using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    /*
     * Implements the behaviors and validation logic for Stream Selector controls.
     * ie file resolution combo box, file selection
     */
    public class NativeStreamFileSelectorContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Thread whose synchronous Invoke runs the toasts and property updates in CheckVideoFile.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// Makes SetFromConfiguration force the OnlyLocal playback privilege.
        /// </summary>
        private bool streamOnly;
        /// <summary>
        /// When set, IsURLSelection stays false even for a URL selection type.
        /// </summary>
        private bool shiftIo;

        /// <summary>
        /// Builds each combo field from its static option array. It subscribes the resolution and
        /// pixel-format fields so that a change to either recomputes DefaultFileBitRate.
        /// selectionType is written straight to the field, so no PropertyChanged is raised during
        /// construction.
        /// </summary>
        public NativeStreamFileSelectorContext(bool streamOnly, FileSelectionType selectionType, Dispatcher dispatcher, bool shiftIo = false)
        {

            this.dispatcher = dispatcher;

            FileResolutionField = new NativeStreamComboField<int>(QualityValues);
            FileResolutionField.SelectedChanged += OnFileResolutionChange;
            AudioSampleRateField = new NativeStreamComboField<int>(SampleRateValues);
            AudioChannelLayoutField = new NativeStreamComboField<NativeStreamAudioChannelLayout>(ChannelLayoutValues);
            VideoPixelFormatField = new NativeStreamComboField<NativeStreamPixelFormat>(PixelFormatValues);
            VideoPixelFormatField.SelectedChanged += this.OnPixelFormatChange;
            PlaybackControlPrivilegeField = new NativeStreamComboField<PlaybackControlPrivileges>(PlaybackControlPrivilegesValues);
            UseHardwareAcceleration = false;

            this.streamOnly = streamOnly;
            this.selectionType = selectionType;
            this.shiftIo = shiftIo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the names are plain strings and
        /// must match the bound property names.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public NativeStreamComboField<int> FileResolutionField { get; set; }
        public NativeStreamComboField<int> AudioSampleRateField { get; set; }
        public NativeStreamComboField<NativeStreamAudioChannelLayout> AudioChannelLayoutField { get; set; }
        public NativeStreamComboField<NativeStreamPixelFormat> VideoPixelFormatField { get; set; }
        public NativeStreamComboField<PlaybackControlPrivileges> PlaybackControlPrivilegeField { get; set; }

        private FileSelectionType selectionType = FileSelectionType.LocalFile;

        public FileSelectionType SelectionType
        { 
            get => selectionType;

            set
            {
                selectionType = value;
                // The two Is*Selection flags have no setter of their own, so they are announced
                // here whenever the type changes.
                OnPropertyChanged("SelectionType");
                OnPropertyChanged("IsLocalFileSelection");
                OnPropertyChanged("IsURLSelection");
            }
        }

        public bool IsLocalFileSelection { get => SelectionType == FileSelectionType.LocalFile; }
        /// <summary>
        /// With shiftIo on, a URL selection makes both this flag and IsLocalFileSelection false.
        /// </summary>
        public bool IsURLSelection { get => SelectionType == FileSelectionType.URL && !ShiftIo; }

        private bool useHardwareAcceleration = false;
        public bool UseHardwareAcceleration { 
            get => useHardwareAcceleration;
            set
            {
                useHardwareAcceleration = value;
                OnPropertyChanged("UseHardwareAcceleration");
            }
        }

        private bool isHardwareAccelerationAvailable = false;
        public bool IsHardwareAccelerationAvailable
        {
            get => isHardwareAccelerationAvailable;
            set
            {
                isHardwareAccelerationAvailable = value;
                OnPropertyChanged("IsHardwareAccelerationAvailable");
            }
        }

        /// <summary>
        /// Queries native metadata for filename. On success it makes the file the selection and
        /// refreshes the source defaults; it returns false when the native call fails, optionally
        /// showing an error toast. setSelected is passed to each SetDefaultValue and also decides
        /// whether the frame rate and hardware-acceleration choice are reset.
        /// </summary>
        public bool CheckVideoFile(string filename, bool setSelected = true, bool showErrorToastOnFail = true)
        {
            // A repeat check with setSelected false skips the native query. fileNameWasChecked is
            // cleared whenever SelectedFilePathOrURL is assigned.
            if (fileNameWasChecked && !setSelected)
            {
                return true;
            }

            int w, h, sampleRate, bitRate;
            double fps;
            LegacyColorSpace colorSpace;
            NativeStreamPixelFormat bestPixelFormat;
            NativeStreamAudioChannelLayout channelLayout;
            bool hardwareAccelerationAvailable;
            if (!LiveRoom_NativeStreamFileGetMetadata(filename, out w, out h, out fps, out bestPixelFormat, out sampleRate, out channelLayout, out colorSpace, out hardwareAccelerationAvailable))
            {
                // A failed query leaves the previous path in place but marks it as unchecked.
                fileNameWasChecked = false;
                if (showErrorToastOnFail)
                {
                    dispatcher.Invoke(() => ToastPopup.Error("It looks like there's something wrong with the selected media. Please check it and try again.", closeable: true, seconds: 3));
                }

                return false;
            }

            // Invoke is synchronous, so every update below finishes before
            // avoidOverridingConfigBitrate is cleared and the method returns.
            dispatcher.Invoke(() =>
            {
                SelectedFilePathOrURL = filename;
                // Must follow the assignment above, because the SelectedFilePathOrURL setter
                // clears this flag.
                fileNameWasChecked = true;
                // Assigning through the property also overwrites the shown FileFrameRate. Writing
                // only the backing field keeps a user-entered rate while changing the default it
                // is compared against. The property path is still taken when no rate has been set
                // yet (0.0).
                if (setSelected || fileFrameRate == 0.0)
                {
                    DefaultFileFrameRate = fps;
                }
                else
                {
                    defaultFileFrameRate = fps;
                }

                // ColorSpaceValues has entries only for BT709 and BT2020, so this lookup expects
                // the reported color space to be one of them.
                DefaultColorSpace = ColorSpaceValues[colorSpace];

                AudioSampleRateField.SetDefaultValue(sampleRate, "Default for source (" + sampleRate + ")", setSelected);
                VideoPixelFormatField.SetDefaultValue(bestPixelFormat, "Default for source (" + VideoPixelFormatField.GetValueMessage(bestPixelFormat) + ")", setSelected);
                AudioChannelLayoutField.SetDefaultValue(channelLayout, "Default for source (" + AudioChannelLayoutField.GetValueMessage(channelLayout) + ")", setSelected);


                // Picks the smallest preset at or above the source height: 360 gives 480, 600
                // gives 720, 1080 gives 1080, and 1440 or more gives 2160.
                if (h <= 480)
                {
                    FileResolutionField.SetDefaultValue(480, "Default for source (480p)", setSelected);
                }
                else if (h <= 720)
                {
                    FileResolutionField.SetDefaultValue(720, "Default for source (720p)", setSelected);
                }
                else if (h <= 1080)
                {
                    FileResolutionField.SetDefaultValue(1080, "Default for source (1080p)", setSelected);
                }
                else
                {
                    FileResolutionField.SetDefaultValue(2160, "Default for source (4k)", setSelected);
                }

                // A fresh selection turns hardware acceleration off, but availability is refreshed
                // from the metadata either way.
                if (setSelected)
                {
                    UseHardwareAcceleration = false;
                }

                IsHardwareAccelerationAvailable = hardwareAccelerationAvailable;
            });
            // Once a file is checked, later resolution or pixel-format changes may again replace a
            // bit rate restored by SetFromConfiguration.
            avoidOverridingConfigBitrate = false;

            return true;
        }

        /// <summary>
        /// Stays BT709 until a checked file reports its color space.
        /// </summary>
        private NativeStreamProperty<LegacyColorSpace> defaultColorSpace = ColorSpaceValues[LegacyColorSpace.BT709];

        public NativeStreamProperty<LegacyColorSpace> DefaultColorSpace
        {
            get => defaultColorSpace;
            set
            {
                defaultColorSpace = value;
                OnPropertyChanged("DefaultColorSpace");
            }
        }

        /// <summary>
        /// True only between a successful CheckVideoFile and the next path assignment.
        /// </summary>
        private bool fileNameWasChecked = false;
        private string selectedFilePathOrUrl = "";
        public string SelectedFilePathOrURL
        {
            get => selectedFilePathOrUrl;
            set
            {
                // Setting a path always invalidates the previous check and re-derives FileName
                // using the current SelectionType, so SelectionType should be set before the path.
                selectedFilePathOrUrl = value;
                fileNameWasChecked = false;
                SetFileNameFromPathOrURL(selectedFilePathOrUrl);
                OnPropertyChanged("SelectedFilePathOrURL");
                OnPropertyChanged("FileNameIsSelected");
                OnPropertyChanged("FileNameIsNotSelected");
            }
        }

        /// <summary>
        /// For a local file, FileName becomes the last path component. For an absolute URL it
        /// becomes the quoted filename from ParseShiftIOFileName when the host contains
        /// cloudfront.net, otherwise the last URL segment. A URL that fails to parse leaves
        /// FileName unchanged, and an empty or null input always clears it.
        /// </summary>
        private void SetFileNameFromPathOrURL(string filePathOrURL)
        {
            try
            {
                switch (SelectionType)
                {
                    case FileSelectionType.LocalFile:
                        FileName = Path.GetFileName(filePathOrURL);
                        break;
                    case FileSelectionType.URL:
                        if (Uri.TryCreate(filePathOrURL, UriKind.Absolute, out Uri uri))
                        {
                            if (uri.Host.Contains("cloudfront.net"))
                            {
                                FileName = ParseShiftIOFileName(filePathOrURL);
                            }
                            else if (uri.Segments.Length > 0)
                            {
                                FileName = uri.Segments.Last();
                            }
                        }
                        break;
                }

                if (string.IsNullOrEmpty(filePathOrURL)) FileName = "";

            }
            catch (ArgumentException)
            {
                // An ArgumentException during name extraction is only logged, and FileName keeps
                // whatever value it had.
                Logger.Error("Failed to get file name from path or URL");
            }
        }

        private string previousSelectedFileName = "";
        /// <summary>
        /// Plain value holder; it raises no change notification.
        /// </summary>
        public string PreviousSelectedFileName
        {
            get => previousSelectedFileName;
            set
            {
                previousSelectedFileName = value;
            }
        }


        private bool importing = false;
        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        public bool Importing
        {
            get => importing;
            set
            {
                importing = value;
            }
        }

        /// <summary>
        /// Only the empty string counts as no selection.
        /// </summary>
        public bool FileNameIsSelected { get => selectedFilePathOrUrl != ""; }
        public bool FileNameIsNotSelected { get => !FileNameIsSelected; }

        private double defaultFileFrameRate = 0.0;
        /// <summary>
        /// Write-only. Setting it also pushes the new default into FileFrameRate through that
        /// property's validating setter.
        /// </summary>
        public double DefaultFileFrameRate
        {
            set
            {
                defaultFileFrameRate = value;
                FileFrameRate = defaultFileFrameRate.ToString();
            }
        }

        /// <summary>
        /// Set by SetFromConfiguration when a saved bit rate is restored, which makes
        /// DefaultFileBitRate ignore recomputed values; CheckVideoFile clears it.
        /// </summary>
        public bool avoidOverridingConfigBitrate = false;
        private double fileFrameRate = 0.0;
        public string FileFrameRate
        {
            // Shown with two decimals, so 29.97002 appears as 29.97.
            get => fileFrameRate.ToString("F2");
            set
            {
                // Unparseable or non-positive input falls back to the source default: with a 30
                // fps default, both "abc" and "-5" leave 30. The notification is raised even then,
                // so a bound text box shows the fallback.
                if (!double.TryParse(value, out fileFrameRate))
                {
                    fileFrameRate = defaultFileFrameRate;
                }

                if (fileFrameRate <= 0.0)
                {
                    fileFrameRate = defaultFileFrameRate;
                }

                OnPropertyChanged("FileFrameRate");
            }
        }

        private int defaultFileBitRate = 1000;
        public int DefaultFileBitRate
        {
            get => defaultFileBitRate;
            set
            {
                // A bit rate that still equals the old default follows the new one, while a custom
                // value is kept. With default 1000 and FileBitRate 1000, setting 2500 moves both
                // to 2500, but a FileBitRate of 1800 stays 1800.
                if (!avoidOverridingConfigBitrate)
                {
                    if (FileBitRate == DefaultFileBitRate)
                    {
                        FileBitRate = value;
                    }

                    defaultFileBitRate = value;
                }

                OnPropertyChanged("DefaultFileBitRate");
            }
        }

        /// <summary>
        /// Bounds come from NativeStreamSelectorUtils and are used by the FileBitRate clamp.
        /// </summary>
        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;
        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;

        private int fileBitRate = 1000;
        public int FileBitRate
        {
            get => fileBitRate;
            set
            {
                // Clamps into [MinBitRate, MaxBitRate]; the value is in the units that
                // GetSelectedFileBitRate later multiplies by 1000.
                if (value > MaxBitRate)
                {
                    fileBitRate = MaxBitRate;
                }
                else if (value < MinBitRate)
                {
                    fileBitRate = MinBitRate;
                }
                else
                {
                    fileBitRate = value;
                }

                OnPropertyChanged("FileBitRate");
            }
        }

        /// <summary>
        /// The entries appear in combo order; the first entry carries the source-default label.
        /// </summary>
        public static NativeStreamProperty<int>[] QualityValues = {
            new NativeStreamProperty<int>(2160, "Default for source"),
            new NativeStreamProperty<int>(480, "480p"),
            new NativeStreamProperty<int>(720, "720p"),
            new NativeStreamProperty<int>(1080, "1080p"),
            new NativeStreamProperty<int>(2160, "4k")
        };

        /// <summary>
        /// 0 is the value of the "Same as source" entry.
        /// </summary>
        public static NativeStreamProperty<int>[] SampleRateValues = {
            new NativeStreamProperty<int>(0, "Same as source"),
            new NativeStreamProperty<int>(8000, "8000"),
            new NativeStreamProperty<int>(11025, "11025"),
            new NativeStreamProperty<int>(22050, "22050"),
            new NativeStreamProperty<int>(44100, "44100"),
            new NativeStreamProperty<int>(48000, "48000"),
            new NativeStreamProperty<int>(88200, "88200"),
            new NativeStreamProperty<int>(96000, "96000"),
            new NativeStreamProperty<int>(176400, "176400"),
            new NativeStreamProperty<int>(192000, "192000"),
        };

        public static NativeStreamProperty<NativeStreamAudioChannelLayout>[] ChannelLayoutValues = {
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutStereo, "Same as source"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutMono, "Mono"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutStereo, "Stereo"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.Layout5Point1, "5.1"),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.Layout7Point1, "7.1")
        };

        public static NativeStreamProperty<NativeStreamPixelFormat>[] PixelFormatValues = {
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P8, "Default for source"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P8, "8-bit 4:2:0"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P8, "8-bit 4:2:2"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P8, "8-bit 4:4:4"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P10, "10-bit 4:2:0"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P10, "10-bit 4:2:2"),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P10, "10-bit 4:4:4")
        };

        public static readonly Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>> ColorSpaceValues = new Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>>()
        {
            { LegacyColorSpace.BT709, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT709, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT709)) },
            { LegacyColorSpace.BT2020, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT2020, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT2020)) }
        };

        public static NativeStreamProperty<PlaybackControlPrivileges>[] PlaybackControlPrivilegesValues = {
            new NativeStreamProperty<PlaybackControlPrivileges>(PlaybackControlPrivileges.AllParticipants, "All participants"),
            new NativeStreamProperty<PlaybackControlPrivileges>(PlaybackControlPrivileges.OnlyLocal, "You only")
        };

        public double GetSelectedFileFrameRate()
        {
            // A rate within 0.01 of the source default is reported as 0.0. With default 29.97, an
            // entered 29.975 gives 0.0, while 25 gives 25.
            var isDefaultFps = Math.Abs(fileFrameRate - defaultFileFrameRate) < 0.01;
            if (isDefaultFps) return 0.0;
            return fileFrameRate;
        }

        public int GetSelectedAudioSampleRate()
        {
            return AudioSampleRateField.Selected.Value;
        }

        public int GetSelectedFileBitRate()
        {
            // Multiplies by 1000, the inverse of the division in SetFromConfiguration; 2500
            // becomes 2500000.
            return fileBitRate * 1000;
        }

        public NativeStreamAudioChannelLayout GetSelectedAudioChannelLayout()
        {
            return AudioChannelLayoutField.Selected.Value;
        }

        public NativeStreamPixelFormat GetSelectedPixelFormat()
        {
            return VideoPixelFormatField.Selected.Value;
        }

        public int GetSelectedFileResolutionSize()
        {
            return FileResolutionField.Selected.Value;
        }

        public PlaybackControlPrivileges GetSelectedPlaybackControlPrivileges()
        {
            return PlaybackControlPrivilegeField.Selected.Value;
        }

        public LegacyColorSpace GetDefaultColorSpace()
        {
            return DefaultColorSpace.Value;
        }

        public bool GetUseHardwareAcceleration()
        {
            return UseHardwareAcceleration;
        }

        /// <summary>
        /// Restores a saved configuration into the fields. An empty Path keeps the current
        /// selection. Frame rate goes through the validating setter, and streamOnly overrides the
        /// saved playback privilege with OnlyLocal.
        /// </summary>
        public void SetFromConfiguration(NativeStreamFileConfiguration configuration)
        {
            if (configuration.Path != "")
            {
                SelectedFilePathOrURL = configuration.Path;
            }

            FileResolutionField.SetSelected(configuration.Quality);
            VideoPixelFormatField.SetSelected(configuration.PixelFormat);
            FileFrameRate = configuration.Fps.ToString();
            AudioSampleRateField.SetSelected(configuration.AudioSampleRate);
            AudioChannelLayoutField.SetSelected(configuration.AudioChannels);
            PlaybackControlPrivilegeField.SetSelected(streamOnly ? PlaybackControlPrivileges.OnlyLocal : configuration.PlaybackPrivileges);

            UseHardwareAcceleration = configuration.UseHardwareAcceleration;

            // Recomputes the default bit rate for the restored quality and the current
            // pixel-format selection before any saved bit rate is applied.
            OnFileResolutionChange(null, configuration.Quality);

            // A positive saved rate is divided by 1000 with truncation, so 2500500 gives 2500. It
            // is written to the backing field, which skips the follow-the-default rule, and is
            // then shielded from recomputation by avoidOverridingConfigBitrate. Because this runs
            // after the recomputation above, the saved value wins.
            if (configuration.BitRate > 0)
            {
                defaultFileBitRate = configuration.BitRate / 1000;
                FileBitRate = DefaultFileBitRate;
                avoidOverridingConfigBitrate = true;
            }
        }

        private void OnPixelFormatChange(object sender, NativeStreamPixelFormat pixelFormat)
        {
            // Each handler pairs the changed value with the other field's current selection, so
            // the default bit rate reflects both resolution and pixel format.
            DefaultFileBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(FileResolutionField.Selected.Value, pixelFormat);
        }

        private void OnFileResolutionChange(object sender, int resolution)
        {
            DefaultFileBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(resolution, VideoPixelFormatField.Selected.Value);
        }

        public bool StreamOnly { get
            {
                return streamOnly;
            }
        }

        public bool ShiftIo
        {
            get => shiftIo;
        }

        private string fileName = string.Empty;
        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// URL-decodes the input and returns the text inside filename="..." when exactly one such
        /// match exists. With no match or several, it returns the original, still-encoded url. The
        /// lazy group stops at the first closing quote; for ...filename%3D%22clip.mp4%22 the
        /// decoded text holds filename="clip.mp4", giving clip.mp4.
        /// </summary>
        public static string ParseShiftIOFileName(string url)
        {
            var decodedUrl = HttpUtility.UrlDecode(url);

            string pattern = "filename=\\\"(?<filename>.*?)\\\"";
            var re = new Regex(pattern);
            var matches = re.Matches(decodedUrl);
            return matches.Count == 1 ? matches[0].Groups["filename"].ToString() : url;
        }
    }
}
