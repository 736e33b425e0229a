/*
 * Holds the user's choices for an NDI stream input and exposes them to data binding through
 * property-change notifications. The fixed option tables are copied into observable collections in
 * the constructor. Changing the resolution or color format recomputes BitRate from
 * NativeStreamSelectorUtils unless bitRateOverridenByUser is set, and the BitRate setter clamps
 * the value and ignores writes once AvoidOverrideConfigBitrate is true. UpdateSources keeps the
 * source list in step with the discovered names. SetFromConfiguration loads a saved configuration,
 * ResetToDefaultSettings restores the defaults, and the Get methods read the current selections.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Fennodex.WPF.LiveRoom
{
    public class NativeStreamNDISelectorContext : INotifyPropertyChanged
    {
        /// <summary>
        /// The order of this table matters: index 0 (Highest) is the initial selection and the
        /// value that ResetToDefaultSettings restores.
        /// </summary>
        public static NativeStreamProperty<NDISourceBandwidth>[] NDISourceBandwidthValues =
        { // match with NDISourceBandwidth enums
            new NativeStreamProperty<NDISourceBandwidth>( NDISourceBandwidth.Highest, "Highest" ),
            new NativeStreamProperty<NDISourceBandwidth>( NDISourceBandwidth.Lowest, "Lowest" ),
            new NativeStreamProperty<NDISourceBandwidth>( NDISourceBandwidth.AudioOnly, "AudioOnly" )
        };

        /// <summary>
        /// Index 0 (Legal) is the initial and reset range.
        /// </summary>
        public static NativeStreamProperty<ColorSpaceRange>[] ColorSpaceRangeValues =
        { // match with ColorSpaceRange enum
            new NativeStreamProperty<ColorSpaceRange>( ColorSpaceRange.LIMITED, "Legal (Video)" ),
            new NativeStreamProperty<ColorSpaceRange>( ColorSpaceRange.FULL, "Full" ),
        };

        /// <summary>
        /// These are public fields behind the notifying properties, so assigning them directly
        /// raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<NativeStreamProperty<NDISourceBandwidth>> bandwidth;
        public ObservableCollection<NativeStreamProperty<ColorSpaceRange>> colorSpaceRanges;

        private NativeStreamProperty<NDISourceBandwidth> selectedBandwidth = NDISourceBandwidthValues[0];
        private NativeStreamProperty<ColorSpaceRange> selectedColorSpaceRange = ColorSpaceRangeValues[0];

        /// <summary>
        /// Each Value is a frame height in lines; SetClosestResolution picks its nearest match from
        /// this table.
        /// </summary>
        public static NativeStreamProperty<int>[] AvailableResolutions =
        {
            new NativeStreamProperty<int>( 480, "480p" ),
            new NativeStreamProperty<int>( 720, "720p" ),
            new NativeStreamProperty<int>( 1080, "1080p" ),
            new NativeStreamProperty<int>( 2160, "4k" ),
        };

        public ObservableCollection<NativeStreamProperty<int>> resolutions;
        private NativeStreamProperty<int> selectedResolution = AvailableResolutions[2]; // should be default on "1080"   
        private NativeStreamProperty<int> defaultResolution = AvailableResolutions[2]; // should be default on "1080"
        /// <summary>
        /// BitRate is held in thousands and GetBitRate multiplies by 1000, so 5000 yields 5000000.
        /// The constructor replaces this starting value with a computed one.
        /// </summary>
        private int bitRate = 5000;
        private double defaultFramerate = 0.0;
        /// <summary>
        /// Zero is stored until a framerate is set; the Framerate setter falls back to
        /// DefaultFramerate for zero or negative input.
        /// </summary>
        private double framerate = 0;
        /// <summary>
        /// While true, the BitRate setter keeps the current value but still raises the change
        /// notification.
        /// </summary>
        private bool avoidOverrideConfigBitrate = false;


        /// <summary>
        /// Index 1 (I422) is the initial selection, and ResetToDefaultSettings restores the same
        /// index.
        /// </summary>
        public static NativeStreamProperty<NDIPixelFormat>[] ColorFormatValues =
        {
            new NativeStreamProperty<NDIPixelFormat>( NDIPixelFormat.I420, "8-bit 4:2:0" ), // match with NDIPixelFormat enum
            new NativeStreamProperty<NDIPixelFormat>( NDIPixelFormat.I422, "8-bit 4:2:2" ), // match with NDIPixelFormat enum
            new NativeStreamProperty<NDIPixelFormat>( NDIPixelFormat.I444, "8-bit 4:4:4" ), // match with NDIPixelFormat enum
            new NativeStreamProperty<NDIPixelFormat>( NDIPixelFormat.I010, "10-bit 4:2:0" ), // match with NDIPixelFormat enum
            new NativeStreamProperty<NDIPixelFormat>( NDIPixelFormat.I210, "10-bit 4:2:2" ), // match with NDIPixelFormat enum
        };

        public ObservableCollection<NativeStreamProperty<NDIPixelFormat>> colorFormats;
        private NativeStreamProperty<NDIPixelFormat> selectedColorFormat = ColorFormatValues[1];

        /// <summary>
        /// When true, changing the resolution or color format leaves BitRate alone.
        /// ResetToDefaultSettings clears it.
        /// </summary>
        public bool bitRateOverridenByUser = false;

        public NativeStreamComboField<string> SourcesField { get; set; }

        /// <summary>
        /// An option whose Value is null counts as invalid, and so does having no selection at all.
        /// </summary>
        public bool SelectedSourceIsInvalid => SourcesField.Selected?.Value == null;

        public NativeStreamNDISelectorContext()
        {
            Bandwidth = new ObservableCollection<NativeStreamProperty<NDISourceBandwidth>>( NDISourceBandwidthValues );
            ColorSpaceRanges = new ObservableCollection<NativeStreamProperty<ColorSpaceRange>>( ColorSpaceRangeValues );
            Resolutions = new ObservableCollection<NativeStreamProperty<int>>( AvailableResolutions );
            ColorFormats = new ObservableCollection<NativeStreamProperty<NDIPixelFormat>>( ColorFormatValues );

            SourcesField = new NativeStreamComboField<string>();
            SourcesField.SelectedChanged += SourcesField_SelectedChanged;

            // Runs after the collections exist and uses the default selections, 1080 and I422
            // mapped to YUV422P8; the result is clamped by the BitRate setter.
            BitRate = NativeStreamSelectorUtils.GetBitRateForQuality( GetResolution(), NDIFormatToNativeStreamPixelFormat( GetColorFormat() ) );
        }

        public event EventHandler SelectedSourceChanged;

        /// <summary>
        /// Once a real source is selected, the first option with a null Value is dropped. The break
        /// is required because removing from Options inside the foreach would make the next
        /// iteration throw.
        /// </summary>
        private void SourcesField_SelectedChanged( object sender, string e )
        {
            SelectedSourceChanged?.Invoke( null, null );
            OnPropertyChanged( "SelectedSourceIsInvalid" );
            if ( !SelectedSourceIsInvalid )
            {
                // remove invalid if there's a source available
                foreach ( var option in SourcesField.Options )
                {
                    if ( option.Value == null )
                    {
                        SourcesField.Options.Remove( option );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each name that is not yet offered, removes each option whose Value is missing from
        /// sourceNames, then restores a selection and notifies about validity.
        /// </summary>
        public void UpdateSources( List<string> sourceNames )
        {
            // The current selection's message is captured before the option list is changed, so
            // that the selection can be restored by label afterwards.
            string message = SourcesField.Selected?.Message;

            foreach ( string sourceName in sourceNames )
            {
                bool exists = SourcesField.Options.Any( x => x.Value == sourceName );
                if ( !exists )
                {
                    NativeStreamProperty<string> option = new NativeStreamProperty<string>( sourceName, sourceName );
                    SourcesField.Options.Add( option );
                }
            }

            // Removals are collected first, because changing Options while enumerating it would
            // throw.
            List<NativeStreamProperty<string>> sourcesToRemove = new List<NativeStreamProperty<string>>();
            foreach ( NativeStreamProperty<string> source in SourcesField.Options )
            {
                bool exists = sourceNames.Any( x => x == source.Value );
                if ( !exists )
                {
                    sourcesToRemove.Add( source );
                }
            }

            foreach ( NativeStreamProperty<string> source in sourcesToRemove )
            {
                SourcesField.Options.Remove( source );
            }

            // When a selection existed before, SourcesField is asked to insert a null-valued
            // option at index 0 carrying that label and to reselect by that label. A source that
            // has vanished therefore stays visible, but SelectedSourceIsInvalid reports it as
            // invalid.
            if ( message != null )
            {
                SourcesField.InsertValueIfMessageMissing( 0, null, message );
                SourcesField.SetSelectedByMessage( message );
            }
            else if ( SourcesField.Options.Count > 0 )
            {
                // With no prior selection, the first option is selected, provided any exist.
                SourcesField.SetSelected( SourcesField.Options[0].Value );
            }

            OnPropertyChanged( "SelectedSourceIsInvalid" );
        }

        public ObservableCollection<NativeStreamProperty<NDISourceBandwidth>> Bandwidth { get => bandwidth;
            set { bandwidth = value; OnPropertyChanged( "Bandwidth" ); } }
        public ObservableCollection<NativeStreamProperty<ColorSpaceRange>> ColorSpaceRanges { get => colorSpaceRanges;
            set { colorSpaceRanges = value; OnPropertyChanged( "ColorSpaceRanges" ); } }

        public NativeStreamProperty<NDISourceBandwidth> SelectedBandwidth
        { get => selectedBandwidth; set { selectedBandwidth = value; OnPropertyChanged( "SelectedBandwidth" ); } }
        public NativeStreamProperty<ColorSpaceRange> SelectedColorSpaceRange
        { get => selectedColorSpaceRange; set { selectedColorSpaceRange = value; OnPropertyChanged( "SelectedColorSpaceRange" ); } }

        public ObservableCollection<NativeStreamProperty<int>> Resolutions { get => resolutions;
            set { resolutions = value; OnPropertyChanged( "Resolutions" ); }
        }
        /// <summary>
        /// Format values that are not listed map to YUV422P8, the same as I422, the default format.
        /// </summary>
        static NativeStreamPixelFormat NDIFormatToNativeStreamPixelFormat( NDIPixelFormat format )
        {
            switch ( format) {
                case NDIPixelFormat.I420: return NativeStreamPixelFormat.YUV420P8;
                case NDIPixelFormat.I422: return NativeStreamPixelFormat.YUV422P8;
                case NDIPixelFormat.I444: return NativeStreamPixelFormat.YUV444P8;
                case NDIPixelFormat.I010: return NativeStreamPixelFormat.YUV420P10;
                case NDIPixelFormat.I210: return NativeStreamPixelFormat.YUV422P10;

                default: return NativeStreamPixelFormat.YUV422P8;
            }
        }

        public NativeStreamProperty<int> DefaultResolution { get => defaultResolution;
            set { defaultResolution = value; OnPropertyChanged( "DefaultResolution" ); } }

        public NativeStreamProperty<int> SelectedResolution {
            get => selectedResolution;
            // The field is assigned before the recomputation, so GetResolution reads the new
            // height. Choosing 2160 therefore recomputes BitRate for 4k at the current color
            // format.
            set { selectedResolution = value; if ( !bitRateOverridenByUser ) // update if user has Advanced panel closed
                BitRate = NativeStreamSelectorUtils.GetBitRateForQuality(GetResolution(), NDIFormatToNativeStreamPixelFormat( GetColorFormat() ) );
                OnPropertyChanged( "SelectedResolution" ); }
        }

        public int BitRate {
            get => bitRate;
            set { 
                if ( !avoidOverrideConfigBitrate ) {
                    // The value is clamped into [MinBitRate, MaxBitRate]; anything below
                    // MinBitRate becomes MinBitRate. The notification fires even when the write is
                    // ignored, so bound controls reread the kept value.
                    bitRate = Math.Min( Math.Max( value, MinBitRate ), MaxBitRate ); 
                }
                OnPropertyChanged( "BitRate" ); 
            }
        }

        public bool AvoidOverrideConfigBitrate {
            get => avoidOverrideConfigBitrate;
            set { avoidOverrideConfigBitrate = value; OnPropertyChanged( "AvoidOverrideConfigBitrate" ); }
        }

        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;
        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;

        public double DefaultFramerate { get => defaultFramerate;
            set { defaultFramerate = value; OnPropertyChanged( "DefaultFramerate" ); } }

        /// <summary>
        /// Exposed as a string with two decimals, so 30 is shown as "30.00". The setter parses the
        /// input with the current culture. When parsing fails, TryParse leaves 0 in framerate and
        /// the setter then replaces it with DefaultFramerate, the same fallback used for zero or
        /// negative input such as "-1".
        /// </summary>
        public string Framerate {
            get => framerate.ToString("F2");
            set { 
                if ( !double.TryParse( value, out framerate ) )
                {
                    framerate = DefaultFramerate;
                }
                if (framerate <= 0 ) {
                    framerate = DefaultFramerate;
                }
                OnPropertyChanged( "Framerate" ); 
            }
        }

        public ObservableCollection<NativeStreamProperty<NDIPixelFormat>> ColorFormats { get => colorFormats;
            set { colorFormats = value; OnPropertyChanged( "ColorFormats" ); } }

        public NativeStreamProperty<NDIPixelFormat> SelectedColorFormat {
            get => selectedColorFormat;
            // Same recomputation as SelectedResolution, this time picking up the new pixel format.
            set { selectedColorFormat = value; if ( !bitRateOverridenByUser ) // update if user has Advanced panel closed
                BitRate = NativeStreamSelectorUtils.GetBitRateForQuality(GetResolution(), NDIFormatToNativeStreamPixelFormat( GetColorFormat() ) );
                OnPropertyChanged( "SelectedColorFormat" ); }
        }

        /// <summary>
        /// Yields an empty string instead of null when no source value is available.
        /// </summary>
        public string GetSourceName() { return SourcesField.ValueOr( string.Empty ); }

        public double GetFramerate() { return framerate; }
        public int GetResolution() { return SelectedResolution.Value; }
        public int GetBitRate() { return BitRate*1000; }
        public NDIPixelFormat GetColorFormat() { return SelectedColorFormat.Value; }
        public NDISourceBandwidth GetBandwidth() { return SelectedBandwidth.Value; }
        /// <summary>
        /// The color space is fixed at BT709 whatever the other selections are.
        /// </summary>
        public LegacyColorSpace GetColorSpace() { return LegacyColorSpace.BT709; }
        public ColorSpaceRange GetColorSpaceRange() { return SelectedColorSpaceRange.Value; }

        /// <summary>
        /// The order matters. Matching the resolution and then the color format may each recompute
        /// BitRate, and a positive saved bitrate then overwrites the result. Each matching loop
        /// leaves the current selection unchanged when no item matches. Bandwidth and range are
        /// matched against the static tables, while resolution and format are matched against the
        /// bound collections.
        /// </summary>
        public void SetFromConfiguration( NativeStreamNDIConfiguration configuration ) {
            SourcesField.InsertValueIfMessageMissing(0, null, configuration.SourceName);
            SourcesField.SetSelectedByMessage( configuration.SourceName );
            OnPropertyChanged( "SelectedSourceIsInvalid" );

            foreach ( NativeStreamProperty<int> item in Resolutions )
            {
                if ( item.Value == configuration.Quality )
                {
                    SelectedResolution = item;
                    break;
                }
            }

            // This writes the field directly and bypasses the setter's fallback, so a saved Fps of
            // 0 or less is kept as it is.
            framerate = configuration.Fps;
            OnPropertyChanged( "Framerate" );

            foreach ( NativeStreamProperty<NDISourceBandwidth> item in NDISourceBandwidthValues )
            {
                if ( item.Value == configuration.NetworkBandwidth )
                {
                    SelectedBandwidth = item;
                    break;
                }
            }

            foreach ( NativeStreamProperty<NDIPixelFormat> item in ColorFormats )
            {
                if ( item.Value == configuration.ColorFormat )
                {
                    SelectedColorFormat = item;
                    break;
                }
            }

            // BitRate is assigned before the flag is raised, so that this write is not ignored.
            // Integer division truncates: 4500500 becomes 4500. After the flag is set, later
            // recomputations cannot change the bitrate. The field is set directly, so no
            // AvoidOverrideConfigBitrate notification fires.
            if ( configuration.BitRate > 0 ) {
                BitRate = configuration.BitRate/1000;
                avoidOverrideConfigBitrate = true;
            }

            foreach ( NativeStreamProperty<ColorSpaceRange> item in ColorSpaceRangeValues )
            {
                if ( item.Value == configuration.ColorSpaceRange )
                {
                    SelectedColorSpaceRange = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the table entry with the smallest absolute height difference. Because the
        /// comparison is strict, ties keep the earlier entry: 900 is 180 away from both 720 and
        /// 1080 and gives 720, while 1440 gives 1080. The result becomes both the default and the
        /// current selection, which also recomputes BitRate.
        /// </summary>
        public void SetClosestResolution( int targetHeight )
        {
            int minimumDifference = int.MaxValue;
            NativeStreamProperty<int> bestResolution = null;

            foreach ( NativeStreamProperty<int> item in AvailableResolutions )
            {
                int difference = Math.Abs( targetHeight - item.Value );
                if ( difference < minimumDifference )
                {
                    minimumDifference = difference;
                    bestResolution = item;
                }
            }

            DefaultResolution = bestResolution;
            SelectedResolution = bestResolution;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( string name )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ) );
        }

        /// <summary>
        /// The override flag is cleared first, so that the resolution and color format setters
        /// below recompute BitRate. AvoidOverrideConfigBitrate is left unchanged, so a bitrate
        /// loaded from configuration still holds.
        /// </summary>
        public void ResetToDefaultSettings()
        {
            bitRateOverridenByUser = false;
            // This round-trips through the string setter. With DefaultFramerate at 0, the parsed 0
            // fails the positive check and falls back to 0 again.
            Framerate = DefaultFramerate.ToString();
            SelectedResolution = DefaultResolution;
            SelectedBandwidth = NDISourceBandwidthValues[0];
            // default to 4:2:2
            SelectedColorFormat = ColorFormatValues[1];
            SelectedColorSpaceRange = ColorSpaceRangeValues[0];
        }
    }
}
