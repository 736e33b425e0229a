#nullable enable
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.Configuration;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.LiveRoom;

namespace Fennodex.WPF.Integrations;

/// <summary>
///     Interaction logic for DaVinciResolvesStreamControl.xaml
/// </summary>
public partial class DaVinciResolveStreamControl : UserControl
{
    /// <summary>
    ///     The screen share frame rate when it is simultaneously streaming with DeckLink.
    /// </summary>
    private const double DeckLinkScreenShareFrameRate = 15.0;

    /// <summary>
    ///     The screen share frame rate when it is the only streaming mode.
    /// </summary>
    private const double ScreenShareOnlyFrameRate = 30.0;

    public DaVinciResolveStreamControl(long windowHandle, string windowName, Room currentRoom,
        StreamingContext streamingContext)
    {
        InitializeComponent();

        // DataContext has to be set before the event wiring below, because IntegrationContext
        // reads it back from DataContext and would be null otherwise.
        DataContext = new DaVinciResolveIntegrationContext(windowHandle, windowName, currentRoom, streamingContext);

        IntegrationContext.PropertyChanged += IntegrationContext_PropertyChanged!;
        DeckLinkStreamControl.OnDevicesUpdated += OnDeckLinkDevicesUpdated;
        // Any DeckLink field edit refreshes the signal labels in the metadata view.
        IntegrationContext.DeckLinkContext.ConfigurationFieldChanged += (_, _) => { OnDeckLinkConfigUpdated(); };

        // This runs last so the start button, icon and panels match the context's initial stream
        // type.
        ShowMetadataView();
    }

    public DaVinciResolveIntegrationContext? IntegrationContext
    {
        get => DataContext as DaVinciResolveIntegrationContext;
        set => DataContext = value;
    }

    /// <summary>
    ///     Minimizes the popup by invoking the native API.
    /// </summary>
    private void HideButton_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Marking the event handled keeps this click from bubbling up to the window bar, whose
        // left-button-down handler starts a drag.
        e.Handled = true;
        IntegrationPopup? window = (IntegrationPopup?)Window.GetWindow(this);
        window?.Minimize();
    }

    private void ExpandButton_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        Submenu.IsOpen = true;
    }

    /// <summary>
    ///     Launches the help article URL in the user's browser.
    /// </summary>
    private void HelpArticleButton_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        BrowserLauncher.LaunchUrl("https://help.example/hc/en-us/articles/6814442102419");
    }

    private void WindowBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        IntegrationPopup? window = Window.GetWindow(this) as IntegrationPopup;
        window?.StartDragging();
    }

    private void WindowBar_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        IntegrationPopup? window = Window.GetWindow(this) as IntegrationPopup;
        window?.StopDragging();
    }

    /// <summary>
    ///     Cancels any changes made to the settings panel and reverts back to the state before visiting the panel.
    /// </summary>
    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        // If modified changes are discarded, we want to revert back to the original config
        if (IntegrationContext!.PreviousDeckLinkConfig is
            {
            } config)
        {
            // This restores the snapshot taken when the settings panel opened. The SDI config is
            // read from the current state, so it is not reverted.
            IntegrationContext!.DeckLinkContext.SetFromConfiguration(
                config.DeviceName,
                config.ConnectionType,
                config.BitRate,
                config.AudioChannelLayout,
                IntegrationContext!.DeckLinkContext.GetSDIConfig(),
                config.DisplayMode,
                config.PixelFormat,
                config.ColorSpace,
                config.AllowApproximateGamma,
                config.EnablePixelWeaveScaling,
                false);
        }

        // When the context reports this change, the property-changed handler switches back to the
        // metadata view.
        IntegrationContext!.IsSettingsMenuOpened = false;
    }

    /// <summary>
    ///     Persists any changes made to the DeckLink configuration and return to the main view.
    /// </summary>
    private void SaveButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Edits are made directly on DeckLinkContext, so saving only closes the panel without
        // reverting them.
        IntegrationContext!.IsSettingsMenuOpened = false;
    }

    /// <summary>
    ///     Switches the stream option to use DeckLink simultaneous output stream.
    /// </summary>
    private void DeckLinkStreamOption_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        Submenu.IsOpen = false;
        // Picking the mode that is already active does not count as a user choice, so device
        // changes may still switch the mode automatically.
        if (IntegrationContext!.SelectedStreamType != DaVinciResolveIntegrationContext.StreamType.DeckLink)
        {
            IntegrationContext!.SelectedStreamType = DaVinciResolveIntegrationContext.StreamType.DeckLink;
            IntegrationContext!.DidUserChooseStreamMode = true;
        }
    }

    /// <summary>
    ///     Switches the stream option to screenshare only.
    /// </summary>
    private void ScreenShareStreamOption_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        Submenu.IsOpen = false;
        // As with DeckLink, reselecting the current mode leaves DidUserChooseStreamMode unchanged.
        if (IntegrationContext!.SelectedStreamType != DaVinciResolveIntegrationContext.StreamType.ScreenShare)
        {
            IntegrationContext!.SelectedStreamType = DaVinciResolveIntegrationContext.StreamType.ScreenShare;
            IntegrationContext!.DidUserChooseStreamMode = true;
        }
    }

    private void SettingsIcon_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Show/Hide submenu
        IntegrationContext!.IsSettingsMenuOpened = !IntegrationContext!.IsSettingsMenuOpened; // toggle
    }

    /// <summary>
    ///     Wires other data bounded events.
    /// </summary>
    private void IntegrationContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties change the visible panels. Other changes are ignored here.
        if (e.PropertyName == nameof(IntegrationContext.SelectedStreamType))
        {
            // Metadata view
            ShowMetadataView();
        }
        else if (e.PropertyName == nameof(IntegrationContext.IsSettingsMenuOpened))
        {
            if (IntegrationContext.IsSettingsMenuOpened)
            {
                ShowSettingsMenu();
            }
            else
            {
                ShowMetadataView();
            }
        }
    }

    /// <summary>
    /// Refreshes the selected inputs in the property editor.
    /// This should be called after entering / exiting settings state,
    /// or after an active stream stops.
    /// </summary>
    public void UpdateSettingsPanel()
    {
        // The work is queued on the dispatcher, so it runs on the UI thread after the current
        // handler returns. Callers do not wait for it.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
        {
            // Update selections in settings menu
            NativeStreamProperty<ulong?>? deviceSelection = IntegrationContext!.DeckLinkContext.DeviceField.Selected;
            // With no selected device, the device label keeps its previous text.
            if (deviceSelection != null)
            {
                DeckLinkDeviceMetadata.Value = deviceSelection.Message;
            }

            var ctx = IntegrationContext!.DeckLinkContext;
            NativeStreamDeckLinkConfiguration? config = ctx.GetCurrentConfiguration();
            // Without a configuration, every label except the device label keeps its previous
            // value.
            if (config == null)
            {
                return;
            }
            
            LiveRoomInterface.LiveRoom_DeckLinkGetDisplayModeName(config.DisplayMode, out var outModeName);
            var modeName = InteropHelpers.ConvertInteropString(outModeName);
            DeckLinkSignalMetadata.Value = modeName;

            var modeWidth = 0;
            var modeHeight = 0;
            LiveRoomInterface.LiveRoom_DeckLinkGetDisplayModeResolution(config.DeviceId,
                LiveRoomInterface.DeckLinkDeviceMode.Input, config.DisplayMode,
                out modeWidth, out modeHeight);
            // For example, a 1920 by 1080 mode shows as "1920 X 1080".
            DeckLinkResolutionMetadata.Value = $"{modeWidth} X {modeHeight}";

            LiveRoomInterface.LiveRoom_DeckLinkGetDisplayModeFrameRate(config.DeviceId, config.DisplayMode,
                out double frameRate);
            // N2 uses the current culture and always gives two decimals, so 29.97 shows as "29.97"
            // and 30 as "30.00".
            var fpsString = $"{frameRate:N2}";
            DeckLinkFrameRateMetadata.Value = $"{fpsString} FPS";

            DeckLinkPixelFormatMetadata.Value = NativeStreamSelectorUtils.GetPixelFormatName(config.PixelFormat);

            DeckLinkMatrixMetadata.Value = NativeStreamSelectorUtils.GetColorSpaceName(config.ColorSpace.Matrix);
        }));
    }

    /// <summary>
    /// This is raised by the property editor when the DeckLink device list changes.
    /// </summary>
    private void OnDeckLinkDevicesUpdated()
    {
        // When user is in Metadata mode and devices are updated (e.g. plugged in),
        // Change to DeckLink mode if they had no options before
        var devicesAvailable = IntegrationContext!.DeckLinkContext.DeviceField.Options.Count > 0;
        // The automatic switch to DeckLink only happens until the user picks a mode from the
        // submenu. Losing all devices never switches back to screen share.
        if (devicesAvailable && !IntegrationContext!.DidUserChooseStreamMode)
        {
            IntegrationContext!.SelectedStreamType = DaVinciResolveIntegrationContext.StreamType.DeckLink;
        }

        // The DeckLink entry is offered in the submenu only while at least one device is listed.
        DeckLinkStreamOption.Visibility = devicesAvailable ? Visibility.Visible : Visibility.Collapsed;
        if (IntegrationContext!.SelectedStreamType == DaVinciResolveIntegrationContext.StreamType.DeckLink)
        {
            StartStreamButton.IsEnabled = devicesAvailable;
        }
    }

    private void OnDeckLinkConfigUpdated()
    {
        UpdateSettingsPanel();
    }

    /// <summary>
    /// Opens the settings panel. The snapshot must be taken before any edit so that Cancel can
    /// restore it.
    /// </summary>
    private void ShowSettingsMenu()
    {
        // Store current state in context
        IntegrationContext!.PreviousDeckLinkConfig = IntegrationContext!.DeckLinkContext.GetCurrentConfiguration();

        DeckLinkMetadataContainer.Visibility = Visibility.Collapsed;
        ScreenShareMetadataContainer.Visibility = Visibility.Collapsed;
        // In screen share mode both metadata panels and the settings panel end up collapsed, which
        // leaves the middle row empty.
        Visibility settingsViewVisibility = IntegrationContext!.SelectedStreamType ==
            DaVinciResolveIntegrationContext.StreamType.DeckLink
            ? Visibility.Visible
            : Visibility.Collapsed;
        SettingsContainer.Visibility = settingsViewVisibility;
        DeckLinkStreamControl.Visibility = settingsViewVisibility;
    }

    /// <summary>
    /// Shows the metadata panel (the default view that isn't a setting.)
    /// </summary>
    private void ShowMetadataView()
    {
        DeckLinkStreamControl.Visibility = Visibility.Collapsed;
        SettingsContainer.Visibility = Visibility.Collapsed;

        // If the stream type is neither value, only the settings views are hidden and the button
        // keeps its previous label.
        if (IntegrationContext!.SelectedStreamType == DaVinciResolveIntegrationContext.StreamType.DeckLink)
        {
            // Update the button to reflect current stream type
            StartStreamButton.Content = "Stream with DeckLink";
            // Without any DeckLink device, starting is disabled in this mode.
            StartStreamButton.IsEnabled = IntegrationContext!.DeckLinkContext.DeviceField.Options.Count > 0;

            DeckLinkMetadataContainer.Visibility = Visibility.Visible;
            ScreenShareMetadataContainer.Visibility = Visibility.Collapsed;
            SettingsIcon.Visibility = Visibility.Visible; // for the DeckLink settings
        }
        else if (IntegrationContext!.SelectedStreamType == DaVinciResolveIntegrationContext.StreamType.ScreenShare)
        {
            // Update the button to reflect current stream type
            StartStreamButton.Content = "Start stream with screenshare only";
            StartStreamButton.IsEnabled = true;

            DeckLinkMetadataContainer.Visibility = Visibility.Collapsed;
            ScreenShareMetadataContainer.Visibility = Visibility.Visible;
            SettingsIcon.Visibility = Visibility.Collapsed; // no configurable resolution in this mode
        }
    }

    private void StartStreamButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Start with Screenshare + DeckLink
        if (IntegrationContext.SelectedStreamType == DaVinciResolveIntegrationContext.StreamType.DeckLink)
        {
            var deviceId = IntegrationContext!.DeckLinkContext.DeviceField.Selected?.Value;
            // With no device selected, neither the capture nor the screen share is started.
            if (!deviceId.HasValue)
            {
                return;
            }

            // The capture card stream starts first, then a 15 fps 720p screen share of the
            // integrated window runs alongside it.
            LiveRoomInterface.LiveRoom_StartNativeStreamDeckLinkCapture(deviceId.Value,
                DeckLinkStreamControlContext.MinBitRate,
                IntegrationContext.DeckLinkContext.GetBitRate(),
                IntegrationContext.DeckLinkContext.GetConnectionType(),
                IntegrationContext.DeckLinkContext.GetDisplayMode(),
                IntegrationContext.DeckLinkContext.GetPixelFormat(),
                IntegrationContext.DeckLinkContext.GetColorspace(),
                IntegrationContext.DeckLinkContext.GetAllowApproximateGamma(),
                IntegrationContext.DeckLinkContext.GetEnablePixelWeaveScaling(),
                IntegrationContext.DeckLinkContext.GetAudioChannelLayout());

            // Always use 720p resolution when DeckLink is enabled.
            LiveRoomInterface.LiveRoom_VideoRoomScreenshare(false, (int)IntegrationContext!.WindowHandle,
                DeckLinkScreenShareFrameRate, LiveRoomInterface.ScreenshareResolution._720p,
                ScreenshareContext.MinBitRate * 1000, LiveRoomInterface.GetDefaultBitRate(
                        LiveRoomInterface.ScreenshareResolution._720p) *
                    1000,
                // Screen capture card for screenshare is not supported via this integration,
                // that is what the native stream is for.
                LiveRoomInterface.InvalidAudioCaptureId,
                LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo);
        }
        else if (IntegrationContext.SelectedStreamType == DaVinciResolveIntegrationContext.StreamType.ScreenShare)
        {
            // Screen share only runs at 30 fps and 1080p, with the same bit-rate scaling by 1000.
            LiveRoomInterface.LiveRoom_VideoRoomScreenshare(false, (int)IntegrationContext!.WindowHandle,
                ScreenShareOnlyFrameRate, LiveRoomInterface.ScreenshareResolution._1080p,
                ScreenshareContext.MinBitRate * 1000, LiveRoomInterface.GetDefaultBitRate(
                        LiveRoomInterface.ScreenshareResolution._1080p) *
                    1000,
                // Screen capture card for screenshare is not supported via this integration,
                // that is what the native stream is for.
                LiveRoomInterface.InvalidAudioCaptureId,
                LiveRoomInterface.NativeStreamAudioChannelLayout.LayoutStereo);
        }
    }

    /// <summary>
    /// Stops the stream in either mode and then refreshes the labels from the current settings.
    /// </summary>
    private void StopStreamButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Stop both simultaneous streams
        LiveRoomInterface.LiveRoom_StopScreenshare();
        // The native stream is stopped even in screen share only mode, so one button covers both
        // modes.
        LiveRoomInterface.LiveRoom_StopNativeStream();

        OnDeckLinkConfigUpdated();
    }
}
