/*
 * Builds the selectable capture settings for a device stream (video and audio device, pixel
 * format, channel layout, colour space and range, resolution, frame rate, bit rate) and exposes
 * them to WPF binding through INotifyPropertyChanged. The constructor fills each combo field from
 * the static option tables, picks defaults, loads device lists from LiveRoomInterface, then hooks
 * SelectedChanged so later edits raise ConfigurationFieldChanged. Pixel format and resolution
 * changes recompute DefaultBitRate, which carries DeviceBitRate along only while the user has left
 * it at the default. The GetSelected methods read the state back, and SetFromConfiguration
 * restores it from a saved configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using Fennodex.UI.NativeMethods;
using Fennodex.UI.NativeMethods.Configuration;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
	public class NativeStreamElgatoSelectorContext : INotifyPropertyChanged
	{
	    /// <summary>
	    /// Fallback used whenever a frame rate is unparsable or not positive, both from the UI
	    /// string and from a saved configuration.
	    /// </summary>
	    private const double DefaultDeviceFrameRate = 30.0;

        #region General Selectors

	    public static NativeStreamProperty<StreamPixelFormat>[] PixelFormatValues =
	    {
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV420P8, NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV420P8) ),
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV422P8,  NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV422P8) ),
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV444P8,  NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV444P8)),
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV420P10, NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV420P10)),
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV422P10, NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV422P10)),
            new NativeStreamProperty<StreamPixelFormat>(StreamPixelFormat.YUV444P10, NativeStreamSelectorUtils.GetPixelFormatName(StreamPixelFormat.YUV444P10))
        };

        public static NativeStreamProperty<StreamAudioChannelLayout>[] ChannelLayoutValues =
        {
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.LayoutMono, "Mono"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.LayoutStereo, "Stereo"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.Layout5Point1, "5.1"),
            new NativeStreamProperty<StreamAudioChannelLayout>(StreamAudioChannelLayout.Layout7Point1, "7.1")
        };

        public static NativeStreamProperty<VideoRange>[] ColorSpaceRangeValues =
        {
            new NativeStreamProperty<VideoRange>(VideoRange.LIMITED, "Legal (Video)"),
            new NativeStreamProperty<VideoRange>(VideoRange.FULL, "Full"),
        };

        public static NativeStreamProperty<StreamVideoQuality>[] QualityValues =
        {
            new NativeStreamProperty<StreamVideoQuality>(StreamVideoQuality.Q480p, "480p"),
            new NativeStreamProperty<StreamVideoQuality>(StreamVideoQuality.Q720p, "720p"),
            new NativeStreamProperty<StreamVideoQuality>(StreamVideoQuality.Q1080p, "1080p"),
            new NativeStreamProperty<StreamVideoQuality>(StreamVideoQuality.Q2160p, "4K")
        };


	    public static readonly Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>> ColorSpaceValues =
	        new Dictionary<LegacyColorSpace, NativeStreamProperty<LegacyColorSpace>>()
	        {
	            {LegacyColorSpace.BT709, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT709, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT709))},
                {LegacyColorSpace.BT2020, new NativeStreamProperty<LegacyColorSpace>(LegacyColorSpace.BT2020, NativeStreamSelectorUtils.GetColorSpaceName(LegacyColorSpace.BT2020))},
	        };
        #endregion
	    
	    public NativeStreamComboField<int> VideoDeviceField { get; set; }
        public NativeStreamComboField<int> AudioDeviceField { get; set; }
        public NativeStreamComboField<StreamPixelFormat> PixelFormatField { get; set; }
        public NativeStreamComboField<StreamAudioChannelLayout> AudioChannelLayoutField { get; set; }
        public ColorSpaceSelectorContext ColorspaceField { get; set; }
        public NativeStreamComboField<VideoRange> ColorSpaceRangeField { get; set; }
        // device capture parameters
        public NativeStreamComboField<StreamVideoQuality> DeviceResolutionField { get; set; }
        /// <summary>
        /// Starts equal to DefaultDeviceFrameRate so the bound text reads "30.00" before anything
        /// is set.
        /// </summary>
        private double deviceFrameRate = 30.0;
	    /// <summary>
	    /// String-typed so a text box can bind directly; the getter formats with two decimals, so
	    /// 29.97 shows as "29.97" and 30 as "30.00".
	    /// </summary>
	    public string DeviceFrameRate
	    {
	        get { return deviceFrameRate.ToString("F2"); }
	        set
	        {
	            // TryParse writes into the backing field directly; on failure it leaves 0 there,
	            // which is replaced by the default straight away.
	            if ( !double.TryParse( value, out deviceFrameRate ) )
	            {
	                deviceFrameRate = DefaultDeviceFrameRate;
	            }

	            if ( deviceFrameRate <= 0 )
	            {
	                deviceFrameRate = DefaultDeviceFrameRate;
	            }
                OnPropertyChanged( "DeviceFrameRate" );
            }
	    }

        public static int MaxBitRate { get { return NativeStreamSelectorUtils.MaxBitRate; } }
        public static int MinBitRate { get { return NativeStreamSelectorUtils.MinBitRate; } }
        
	    /// <summary>
	    /// Both bit rates start at 1000 so they are equal, which lets the first DefaultBitRate
	    /// update carry DeviceBitRate with it.
	    /// </summary>
	    private int defaultBitRate = 1000;
	    public int DefaultBitRate
	    {
	        get { return defaultBitRate; }
	        set
	        {
	            // The comparison uses the old default before it is overwritten: with default 1000,
	            // device 1000 and a new default of 2500, the device follows to 2500; if the user
	            // had set the device to 1800 it stays at 1800.
	            if ( DeviceBitRate == DefaultBitRate )
	            {
	                DeviceBitRate = value;
	            }
	            defaultBitRate = value;
	            OnPropertyChanged( "DefaultBitRate" );
	        }
	    }

        private int deviceBitRate = 1000;
	    /// <summary>
	    /// Held in thousands of bits per second (GetSelectedDeviceBitRate multiplies by 1000) and
	    /// clamped into [MinBitRate, MaxBitRate], so an out-of-range entry is stored as the nearest
	    /// bound rather than rejected.
	    /// </summary>
	    public int DeviceBitRate
	    {
	        get { return deviceBitRate; }
	        set
	        {
	            if ( value > MaxBitRate )
	            {
	                deviceBitRate = MaxBitRate;
	            }
	            else if ( value < MinBitRate )
	            {
	                deviceBitRate = MinBitRate;
	            }
	            else
	            {
	                deviceBitRate = value;
	            }
                OnPropertyChanged( "DeviceBitRate" );
            }
	    }


        /// <summary>
        /// Builds every field and default before attaching any handler, so selections made here do
        /// not reach NotifyParamFieldChanged or the bit-rate handlers.
        /// </summary>
        public NativeStreamElgatoSelectorContext()
        {
            VideoDeviceField = new NativeStreamComboField<int>();
            AudioDeviceField = new NativeStreamComboField<int>();

            PixelFormatField = new NativeStreamComboField<StreamPixelFormat>( PixelFormatValues );
            PixelFormatField.SetSelected( StreamPixelFormat.YUV420P8 );

            AudioChannelLayoutField = new NativeStreamComboField<StreamAudioChannelLayout>( ChannelLayoutValues );
            AudioChannelLayoutField.SetSelected( StreamAudioChannelLayout.LayoutStereo );

            ColorspaceField = new ColorSpaceSelectorContext(PredefinedColorSpace.Rec709_BT1886);
            ColorspaceField.SetSelected(LiveRoomInterface.LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_BT1886));

            ColorSpaceRangeField = new NativeStreamComboField<VideoRange>( ColorSpaceRangeValues );
            ColorSpaceRangeField.SetSelected( VideoRange.LIMITED );

            DeviceResolutionField = new NativeStreamComboField<StreamVideoQuality>(QualityValues);
            DeviceResolutionField.SetSelected( StreamVideoQuality.Q1080p);


            // Called by hand because the handler is not attached yet; this seeds DefaultBitRate,
            // and through it DeviceBitRate, from the 1080p and YUV420P8 defaults.
            OnPixelFormatChange( null, PixelFormatField.Selected.Value );

            UpdateVideoDevices();
            UpdateAudioDevices();

            PixelFormatField.SelectedChanged                     += NotifyParamFieldChanged;
            PixelFormatField.SelectedChanged                     += OnPixelFormatChange;
            AudioChannelLayoutField.SelectedChanged              += NotifyParamFieldChanged;
            ColorspaceField.SelectedChanged                      += NotifyParamFieldChanged;
            ColorSpaceRangeField.SelectedChanged                 += NotifyParamFieldChanged;
            VideoDeviceField.SelectedChanged                     += NotifyParamFieldChanged;
            // The embedded-audio properties are computed from the selected video device, so a
            // device change has to re-raise them for bindings to refresh.
            VideoDeviceField.SelectedChanged += VideoDeviceSelectionChanged;
            AudioDeviceField.SelectedChanged                     += NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged                += NotifyParamFieldChanged;
            DeviceResolutionField.SelectedChanged                += OnResolutionChange;

            ConfigurationFieldChanged?.Invoke( null, null );
            
        }

        private void VideoDeviceSelectionChanged(object sender, int e)
        {
            OnPropertyChanged("EmbeddedAudioCheckboxVisibility");
            OnPropertyChanged("AudioSelectorVisibility");
            OnPropertyChanged("CanUseVideoDeviceEmbeddedAudio");
            OnPropertyChanged("UseVideoDeviceEmbeddedAudio");
        }

        /// <summary>
        /// Lists only capture devices whose name matches the pattern below and selects the first
        /// match; with no match the list is left empty.
        /// </summary>
        public void UpdateVideoDevices()
        {
            var devicesPtr = LiveRoomInterface.LiveRoom_GetVideoDeviceCaptureList(false);
            var deviceList = InteropHelpers.ConvertDeviceList(devicesPtr);
            
            VideoDeviceField.Options.Clear();

            // Case-insensitive match on a name containing "elgato", "el gato" or "game" anywhere.
            const string magewellParser = ".*(el\\s?gato|game).*";

            var regex = new Regex(magewellParser, RegexOptions.IgnoreCase);

            foreach (var device in deviceList)
            {
                if (regex.Match(device.name).Success)
                {
                    VideoDeviceField.Options.Add(new NativeStreamProperty<int>(device.index, device.name, device));
                }
            }

            if (VideoDeviceField.Options.Count > 0)
            {
                VideoDeviceField.SetSelected(VideoDeviceField.Options[0].Value);
            }
        }

        /// <summary>
        /// Unlike the video list, every audio device is listed; the pattern only picks the default
        /// selection.
        /// </summary>
        public void UpdateAudioDevices()
        {
            var devicesPtr = LiveRoomInterface.LiveRoom_GetAudioDeviceCaptureList();
            var deviceList = InteropHelpers.ConvertDeviceList(devicesPtr);
            
            AudioDeviceField.Options.Clear();

            const string magewellParser = ".*el\\s?gato.*";

            var regex = new Regex(magewellParser, RegexOptions.IgnoreCase);

            int defaultSelectedIndex = 0;
            for (int i = 0; i < deviceList.Count; ++i)
            {
                var device = deviceList[i];
                AudioDeviceField.Options.Add(new NativeStreamProperty<int>(device.index, device.name, device));
                // The loop keeps overwriting the index, so the last matching device wins: for
                // [Mic, Elgato A, Elgato B] index 2 is selected; with no match index 0 is used.
                if ( regex.Match( device.name ).Success )
                {
                    defaultSelectedIndex = i;
                }
            }

            if (AudioDeviceField.Options.Count > 0)
            {
                AudioDeviceField.SetSelected(AudioDeviceField.Options[defaultSelectedIndex].Value);
            }
        }

        private void OnPixelFormatChange(object sender, StreamPixelFormat pixelFormat)
        {
            // Combines the new pixel format with the current resolution; assigning DefaultBitRate
            // may also move DeviceBitRate (see its setter).
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality( (int )GetSelectedQuality(), pixelFormat );
        }

        private void OnResolutionChange( object sender, StreamVideoQuality size)
	    {
            DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality( (int ) size, GetSelectedPixelFormat() );
	    }

        #region Audio settings controls

        private bool useVideoDeviceEmbeddedAudio = true;
	    public bool UseVideoDeviceEmbeddedAudio
	    {
	        // Reports true only when the selected video device captures audio and the user flag is
	        // set, so a stored true is ignored after switching to a device without audio.
	        get { return CanUseVideoDeviceEmbeddedAudio && useVideoDeviceEmbeddedAudio; }
	        set
	        {
	            useVideoDeviceEmbeddedAudio = value;
                OnPropertyChanged("AudioSelectorVisibility");
                // Raises ConfigurationFieldChanged because the choice changes what
                // GetSelectedAudioCaptureId returns.
                NotifyParamFieldChanged();
	        }
	    }

	    public bool CanUseVideoDeviceEmbeddedAudio
	    {
	        get
	        {
	            // With no video device selected there is no DTO to read, so embedded audio is
	            // unavailable.
	            if (!VideoDeviceField.HasSelection())
	                return false;

	            return VideoDeviceField.Selected.GetExtraParams<InteropHelpers.DeviceCaptureDeviceDto>().capturesAudio;
	        }
	    }

	    public Visibility EmbeddedAudioCheckboxVisibility
	    {
	        get { return CanUseVideoDeviceEmbeddedAudio ? Visibility.Visible : Visibility.Collapsed; }
	    }

	    public Visibility AudioSelectorVisibility
	    {
	        // The separate audio selector is hidden only while embedded audio is both possible and
	        // chosen.
	        get { return (CanUseVideoDeviceEmbeddedAudio && UseVideoDeviceEmbeddedAudio) ? Visibility.Collapsed : Visibility.Visible; }
	    }
	    #endregion
        /// <summary>
        /// Generic so one method matches the (sender, value) signature of every field's
        /// SelectedChanged event, whatever its value type.
        /// </summary>
        public void NotifyParamFieldChanged<T>( object sender, T param )
        {
            ConfigurationFieldChanged?.Invoke( null, null );
        }

        public void NotifyParamFieldChanged()
        {
            ConfigurationFieldChanged?.Invoke( null, null );
        }

        public event EventHandler ConfigurationFieldChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
	    {
	        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	    }

        public int GetSelectedVideoCaptureId()
	    {
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Value : -1;
	    }

	    public string GetSelectedCameraName()
	    {
            return VideoDeviceField.Selected != null ? VideoDeviceField.Selected.Message : "";
	    }

        public int GetSelectedAudioCaptureId()
	    {
            // Returns -1 while embedded audio is in use, so the separate microphone is not
            // captured; the microphone name below is still reported.
            return (AudioDeviceField.Selected == null || UseVideoDeviceEmbeddedAudio) ? -1 : AudioDeviceField.Selected.Value;
	    }

	    public string GetSelectedMicrophoneName()
	    {
            return AudioDeviceField.Selected != null ? AudioDeviceField.Selected.Message : "";
	    }

	    public int GetSelectedDeviceBitRate()
	    {
	        // Converts the stored thousands to bits per second, e.g. 2500 becomes 2,500,000.
	        return deviceBitRate * 1000;
	    }

	    public double GetSelectedDeviceFrameRate()
	    {
	        return deviceFrameRate;
	    }

	    public StreamVideoQuality GetSelectedQuality()
        {
            // 1080p is the value passed to ValueOr, matching the constructor's default selection.
            return DeviceResolutionField.ValueOr(StreamVideoQuality.Q1080p);
	    }

	    public void SetFromConfiguration(NativeStreamDeviceConfiguration configuration)
	    {
	        // Devices are matched by display name, not by index.
	        VideoDeviceField.SetSelectedByMessage(configuration.CameraName);
	        AudioDeviceField.SetSelectedByMessage(configuration.MicName);
	        deviceFrameRate = configuration.Fps <= 0 ? DefaultDeviceFrameRate : configuration.Fps;
	        OnPropertyChanged("DeviceFrameRate");
	        foreach ( var quality in QualityValues )
	        {
	            // Selects the first entry, in QualityValues order, whose numeric value is at least
	            // the saved one; if none qualifies the current resolution is kept.
	            if ( configuration.Quality <= (int) quality.Value )
	            {
	                DeviceResolutionField.SetSelected( quality.Value );
	                break;
	            }
	        }

	        // A bit rate of zero or less leaves the current values alone; otherwise bits per
	        // second are turned back into thousands, e.g. 2,500,000 becomes 2500, and clamped.
	        if ( configuration.BitRate > 0 )
	        {
	            DeviceBitRate = configuration.BitRate / 1000;
	            // Making the default equal to the device value means later pixel-format or
	            // resolution changes will move the restored bit rate with them.
	            DefaultBitRate = DeviceBitRate;
	        }
	    }

        public StreamPixelFormat GetSelectedPixelFormat()
	    {
	        return PixelFormatField.ValueOr(StreamPixelFormat.YUV420P8);
	    }

	    public VideoColorCodePoints GetSelectedColorspace()
        {
            var selection = ColorspaceField.GetSelection();
            // The range comes from its own field, so it is written over whatever range the colour
            // space selection carries, with LIMITED as the ValueOr fallback.
            selection.Range = ColorSpaceRangeField.ValueOr(VideoRange.LIMITED);
	        return selection;
	    }

	    public StreamAudioChannelLayout GetSelectedAudioChannelLayout()
	    {
	        return AudioChannelLayoutField.ValueOr(StreamAudioChannelLayout.LayoutStereo);
	    }
	}
}
