/*
 * Shows a popup for choosing a screen or window to share, with resolution, frame rate, bitrate and
 * audio source, and then starts sharing in the video room. ShowPopup removes the 2K and 4K options
 * the caller disallows, hosts the control in a PopupWindow and handles Done, which the Share and
 * Cancel buttons raise after setting Result. A share whose audio device is also the active
 * microphone waits for the user's confirmation. DoScreenshare reads the selections, calls the
 * native share, saves the selections and then closes through CancelScreenshare, which detaches and
 * disposes the context. Preview images start captures as they load, and unloading stops all local
 * captures on a background task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI;
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using Fennodex.WPF.Controls;
using NativeMethods = Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.LiveRoom
{
    public partial class Screenshare : UserControl
    {
        /// <summary>
        /// Share sets this to true and Cancel sets it to false just before Done fires.
        /// </summary>
        public bool Result;

        public event EventHandler Done;

        public Screenshare()
        {
            InitializeComponent();
        }

        public ScreenshareContext ScreenshareContext
        {
            get { return DataContext as ScreenshareContext; }
            set { DataContext = value; }
        }

        public static void ShowPopup(bool enabled2k, bool enabled4k)
        {
            var screenshare = new Screenshare();
            var context = new ScreenshareContext();
            // 2K and 4K are offered only when the room's features allow them.
            if (!enabled2k)
            {
                // Options are removed by value, so the indices refer to the fixed ResolutionValues
                // table and not to the list being trimmed.
                context.ResolutionOptions.Remove(ScreenshareContext.ResolutionValues[3]);
            }
            if (!enabled4k)
            {
                context.ResolutionOptions.Remove(ScreenshareContext.ResolutionValues[4]);
            }
            var popupWindow = new PopupWindow(false);
            screenshare.DataContext = context;
            screenshare.HorizontalAlignment = HorizontalAlignment.Stretch;
            screenshare.VerticalAlignment = VerticalAlignment.Stretch;
            popupWindow.MainGrid.Children.Insert(0, screenshare);
            popupWindow.Title = "Screenshare";
            popupWindow.Width = 1028;
            popupWindow.Height = 540;
            popupWindow.Owner = Application.Current.MainWindow;
            popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            screenshare.Done += (sender, e) =>
            {
                var selector = sender as Screenshare;
                if (selector.Result)
                {
                    // With no audio selection this becomes InvalidAudioCaptureId, which never
                    // triggers the microphone check.
                    int selectedSystemAudioSource = context.SelectedAudioSource?.Value ?? InvalidAudioCaptureId;
                    int webrtcAudioSource = NativeMethods.WebRTC.WebRTC_GetMicIndex();
                    // The user needs to stop using the selected microphone to capture audio (otherwise the room would have echo)
                    if (selectedSystemAudioSource != InvalidAudioCaptureId && selectedSystemAudioSource == webrtcAudioSource)
                    {
                        var confirmation = ConfirmationRedesigned.ShowPopup(context.SelectedAudioSource.Message + " is being used as your microphone. Use it for streaming instead?", "Use device", "Cancel");
                        confirmation.Confirmed += (_sender, _e) =>
                        {
                            DoScreenshare();
                        };
                        // Returning here leaves the popup open; sharing starts only if the user
                        // confirms.
                        return;
                    }
                    else
                    {
                        DoScreenshare();
                    }
                }
                else
                {
                    CancelScreenshare();
                }
            };
            popupWindow.Show();

            // DataContext is cleared before Dispose so that the bindings let go of the context
            // first. DoScreenshare also ends by calling this.
            void CancelScreenshare()
            {
                screenshare.DataContext = null;
                context.Dispose();
                popupWindow.Close();
            }

            void DoScreenshare()
            {
                bool isDesktop = !context.ChosenContext.IsWindow; // Is Desktop
                int contextId = context.ChosenContext.Id;
                double framerate = context.SelectedFrameRate.Value;
                ScreenshareResolution resolution = context.SelectedResolutionOption.Value;
                // Kilobits are converted to bits per second, so a BitRate of 4000 becomes
                // 4,000,000.
                int minBitrateInBps = ScreenshareContext.MinBitRate * 1000;
                int maxBitrateInBps = context.BitRate * 1000;

                int audioCaptureIndex = context.SelectedAudioSource?.Value ?? InvalidAudioCaptureId;
                // Stereo is used when no channel layout is selected.
                NativeStreamAudioChannelLayout audioChannelLayout = context.SelectedAudioChannelLayout?.Value ?? NativeStreamAudioChannelLayout.LayoutStereo;

                LiveRoomInterface.LiveRoom_VideoRoomScreenshare(isDesktop, contextId, framerate, resolution,
                    minBitrateInBps, maxBitrateInBps, audioCaptureIndex, audioChannelLayout);

                context.SaveSelections();
                CancelScreenshare();
            }
        }

        /// <summary>
        /// Each preview image carries its capture source id in Tag, and the capture is sized to the
        /// image's rendered width and height.
        /// </summary>
        private void ScreenshareHost_Loaded(object sender, RoutedEventArgs ev)
        {
            var img = sender as Image;
            var id = (int)img.Tag;
            ScreenshareContext.StartCapture(id, (int)img.ActualWidth, (int)img.ActualHeight);
        }

        private void Screenshare_Unloaded(object sender, RoutedEventArgs e)
        {
            // The stop call runs on the thread pool so the unloading UI thread does not wait for
            // native captures to end.
            System.Threading.Tasks.Task.Run(() => { NativeMethods.LiveRoomInterface.LiveRoom_StopAllLocalScreenCaptures(); });
        }

        private void OnDone()
        {
            Done?.Invoke(this, EventArgs.Empty);
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            OnDone();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            OnDone();
        }

        private void ResetButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The null check covers the moment after CancelScreenshare has cleared DataContext.
            ScreenshareContext?.Reset();
        }

        private void BitrateSelector_OnUserModifiedBitRate(object sender, int bitRate)
        {
            ScreenshareContext?.OnUserModifiedBitRate(bitRate);
        }
    }
}
