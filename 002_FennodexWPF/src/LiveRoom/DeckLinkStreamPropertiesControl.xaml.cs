/*
 * Runs DeckLink device discovery while the panel is loaded and feeds the device list into the
 * shared context. The native callback copies the name and id lists at once, then queues a
 * UI-thread update that stores the devices, reloads the fields and raises OnDevicesUpdated.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Navigation;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Lógica de interacción para DeckLinkStreamPropertiesControl.xaml
    /// </summary>
    public partial class DeckLinkStreamPropertiesControl : UserControl
    {
        public DeckLinkStreamPropertiesControl()
        {
            InitializeComponent();
            // Keeps the callback in a field so the delegate handed to native code stays referenced
            // and is not garbage-collected while discovery may still call it.
            deckLinkDevicesUpdatedCallback = OnDevicesUpdatedCallback;
        }

        public DeckLinkStreamControlContext DeckLinkContext
        {
            get => DataContext as DeckLinkStreamControlContext;
            set => DataContext = value;
        }

        public delegate void OnDevicesUpdatedDelegate();
        public OnDevicesUpdatedDelegate OnDevicesUpdated;

        LiveRoomInterface.DeckLinkDevicesUpdatedCallback deckLinkDevicesUpdatedCallback;

        void OnDevicesUpdatedCallback(IntPtr nameList, IntPtr idList)
        {
            // Converted before dispatching, so the queued UI work uses only managed copies and
            // never the native pointers.
            var managedNamesList = InteropHelpers.ConvertStringList(nameList);
            var managedIdList = InteropHelpers.ConvertUInt64List(idList);
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                DeckLinkContext.UpdateDevices(managedNamesList, managedIdList);
                DeckLinkContext.ReloadFieldsConfig(true);
                OnDevicesUpdated?.Invoke();
            }));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(url);
        }

        /// <summary>
        /// A value of -1 means there is no active subscription. Loaded stops any previous
        /// subscription before starting a new one, so a repeated Loaded leaves only one running.
        /// </summary>
        long discoverySubscriptionId = -1;
        private void DeckLinkStreamPropertiesControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (discoverySubscriptionId >= 0)
            { 
                LiveRoomInterface.LiveRoom_DeckLinkStopDeviceDiscovery(discoverySubscriptionId);
            }
            discoverySubscriptionId = LiveRoomInterface.LiveRoom_DeckLinkStartDeviceDiscovery(deckLinkDevicesUpdatedCallback);
        }

        private void DeckLinkStreamPropertiesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LiveRoomInterface.LiveRoom_DeckLinkStopDeviceDiscovery(discoverySubscriptionId);
            // Resets the marker to -1 so that the next Loaded does not stop this id again.
            discoverySubscriptionId = -1;
        }
    }
}
