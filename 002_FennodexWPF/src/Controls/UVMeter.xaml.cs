/*
 * Draws a live audio input level meter. From load until unload it reads the level on every
 * rendered frame, or uses 0 when metering is disabled, and sizes the indicator to that fraction of
 * the meter's width. The first change sets the width directly. Each later change animates from the
 * current width to the new one over the time since the previous change, so the bar follows the
 * level smoothly.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Media.Animation;

namespace Fennodex.WPF.Controls
{
    public partial class UVMeter : Grid
    {
        double volume = 0;
        /// <summary>
        /// Zero means no level change has been seen yet, which selects the direct width assignment
        /// below.
        /// </summary>
        long lastVolumeChangeMS = 0;

        public UVMeter()
        {
            InitializeComponent();
        }

        private void CompositionTargetOnRendering(object sender, EventArgs e)
        {
            double vol = LiveRoomInterface.LiveRoom_AudioInputLevelMeter_GetEnabled() ? LiveRoomInterface.LiveRoom_AudioInputLevelMeter_GetLevelDBFSScaled() : 0;
            if (vol != volume)
            {
                volume = vol;

                long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                if (lastVolumeChangeMS == 0)
                {
                    VolumeIndicator.Width = volume * this.ActualWidth;
                }
                else
                {
                    // Reading Width returns the current animated value, so each animation
                    // continues from where the bar is. For example, a level of 0.5 on a 200-wide
                    // meter, 40 ms after the last change, animates to 100 over 40 ms.
                    var widthAnimation = new DoubleAnimation(VolumeIndicator.Width, volume * this.ActualWidth, TimeSpan.FromMilliseconds(now - lastVolumeChangeMS), FillBehavior.HoldEnd);
                    
                    VolumeIndicator.BeginAnimation(Border.WidthProperty, widthAnimation);
                }
                lastVolumeChangeMS = now;
            }
        }

        private void UVMeter_OnLoaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering += CompositionTargetOnRendering;
        }

        private void UVMeter_OnUnloaded(object sender, RoutedEventArgs e)
        {
            CompositionTarget.Rendering -= CompositionTargetOnRendering;
        }
    }
}
