/*
 * Draws a volume level by sizing an inner indicator to a fraction of the control's width; each
 * change to the Volume dependency property runs a static callback that passes the new value to the
 * resizing method.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for VolumeMeter.xaml
    /// </summary>
    public partial class VolumeMeter : UserControl
    {
        public static readonly DependencyProperty VolumeProperty =
          DependencyProperty.Register("Volume", typeof(float), typeof(VolumeMeter), new PropertyMetadata(new PropertyChangedCallback(OnVolumeChanged)));

        public float Volume {
            get { return (float)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public void VolumePropertyChanged(float newVol) {
            // Volume 0.5 at an ActualWidth of 200 gives a width of 100; resizing the control alone
            // doesn't recompute it.
            VolumeIndicator.Width = newVol * ActualWidth;
        }

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is VolumeMeter volumeMeter) {
                volumeMeter.VolumePropertyChanged((float)e.NewValue);
            }
        }

        public VolumeMeter()
        {
            InitializeComponent();
        }
    }
}
