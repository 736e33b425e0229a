/*
 * Holds the state behind the output-device dialog, which sends one stream to an output card.
 * Device names and ids reach UpdateDevices from the native discovery callback. Choosing a device
 * runs UpdateDisplayModes through DeviceField.SelectedChanged. That method asks the native layer
 * for the card's current and supported configuration and for the stream's pixel format and colour
 * space, then fills the other combo fields. The Get methods later read the chosen values back for
 * the start call, and PropertyChanged notifies the bound view.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fennodex.WPF.Controls;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
	public class DeckLinkOutputContext : INotifyPropertyChanged
	{
		/// <summary>
		/// Shared option list for the video-levels combo. Its first entry, LIMITED, is also the
		/// fallback range used by GetColorSpace.
		/// </summary>
		public static NativeStreamProperty<ColorSpaceRange>[] VideoRangeValues = new NativeStreamProperty<ColorSpaceRange>[]
		{
			new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.LIMITED, "Legal (Video)"),
			new NativeStreamProperty<ColorSpaceRange>(ColorSpaceRange.FULL, "Full")
		};

		private string streamId;
		public string StreamId
		{
			get
			{
				return streamId;
			}
			set
			{
				streamId = value;
				OnPropertyChanged("StreamId");
			}
		}

		/// <summary>
		/// Kept as the enum and exposed only as a display string through PixelFormat. It starts as
		/// I420 until UpdateDisplayModes reads the stream's real format.
		/// </summary>
		private VideoFrameBufferType _pixelFormat = VideoFrameBufferType.I420;

		public DeckLinkOutputContext(string streamId)
		{
			StreamId = streamId;

			DeviceField = new NativeStreamComboField<UInt64>();
			// Subscribed before any devices exist, so every later device selection reloads the
			// modes, connections and SDI options for that device.
			DeviceField.SelectedChanged += UpdateDisplayModes;
			DisplayModeField = new NativeStreamComboField<NativeStreamDisplayMode>();
			ConnectionTypeField = new NativeStreamComboField<DeckLinkConnectionType>();
			ColorspaceField = new ColorSpaceSelectorContext(PredefinedColorSpace.Rec709_Gamma2_4);
			SDIConfigField = new NativeStreamComboField<DeckLinkSDIConfig>();
			VideoLevelsField = new NativeStreamComboField<ColorSpaceRange>(VideoRangeValues);

			AllowApproximateGamma = true;
		}

		// This method is called when we get a callback from Delphi. Base usage is
		// (1) we show the popup window, both (1.1) all loaded streams are listed,
		// and (1.2) the popup window automatically starts device discovery
		// (2) Delphi notifies us of cards that can output to the list of found streams,
		// and the callback invokes this method to set up the combo box
		public void UpdateDevices(List<string> sourceDevices, List<UInt64> idList)
		{
			// The two lists are parallel: entry i of sourceDevices names the id at entry i of
			// idList, so idList needs at least as many entries. Clearing first keeps a repeated
			// discovery callback from adding duplicates.
			DeviceField.Options.Clear();
			for (int i = 0; i < sourceDevices.Count; i++)
			{
				string deviceName = sourceDevices[i];
				UInt64 deviceId = idList[i];
				DeviceField.Options.Add(new NativeStreamProperty<UInt64>(deviceId, deviceName));
			}
			if (DeviceField.Options.Count > 0)
			{
				// Picks the first device so that a selection exists. An empty list leaves the old
				// selection untouched.
				DeviceField.Selected = DeviceField.Options[0];
			}
		}

		public NativeStreamComboField<ulong> DeviceField { get; set; }
		public NativeStreamComboField<NativeStreamDisplayMode> DisplayModeField { get; set; }
		public NativeStreamComboField<DeckLinkConnectionType> ConnectionTypeField { get; set; }
		/// <summary>
		/// Read-only text. The setter of _pixelFormat in UpdateDisplayModes raises the change for
		/// this name by hand.
		/// </summary>
		public string PixelFormat { get => VideoFrameBufferTypeToString(_pixelFormat); }
		public NativeStreamComboField<DeckLinkSDIConfig> SDIConfigField { get; set; }
		public ColorSpaceSelectorContext ColorspaceField { get; set; }
		public NativeStreamComboField<ColorSpaceRange> VideoLevelsField { get; set; }


		private bool allowApproximateGamma = true;
		public bool AllowApproximateGamma
		{
			get => allowApproximateGamma;
			set
			{
				allowApproximateGamma = value;
				OnPropertyChanged("AllowApproximateGamma");
			}
		}

		/// <summary>
		/// This update methods retrieves the current configuration from Delphi based on the selected
		/// device, then updates the display mode, etc combo boxes to match the retrieved configuration
		/// </summary>
		public void UpdateDisplayModes(object sender, UInt64 deviceId)
		{
			// The device comes from DeviceField.Selected and not from the deviceId argument. With
			// no selection, nothing is queried and the fields keep their options.
			if (DeviceField.Selected != null)
			{
				LiveRoom_DeckLinkGetOutputDeviceCurrentConfiguration(
					DeviceField.Selected.Value,
					out DeckLinkConnectionType currentConnection,
					out DeckLinkSDIConfig currentSDIConfig,
					out NativeStreamDisplayMode currentDisplayMode
					);

				LiveRoom_GetStreamProperties(
					StreamId,
					out VideoFrameBufferType pixelFormat,
					out ColorSpacePrimitives colorSpace
				);

				// The colour space and range come from the stream's own properties, not from the
				// card, so the dialog starts out matching the source.
				VideoLevelsField.SetSelected(colorSpace.Range);
				ColorspaceField.SetSelected(colorSpace);
				_pixelFormat = pixelFormat;
				OnPropertyChanged("PixelFormat");

				LiveRoom_DeckLinkGetDeviceSupportedConfiguration(
					DeviceField.Selected.Value,
					DeckLinkDeviceMode.Output,
					out IntPtr connectionTypes, out IntPtr connectionNames,
					out IntPtr cfgTypes, out IntPtr cfgNames,
					out IntPtr modeNums,
					out IntPtr modeNames
				);

				List<int> intTypes = InteropHelpers.ConvertInt32List(connectionTypes);
				List<string> connectionTypeNames = InteropHelpers.ConvertStringList(connectionNames);
				List<int> intCfgTypes = InteropHelpers.ConvertInt32List(cfgTypes);
				List<string> cfgTypeNames = InteropHelpers.ConvertStringList(cfgNames);
				List<string> modeTypeNames = InteropHelpers.ConvertStringList(modeNames);
				List<int> modeTypeNums = InteropHelpers.ConvertInt32List(modeNums);

				// New collection instances replace the old ones instead of being cleared. Each
				// name list is indexed in step with its number list, so modeNames[i] labels
				// modeNums[i], cast to the enum.
				DisplayModeField.Options = new ObservableCollection<NativeStreamProperty<NativeStreamDisplayMode>>();
				for (int i = 0; i < modeTypeNums.Count; i++)
				{
					DisplayModeField.Options.Add(new NativeStreamProperty<NativeStreamDisplayMode>((NativeStreamDisplayMode)(modeTypeNums[i]), modeTypeNames[i]));
				}

				ConnectionTypeField.Options = new ObservableCollection<NativeStreamProperty<DeckLinkConnectionType>>();
				for (int i = 0; i < intTypes.Count; i++)
				{
					ConnectionTypeField.Options.Add(new NativeStreamProperty<DeckLinkConnectionType>((DeckLinkConnectionType)(intTypes[i]), connectionTypeNames[i]));
				}

				SDIConfigField.Options = new ObservableCollection<NativeStreamProperty<DeckLinkSDIConfig>>();
				for (int i = 0; i < intCfgTypes.Count; i++) {
					SDIConfigField.Options.Add(new NativeStreamProperty<DeckLinkSDIConfig>((DeckLinkSDIConfig)(intCfgTypes[i]), cfgTypeNames[i]));
				}
				// Runs only after all three option lists are rebuilt, so the card's current values
				// can be matched against the new options.
				SetFromConfiguration(currentConnection, currentSDIConfig, currentDisplayMode);
			}
		}

		public ulong GetDeviceId() {
			if (DeviceField.Selected != null) {
				return DeviceField.Selected.Value;
			}
			// UInt64.MaxValue means that no device is selected. StartButton_Click checks for it
			// before starting output.
			return UInt64.MaxValue;
		}

		public NativeStreamDisplayMode GetDisplayMode() {
			return DisplayModeField.Selected.Value;
		}

		public ColorSpacePrimitives GetColorSpace() {
			var cs = ColorspaceField.GetSelection();
			// The selector's range is overwritten by the levels combo. With no levels selection,
			// the first option is used, which is LIMITED from VideoRangeValues.
			cs.Range = VideoLevelsField.HasSelection() ? VideoLevelsField.Selected.Value : VideoLevelsField.Options.First().Value;
			return cs;
		}

		public DeckLinkConnectionType GetConnectionType() {
			return ConnectionTypeField.Selected.Value;
		}

		public DeckLinkSDIConfig GetSDIConfig() {
			return SDIConfigField.Selected.Value;
		}


		public void SetFromConfiguration(DeckLinkConnectionType connection, DeckLinkSDIConfig sdiConfig, NativeStreamDisplayMode displayMode)
		{
			ConnectionTypeField.SetSelected(connection);
			DisplayModeField.SetSelected(displayMode);
			SDIConfigField.SetSelected(sdiConfig);

			// When SetSelected leaves nothing chosen, for example because the current connection
			// is not among the options, the first option is used. An empty list stays unselected.
			if (ConnectionTypeField.Selected == null && ConnectionTypeField.Options.Count > 0) {
				ConnectionTypeField.Selected = ConnectionTypeField.Options[0];
			}

			if (SDIConfigField.Selected == null && SDIConfigField.Options.Count > 0) {
				SDIConfigField.Selected = SDIConfigField.Options[0];
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public Boolean GetAllowApproximateGamma() {
			return AllowApproximateGamma;
		}
	}
}
