/*
 * Keeps the settings for one DeckLink input stream: device, connection type, display mode, pixel
 * format, SDI config, colour space and range, audio layout, bitrate, and two flags, each bound to
 * a combo field or a property. Every field change raises ConfigurationFieldChanged, so listeners
 * get one event whatever was edited. Device options come from UpdateDevices; ReloadFieldsConfig
 * then asks the native LiveRoom layer what the selected device supports and is set to. Saved
 * values come in through LoadSavedConfiguration, and GetCurrentConfiguration reads them back out.
 * SetFromConfiguration applies a whole set at once. The default bitrate is recomputed from the
 * display mode's frame height and the pixel format, and a lock flag keeps a loaded bitrate from
 * being replaced.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Forms;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
    public class DeckLinkStreamControlContext : INotifyPropertyChanged
    {
        /// <summary>
        /// While true, the BitRate and DefaultBitRate setters drop incoming values but still raise
        /// PropertyChanged. SetFromConfiguration turns it on when it applies a saved bitrate, so
        /// later display-mode or pixel-format changes cannot replace that bitrate.
        /// </summary>
        private bool avoidOverrideConfigBitrate;

        /// <summary>
        /// Fixed option list for PixelFormatField: 4:2:0, 4:2:2 and 4:4:4 at 8 and 10 bits, with
        /// display names from NativeStreamSelectorUtils.
        /// </summary>
        public static NativeStreamProperty<NativeStreamPixelFormat>[] PixelFormatValues = new NativeStreamProperty<NativeStreamPixelFormat>[]
        {
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV420P8), null),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P8), null),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P8, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV444P8), null),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV420P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV420P10), null),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV422P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV422P10), null),
            new NativeStreamProperty<NativeStreamPixelFormat>(NativeStreamPixelFormat.YUV444P10, NativeStreamSelectorUtils.GetPixelFormatName(NativeStreamPixelFormat.YUV444P10), null),
        };

        /// <summary>
        /// Only these two layouts can be picked, so GetAudioChannelLayout falls back to
        /// LayoutStereo when nothing is selected.
        /// </summary>
        public static NativeStreamProperty<NativeStreamAudioChannelLayout>[] ChannelLayoutValues = new NativeStreamProperty<NativeStreamAudioChannelLayout>[]
        {
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.LayoutStereo, "Stereo", null),
            new NativeStreamProperty<NativeStreamAudioChannelLayout>(NativeStreamAudioChannelLayout.Layout7Point1, "7.1", null),
        };


        /// <summary>
        /// Range choices for ColorSpaceRangeField; GetColorspace combines the chosen range with the
        /// colour space selection.
        /// </summary>
        public static NativeStreamProperty<ColorSpaceRange>[] ColorSpaceRangeValues = new NativeStreamProperty<ColorSpaceRange>[]
        {
            new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.LIMITED, "Legal (Video)", null),
            new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.FULL, "Full", null),
        };

        /// <summary>
        /// Each SelectedChanged gets NotifyParamFieldChanged first, and handlers run in the order
        /// they were added. Device, connection, display mode and SDI options start empty;
        /// UpdateDevices and ReloadFieldsConfig fill them.
        /// </summary>
        public DeckLinkStreamControlContext()
        {
            DeviceField = new NativeStreamComboField<ulong?>();
            DeviceField.SelectedChanged += NotifyParamFieldChanged;
            // Removes the placeholder device entry once a real device is picked (see
            // DeviceFieldChanged).
            DeviceField.SelectedChanged += DeviceFieldChanged;

            ConnectionTypeField = new NativeStreamComboField<DeckLinkConnectionType>();
            ConnectionTypeField.SelectedChanged += NotifyParamFieldChanged;
            
            DisplayModeField = new NativeStreamComboField<NativeStreamDisplayMode>();
            DisplayModeField.SelectedChanged += NotifyParamFieldChanged;
            // A new display mode changes the frame height, so the default bitrate is recomputed.
            DisplayModeField.SelectedChanged += OnDisplayModeChange;

            PixelFormatField = new NativeStreamComboField<NativeStreamPixelFormat>(PixelFormatValues);
            PixelFormatField.SelectedChanged += NotifyParamFieldChanged;
            PixelFormatField.SelectedChanged += OnPixelFormatChange;


            AudioChannelLayoutField = new NativeStreamComboField<NativeStreamAudioChannelLayout>(ChannelLayoutValues);
            AudioChannelLayoutField.SelectedChanged += NotifyParamFieldChanged;
            
            // Rec709 with gamma 2.4 is also the colour space that ReloadFieldsConfig and
            // ResetToDefaultSettings restore.
            ColorspaceField = new ColorSpaceSelectorContext(PredefinedColorSpace.Rec709_Gamma2_4);
            ColorspaceField.SelectedChanged += NotifyParamFieldChanged;
            
            ColorSpaceRangeField = new NativeStreamComboField<ColorSpaceRange>(ColorSpaceRangeValues);
            ColorSpaceRangeField.SelectedChanged += NotifyParamFieldChanged;

            SDIConfigField = new NativeStreamComboField<DeckLinkSDIConfig>();
            SDIConfigField.SelectedChanged += NotifyParamFieldChanged;
            // The setter clamps this to the Min/Max limits; the lock is still off at this point,
            // so the value is taken.
            BitRate = 1000;
            AllowApproximateGamma = true;
            // No device is selected yet, so this returns false without applying anything unless
            // the loaded DeviceId compares equal to null.
            LoadSavedConfiguration();
        }
        public NativeStreamComboField<ulong?> DeviceField { get; set; }
        public NativeStreamComboField<NativeStreamDisplayMode> DisplayModeField { get; set; }
        public NativeStreamComboField<DeckLinkConnectionType> ConnectionTypeField { get; set; }
        public NativeStreamComboField<NativeStreamPixelFormat> PixelFormatField { get; set; }
        public NativeStreamComboField<NativeStreamAudioChannelLayout> AudioChannelLayoutField { get; set; }
        public NativeStreamComboField<DeckLinkSDIConfig> SDIConfigField { get; set; }
        public ColorSpaceSelectorContext ColorspaceField { get; set; }
        public NativeStreamComboField<ColorSpaceRange> ColorSpaceRangeField { get; set; }

        private bool allowApproximateGamma = true;
        public bool AllowApproximateGamma
        {
            get => allowApproximateGamma;
            // Unlike SetFromConfiguration, which writes the backing field directly, this setter
            // also raises ConfigurationFieldChanged.
            set
            {
                allowApproximateGamma = value;
                OnPropertyChanged("AllowApproximateGamma");
                NotifyParamFieldChanged(null, value);
            }
        }

        private bool enablePixelWeaveScaling = true;
        public bool EnablePixelWeaveScaling
        {
            get => enablePixelWeaveScaling;
            // Raises both PropertyChanged and ConfigurationFieldChanged, like
            // AllowApproximateGamma.
            set
            {
                enablePixelWeaveScaling = value;
                OnPropertyChanged("EnablePixelWeaveScaling");
                NotifyParamFieldChanged(null, value);
            }
        }


        /// <summary>
        /// sourceDevices and idList are parallel: entry i of each describes the same device, and
        /// idList must be at least as long as sourceDevices or indexing throws. With an empty list
        /// the options are cleared and no SetSelected call is made.
        /// </summary>
        public void UpdateDevices(List<string> sourceDevices, List<ulong> idList)
        {
            DeviceField.Options.Clear();
            for (int i = 0; i < sourceDevices.Count; i++)
            {
                string name = sourceDevices[i];
                ulong id = idList[i];
                DeviceField.Options.Add(new NativeStreamProperty<ulong?>(id, name, null));
            }

            if (DeviceField.Options.Count> 0)
            {
                // Picks the first device, which makes it the current selection that
                // ReloadFieldsConfig and LoadSavedConfiguration read.
                DeviceField.SetSelected(DeviceField.Options[0].Value);
            }
        }

        /// <summary>
        /// Does nothing when no device, or the placeholder with a null id, is selected. Otherwise
        /// it asks the native layer for the device's current input setup and its supported options,
        /// then rebuilds three option lists. With setFields it applies the hardware's current
        /// values, keeping the present bitrate and audio layout and resetting the colour space to
        /// Rec709 gamma 2.4.
        /// </summary>
        public void ReloadFieldsConfig(bool setFields = true)
        {
            if (DeviceField.Selected?.Value != null)
            {
                LiveRoom_DeckLinkGetInputDeviceCurrentConfiguration(DeviceField.Selected.Value.Value, out DeckLinkConnectionType connectionType, out DeckLinkSDIConfig sdiConfig, out NativeStreamDisplayMode displayMode, out NativeStreamPixelFormat pixelFormat);
                // Each id pointer pairs with a name pointer of the same length; the loops below
                // index both lists with one counter.
                LiveRoom_DeckLinkGetDeviceSupportedConfiguration(DeviceField.Selected.Value.Value, DeckLinkDeviceMode.Input, out IntPtr ptConnectionTypeIds, out IntPtr ptConnectionTypeNames, out IntPtr ptSDIConfigIds, out IntPtr ptSDIConfigNames, out IntPtr ptDisplayModeIds, out IntPtr ptDisplayModeNames);
                List<int> connectionTypeIds = InteropHelpers.ConvertInt32List(ptConnectionTypeIds);
                List<string> connectionTypeNames = InteropHelpers.ConvertStringList(ptConnectionTypeNames);
                List<int> sdiConfigIds = InteropHelpers.ConvertInt32List(ptSDIConfigIds);
                List<string> sdiConfigNames = InteropHelpers.ConvertStringList(ptSDIConfigNames);
                List<string> displayModeNames = InteropHelpers.ConvertStringList(ptDisplayModeNames);
                List<int> displayModeIds = InteropHelpers.ConvertInt32List(ptDisplayModeIds);

                // Options is replaced with a new collection instead of cleared, so anything still
                // bound to the old collection keeps the old entries.
                DisplayModeField.Options = new ObservableCollection<NativeStreamProperty<NativeStreamDisplayMode>>();
                for (int i = 0; i < displayModeIds.Count; i++)
                {
                    DisplayModeField.Options.Add(new NativeStreamProperty<NativeStreamDisplayMode>((NativeStreamDisplayMode)displayModeIds[i], displayModeNames[i]));
                }
                
                ConnectionTypeField.Options = new ObservableCollection<NativeStreamProperty<DeckLinkConnectionType>>();
                for (int i = 0; i < connectionTypeIds.Count; i++)
                {
                    ConnectionTypeField.Options.Add(new NativeStreamProperty<DeckLinkConnectionType>((DeckLinkConnectionType)connectionTypeIds[i], connectionTypeNames[i]));
                }

                SDIConfigField.Options = new ObservableCollection<NativeStreamProperty<DeckLinkSDIConfig>>();
                for (int i = 0; i < sdiConfigIds.Count; i++)
                {
                    SDIConfigField.Options.Add(new NativeStreamProperty<DeckLinkSDIConfig>((DeckLinkSDIConfig)sdiConfigIds[i], sdiConfigNames[i]));
                }

                // The last argument is false, so the bitrate lock is not engaged and the
                // recomputed default bitrate can still move BitRate.
                if (setFields)
                {
                    SetFromConfiguration(
                        GetDeviceName(),
                        connectionType,
                        GetBitRate(),
                        GetAudioChannelLayout(),
                        sdiConfig,
                        displayMode,
                        pixelFormat,
                        LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4),
                        GetAllowApproximateGamma(),
                        GetEnablePixelWeaveScaling(),
                        false
                    );
                }
            }
        }

        /// <summary>
        /// Snapshots the current field values and passes them to LoadWithDefaults, so any value the
        /// saved configuration lacks falls back to what is shown now. An empty customConfigFilePath
        /// means the saved device must match the selected one; with a custom path any device is
        /// accepted. Returns true once values are applied.
        /// </summary>
        public bool LoadSavedConfiguration(string customConfigFilePath = "")
        {
            DeckLinkConnectionType inConnectionType = GetConnectionType();
            DeckLinkSDIConfig inSDIConfig = GetSDIConfig();
            NativeStreamDisplayMode inDisplayMode = GetDisplayMode();
            NativeStreamPixelFormat inPixelFormat = GetPixelFormat();
            ColorSpacePrimitives inColorspace = GetColorspace();
            bool inAllowApproximateGamma = GetAllowApproximateGamma();
            bool inEnablePixelWeaveScaling = GetEnablePixelWeaveScaling();
            NativeStreamAudioChannelLayout inAudioChannelLayout = GetAudioChannelLayout();
            int inBitRate = GetBitRate();
            string inDeviceName = "";
            NativeStreamDeckLinkConfiguration config = NativeStreamDeckLinkConfiguration.LoadWithDefaults(inDeviceName, inBitRate, inConnectionType, inDisplayMode, inPixelFormat, inColorspace, inAllowApproximateGamma, inEnablePixelWeaveScaling, inAudioChannelLayout, customConfigFilePath);
            // Example: selected device 5, saved device 7, empty path: returns false and leaves
            // every field untouched.
            if (DeviceField.Selected?.Value != config.DeviceId && customConfigFilePath == "")
            {
                return false;
            }
            // A display mode or connection type is taken only if the current option list contains
            // it; otherwise the current value stays. The values assigned below are taken without
            // that check, and the SDI config keeps its current value.
            if (DisplayModeField.ValueExists(config.DisplayMode))
            {
                inDisplayMode = config.DisplayMode;
            }
            if (ConnectionTypeField.ValueExists(config.ConnectionType))
            {
                inConnectionType = config.ConnectionType;
            }
            inDeviceName = config.DeviceName;
            inPixelFormat = config.PixelFormat;
            inColorspace = config.ColorSpace;
            inAllowApproximateGamma = config.AllowApproximateGamma;
            inEnablePixelWeaveScaling = config.EnablePixelWeaveScaling;
            inBitRate = config.BitRate;
            inAudioChannelLayout = config.AudioChannelLayout;
            // true locks the saved bitrate in place against later recomputation of the default.
            SetFromConfiguration(
                inDeviceName,
                inConnectionType,
                inBitRate,
                inAudioChannelLayout,
                inSDIConfig,
                inDisplayMode,
                inPixelFormat,
                inColorspace,
                inAllowApproximateGamma,
                inEnablePixelWeaveScaling,
                true
            );
            return true;
        }

        public event EventHandler ConfigurationFieldChanged;
        /// <summary>
        /// Generic so one method can subscribe to SelectedChanged on fields of any value type. The
        /// sender and value are ignored, and the event is raised with null sender and args.
        /// </summary>
        public void NotifyParamFieldChanged<T>(object? sender, T param)
        {
            ConfigurationFieldChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Refreshes the validity binding first. When a real device is selected, it removes the
        /// first option whose id is null, which is the placeholder SetFromConfiguration can insert.
        /// </summary>
        private void DeviceFieldChanged(object? sender, ulong? e)
        {
            OnPropertyChanged("DeviceFieldIsInvalid");
            if (DeviceFieldIsInvalid)
                return;


            foreach (var item in DeviceField.Options)
            {
                if (!item.Value.HasValue)
                {
                    DeviceField.Options.Remove(item);
                    // Stops after one removal; carrying on the foreach over a changed collection
                    // would throw.
                    break;
                }
            }
        }

        private int defaultBitRate = 1000;
        /// <summary>
        /// Example: default 1000 and BitRate 1000; setting the default to 8000 moves BitRate to
        /// 8000 as well. If the user had set BitRate to 5000, it stays 5000 while the default
        /// becomes 8000. While locked, nothing changes.
        /// </summary>
        public int DefaultBitRate
        {
            get => defaultBitRate;
            set
            {
                if (!avoidOverrideConfigBitrate)
                {
                    if (BitRate == DefaultBitRate)
                    {
                        BitRate = value;
                    }
                    defaultBitRate = value;
                }
                OnPropertyChanged("DefaultBitRate");
            }
        }

        /// <summary>
        /// The limits come from NativeStreamSelectorUtils and are the bounds the BitRate setter
        /// clamps to.
        /// </summary>
        public static int MaxBitRate => NativeStreamSelectorUtils.MaxBitRate;
        public static int MinBitRate => NativeStreamSelectorUtils.MinBitRate;
        private int bitRate = 1000;
        /// <summary>
        /// Out-of-range values are clamped, e.g. a value above MaxBitRate is stored as MaxBitRate.
        /// While locked the value is ignored, but PropertyChanged still fires, so a bound control
        /// shows the stored value again.
        /// </summary>
        public int BitRate
        {
            get => bitRate;
            set
            {
                if (!avoidOverrideConfigBitrate)
                {
                    if (value > MaxBitRate)
                    {
                        bitRate = MaxBitRate;
                    }
                    else if (value < MinBitRate)
                    {
                        bitRate = MinBitRate;
                    }
                    else
                    {
                        bitRate = value;
                    }
                }
                OnPropertyChanged("BitRate");
            }
        }
        public bool AvoidOverrideConfigBitrate
        {
            get => avoidOverrideConfigBitrate;
            set
            {
                avoidOverrideConfigBitrate = value;
                OnPropertyChanged("AvoidOverrideConfigBitrate");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Also called directly, with a null sender, from SetFromConfiguration. It looks up the
        /// native resolution of the selected display mode and uses only the frame height. With no
        /// device, or a failed lookup, the default bitrate stays as it is.
        /// </summary>
        private void OnPixelFormatChange(object sender, NativeStreamPixelFormat pixelFormat)
        {
            ulong? deviceId = GetDeviceId();
            if (deviceId != null && LiveRoom_DeckLinkGetDisplayModeResolution(deviceId.Value, DeckLinkDeviceMode.Input, GetDisplayMode(), out int frameWidth, out int frameHeight))
            {
                DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(frameHeight, pixelFormat);
            }
        }

        private void OnDisplayModeChange(object sender, NativeStreamDisplayMode displayMode)
        {
            ulong? deviceId = GetDeviceId();
            // Uses the display mode from the event argument together with the currently selected
            // pixel format.
            if (deviceId != null && LiveRoom_DeckLinkGetDisplayModeResolution(deviceId.Value, DeckLinkDeviceMode.Input, displayMode, out int frameWidth, out int frameHeight))
            {
                DefaultBitRate = NativeStreamSelectorUtils.GetBitRateForQuality(frameHeight, GetPixelFormat());
            }
        }



        // Getters
        public ulong? GetDeviceId()
        {
            // Null when nothing is selected and when the placeholder entry is selected.
            return DeviceField.Selected?.Value;
        }
        public string GetDeviceName()
        {
            // The option's Message holds the device name; SetFromConfiguration matches devices by
            // this text.
            return DeviceField.Selected?.Message;
        }
        public int GetBitRate()
        {
            // The stored value is scaled by 1000 here; SetFromConfiguration divides by 1000 on the
            // way in. Example: 1500 gives 1500000, and an incoming 1500500 becomes 1500 because
            // integer division drops the remainder.
            return BitRate * 1000;
        }
        public NativeStreamDisplayMode GetDisplayMode()
        {
            // These fallbacks apply when nothing is selected, for instance before
            // ReloadFieldsConfig has filled the options.
            return DisplayModeField.Selected?.Value ?? NativeStreamDisplayMode.DisplayModeHD1080p25;
        }
        public NativeStreamPixelFormat GetPixelFormat()
        {
            return PixelFormatField.Selected?.Value ?? NativeStreamPixelFormat.YUV420P8;
        }
        public NativeStreamAudioChannelLayout GetAudioChannelLayout()
        {
            return AudioChannelLayoutField.Selected?.Value ?? NativeStreamAudioChannelLayout.LayoutStereo;
        }
        public ColorSpacePrimitives GetColorspace()
        {
            // The colour space selector does not carry the range, so the range from its own field
            // is written into the returned value, or LIMITED when none is selected.
            ColorSpacePrimitives prim = ColorspaceField.GetSelection();
            prim.Range = ColorSpaceRangeField.ValueOr(ColorSpaceRange.LIMITED);
            return prim;
        }

        public DeckLinkConnectionType GetConnectionType()
        {
            return ConnectionTypeField.Selected?.Value ?? DeckLinkConnectionType.SDI;
        }
        public DeckLinkSDIConfig GetSDIConfig() 
        {
            return SDIConfigField.Selected?.Value ?? DeckLinkSDIConfig.QuadLink;
        }
        public bool GetAllowApproximateGamma() 
        {
            return AllowApproximateGamma;
        }
        public bool GetEnablePixelWeaveScaling()
        {
            return EnablePixelWeaveScaling;
        }

        // Setters
        public void SetFromConfiguration(
            string deviceName,
            DeckLinkConnectionType connection,
            int inBitRate, 
            NativeStreamAudioChannelLayout audioChannelLayout, 
            DeckLinkSDIConfig sdiConfig, 
            NativeStreamDisplayMode displayMode, 
            NativeStreamPixelFormat pixelFormat,
            ColorSpacePrimitives colorSpace,
            bool inAllowApproximateGamma,
            bool inEnablePixelWeaveScaling,
            bool inAvoidOverrideConfigBitrate = false
            )
        {
            // Called with index 0, a null id and the device name, so a saved device missing from
            // the list can still be shown; DeviceFieldIsInvalid stays true while that entry is
            // selected.
            DeviceField.InsertValueIfMessageMissing(0, null, deviceName);
            DeviceField.SetSelectedByMessage(deviceName);
            // Raised after selecting by name so the bound validity state is checked again.
            OnPropertyChanged("DeviceFieldIsInvalid");
            ConnectionTypeField.SetSelected(connection);
            DisplayModeField.SetSelected(displayMode);
            PixelFormatField.SetSelected(pixelFormat);
            SDIConfigField.SetSelected(sdiConfig);
            ColorspaceField.SetSelected(colorSpace);
            ColorSpaceRangeField.SetSelected(colorSpace.Range);
            AudioChannelLayoutField.SetSelected(audioChannelLayout);
            // Writing the backing fields skips the ConfigurationFieldChanged notification that the
            // public setters would raise.
            allowApproximateGamma = inAllowApproximateGamma;
            OnPropertyChanged("AllowApproximateGamma");
            enablePixelWeaveScaling = inEnablePixelWeaveScaling;
            OnPropertyChanged("EnablePixelWeaveScaling");
            // Recomputes the default bitrate for the new pixel format and display mode. If the
            // lock is already on, the DefaultBitRate setter ignores the result.
            OnPixelFormatChange(null, pixelFormat);

            if (inBitRate > 0 && inAvoidOverrideConfigBitrate)
            {
                // When setting a custom bitrate, we don't want the one calculated (based on display mode and resolution)
                // to override it so we update the bitrate value manually
                defaultBitRate = inBitRate / 1000;
                // The lock is turned off just long enough for BitRate to accept the value, then
                // set to true. Example: inBitRate 6000000 gives a default of 6000 and BitRate
                // 6000, clamped to the limits. With inBitRate 0, or the flag false, the bitrate is
                // left to the default-following logic.
                avoidOverrideConfigBitrate = false;
                BitRate = DefaultBitRate;
                avoidOverrideConfigBitrate = inAvoidOverrideConfigBitrate;
            }
        }

        /// <summary>
        /// Returns null when no real device is selected. The bitrate goes out in the ×1000 scale
        /// from GetBitRate.
        /// </summary>
        public NativeStreamDeckLinkConfiguration? GetCurrentConfiguration()
        {
            ulong? deviceId = GetDeviceId();
            if (deviceId != null)
            {
                return new NativeStreamDeckLinkConfiguration(
                    deviceId.Value,
                    GetConnectionType(),
                    GetDisplayMode(),
                    GetPixelFormat(),
                    GetAudioChannelLayout(),
                    GetColorspace(),
                    GetAllowApproximateGamma(),
                    GetBitRate()
                );
            }
            return null;
        }

        /// <summary>
        /// With a device selected, it reapplies the hardware's current input setup through
        /// SetFromConfiguration with both flags true, Rec709 gamma 2.4, the current bitrate and
        /// audio layout, and the lock released. Without a device, it resets single fields through
        /// their setters, which raise ConfigurationFieldChanged, and leaves connection type,
        /// display mode and SDI config unchanged.
        /// </summary>
        public void ResetToDefaultSettings()
        {            
            if (GetDeviceId() != null)
            {
                LiveRoom_DeckLinkGetInputDeviceCurrentConfiguration(DeviceField.Selected.Value.Value, out DeckLinkConnectionType connectionType, out DeckLinkSDIConfig sdiConfig, out NativeStreamDisplayMode displayMode, out NativeStreamPixelFormat pixelFormat);
                SetFromConfiguration(
                DeviceField.Selected.Message,
                connectionType,
                GetBitRate(),
                GetAudioChannelLayout(),
                sdiConfig,
                displayMode,
                pixelFormat,
                LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4),
                true,
                true,
                false
                );
            }
            else
            {
                AudioChannelLayoutField.SetSelected(NativeStreamAudioChannelLayout.LayoutStereo);
                // If the bitrate lock is on, the setter ignores this assignment.
                BitRate = defaultBitRate;
                AllowApproximateGamma = true;
                EnablePixelWeaveScaling = true;
                PixelFormatField.SetSelected(NativeStreamPixelFormat.YUV420P8);
                ColorspaceField.SetSelected(LiveRoom_ColorSpaceGetFromPredefinedColorSpace(PredefinedColorSpace.Rec709_Gamma2_4));
                ColorSpaceRangeField.SetSelected(ColorSpaceRange.LIMITED);
            }
        }

        /// <summary>
        /// True when nothing is selected or when the null-id placeholder is selected;
        /// SetFromConfiguration and DeviceFieldChanged raise change notifications for it.
        /// </summary>
        public bool DeviceFieldIsInvalid
        {
            get => DeviceField.Selected?.Value == null;
        }
    }
}
