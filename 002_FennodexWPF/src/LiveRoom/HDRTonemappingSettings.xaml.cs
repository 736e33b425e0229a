/*
 * Hosts the HDR settings panel, which edits a single SDR brightness value held natively. The
 * Loaded handler reads the native value into the SDRBrightnessBoost dependency property. Every
 * later change, including that load, goes back out through the property-changed callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Fennodex.WPF.Controls;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;

namespace Fennodex.WPF.LiveRoom
{
	/// <summary>
	/// Interaction logic for HDRTonemappingSettingsPopup.xaml
	/// </summary>
	public partial class HDRTonemappingSettings : UserControl
	{
		/// <summary>
		/// Default for the dependency property until Loaded replaces it with the native value.
		/// </summary>
		public static readonly float DefaultSDRBrightness = 280f;

		public float SDRBrightnessBoost
		{
			get { return (float)GetValue(SDRBrightnessBoostProperty); }
			set { SetValue(SDRBrightnessBoostProperty, value); }
		}

		public static readonly DependencyProperty SDRBrightnessBoostProperty =
			DependencyProperty.Register("SDRBrightnessBoost", typeof(float), typeof(HDRTonemappingSettings),
			new UIPropertyMetadata(DefaultSDRBrightness, new PropertyChangedCallback(SDRBrightnessBoostChanged)));

		private static void SDRBrightnessBoostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is HDRTonemappingSettings settings) {
				// Pushes each new value straight to the native video room. WPF skips the callback
				// when the new value equals the old one.
				LiveRoom_VideoRoomSetSDRBrightnessBoost(settings.SDRBrightnessBoost);
			}
		}

		public HDRTonemappingSettings()
		{
			InitializeComponent();
		}
		
		public static void ShowPopup()
		{
			var page = new PopupWindow(false);
			var panel = new HDRTonemappingSettings();
			panel.HorizontalAlignment = HorizontalAlignment.Stretch;
			panel.VerticalAlignment = VerticalAlignment.Stretch;
			page.MainGrid.Children.Insert(0, panel);
			page.Title = "HDR Settings";
			page.Width = 300;
			page.Height = 200;
			page.Owner = System.Windows.Application.Current.MainWindow;
			page.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Modal: this blocks until the window closes.
			page.ShowDialog();
		}

		private void HDRTonemappingSettingsControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Setting the property here fires SDRBrightnessBoostChanged when the native value
			// differs from 280, which writes the same value back.
			SDRBrightnessBoost = LiveRoom_VideoRoomGetSDRBrightnessBoost();
		}
    }
}
