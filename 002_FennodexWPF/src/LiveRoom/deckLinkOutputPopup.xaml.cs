/*
 * Code-behind for the output dialog, which uses a DeckLinkOutputContext as its DataContext. Loaded
 * starts native device discovery, and each callback marshals the found devices onto the dispatcher
 * into the context. Every property change on the context or its fields re-checks whether Start can
 * be enabled. Start passes the chosen values to the native output call and then closes the hosting
 * window. Unloaded ends the discovery subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Fennodex.WPF.Controls;
using Fennodex.UI.NativeMethods;
using System.ComponentModel;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using System.Windows.Threading;

namespace Fennodex.WPF.LiveRoom
{
	/// <summary>
	/// Interaction logic for DeckLinkOutputPopup.xaml
	/// </summary>
	public partial class DeckLinkOutputPopup : UserControl
	{
		Int64 discoverySubscriptionId = 0;
		/// <summary>
		/// Held in a field so the delegate stays reachable while the native side keeps calling it.
		/// A delegate that was only a local could be garbage-collected.
		/// </summary>
		DeckLinkDevicesUpdatedCallback discoveryCallback = null;

		public DeckLinkOutputPopup(string targetStreamId)
		{
			InitializeComponent();
			this.DataContext = new DeckLinkOutputContext(targetStreamId);
			// The fields raise their own PropertyChanged, so each one is subscribed in addition to
			// the context itself.
			outputContext.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.DeviceField.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.ConnectionTypeField.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.DisplayModeField.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.ColorspaceField.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.SDIConfigField.PropertyChanged += OutputContext_PropertyChanged;
			outputContext.VideoLevelsField.PropertyChanged += OutputContext_PropertyChanged;
			UpdateStartButtonStatus();
		}

		private DeckLinkOutputContext outputContext
		{
			get
			{
				// Returns null if DataContext is ever replaced by something other than the context
				// set in the constructor.
				return DataContext as DeckLinkOutputContext;
			}
		}

		public static void ShowPopup(string targetStreamId)
		{
			var page = new PopupWindow(false);
			var panel = new DeckLinkOutputPopup(targetStreamId);
			page.MainGrid.Children.Insert(0, panel);
			page.Title = "Output to DeckLink";
			page.Width = 790;
			page.Owner = System.Windows.Application.Current.MainWindow;
			// The width is fixed while the height follows the content. Show is non-modal, unlike
			// the HDR panel.
			page.SizeToContent = SizeToContent.Height;
			page.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			page.Show();
		}

		private void OnDevicesUpdated(IntPtr nameList, IntPtr idList)
		{
			// Convert the PointerToStringList into a C# List
			var managedNamesList = InteropHelpers.ConvertStringList(nameList);
			var managedIdList = InteropHelpers.ConvertUInt64List(idList);
			// The lists are converted immediately on the calling thread. Only the update of bound
			// collections is queued onto this control's dispatcher.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
			{
				outputContext.UpdateDevices(managedNamesList, managedIdList);
			}));
		}

		private void DeckLinkOutputPopup_Loaded(object sender, RoutedEventArgs e)
		{
			discoveryCallback = new DeckLinkDevicesUpdatedCallback(OnDevicesUpdated);
			discoverySubscriptionId = LiveRoom_DeckLinkStartDeviceDiscovery(discoveryCallback);
		}

		private void DeckLinkOutputPopup_Unloaded(object sender, RoutedEventArgs e)
		{
			// Uses the id returned by the start call to end that one subscription.
			LiveRoom_DeckLinkStopDeviceDiscovery(discoverySubscriptionId);
		}

		private void StartButton_Click(object sender, RoutedEventArgs e)
		{
			UInt64 deviceId = outputContext.GetDeviceId();
			// The MaxValue sentinel from GetDeviceId skips the start call, but the dialog still
			// closes.
			if (deviceId != UInt64.MaxValue) {
				LiveRoom_DeckLinkOutput_Start(outputContext.StreamId, deviceId,
					outputContext.GetConnectionType(),
					outputContext.GetDisplayMode(),
					outputContext.GetSDIConfig(),
					outputContext.GetColorSpace(),
					outputContext.GetAllowApproximateGamma());
			}
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		
		private void Close()
		{
			// GetWindow returns null when the control is not hosted in a window, so Close then
			// does nothing.
			Window popup = Window.GetWindow(this);
			popup?.Close();
		}

		private void OutputContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateStartButtonStatus();
		}

		private void UpdateStartButtonStatus()
		{
			// Start requires a stream id and a selection in every field. One empty combo, such as
			// a card that reports no SDI configs, keeps the button disabled.
			bool enabled = !string.IsNullOrEmpty(outputContext.StreamId);
			enabled &= outputContext.DeviceField.HasSelection();
			enabled &= outputContext.ConnectionTypeField.HasSelection();
			enabled &= outputContext.DisplayModeField.HasSelection();
			enabled &= outputContext.ColorspaceField.HasSelection();
			enabled &= outputContext.SDIConfigField.HasSelection();
			enabled &= outputContext.VideoLevelsField.HasSelection();
			StartButton.IsEnabled = enabled;
		}
	}
}
