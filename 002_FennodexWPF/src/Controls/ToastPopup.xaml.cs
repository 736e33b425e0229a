/*
 * Shows one toast at a time over the application's main window, through the static Error, Success
 * and Warning entry points that all feed ShowPopupMessage. The shared static currentPopup is the
 * gate: a new toast is dropped while the previous one is still open. Show styles the popup by
 * type, measures its content, places it centered near the bottom of the main window, opens it and
 * starts a DispatcherTimer that closes it after the given seconds. The close button can end it
 * earlier.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Fennodex.WPF.Controls
{
	public partial class ToastPopup : Popup
	{
		private enum ToastType
		{
			Success,
			Warning,
			Error
		}

		private const double DefaultTimeoutSeconds = 3.0;

		/// <summary>
		/// Most recently created toast, kept only to check whether it is still open. Messages
		/// arriving meanwhile are discarded, not queued.
		/// </summary>
		private static ToastPopup currentPopup;

		public ToastPopup()
		{
			this.InitializeComponent();
		}

		public static void Error(string message, bool closeable = true, double seconds = DefaultTimeoutSeconds)
		{
			ToastPopup.ShowPopupMessage(ToastType.Error, message, closeable, seconds);
		}

		public static void Success(string message, bool closeable = true, double seconds = DefaultTimeoutSeconds)
		{
			ToastPopup.ShowPopupMessage(ToastType.Success, message, closeable, seconds);
		}

		public static void Warning(string message, bool closeable = true, double seconds = DefaultTimeoutSeconds)
		{
			ToastPopup.ShowPopupMessage(ToastType.Warning, message, closeable, seconds);
		}

		private static void ShowPopupMessage(ToastType type, string message, bool closeable, double seconds)
		{
			// An empty or null message, an open toast, a missing main window or a minimized one
			// all mean nothing is shown.
			if (!string.IsNullOrEmpty(message) && (ToastPopup.currentPopup == null || !ToastPopup.currentPopup.IsOpen))
			{
				if (Application.Current != null && Application.Current.MainWindow != null &&
					Application.Current.MainWindow.WindowState != WindowState.Minimized)
				{
					ToastPopup.currentPopup = new ToastPopup();
					ToastPopup.currentPopup.Show(type, message, closeable, seconds);
				}
			}
		}

		private void Show(ToastType type, string message, bool closeable, double seconds)
		{
			switch (type)
			{
				case ToastType.Success:
					this.ToastPopupContent.Background = Application.Current.TryFindResource("FennodexSuccess") as SolidColorBrush;
					this.ToastPopupImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/check-mark.png"));
					break;
				case ToastType.Warning:
					this.ToastPopupContent.Background = Application.Current.TryFindResource("FennodexWarning") as SolidColorBrush;
					this.ToastPopupImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/info.png"));
					break;
				case ToastType.Error:
					this.ToastPopupContent.Background = Application.Current.TryFindResource("FennodexError") as SolidColorBrush;
					this.ToastPopupImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/info.png"));
					break;
			}

			this.CloseButton.Visibility = closeable ? Visibility.Visible : Visibility.Collapsed;

			this.ToastPopupMessage.Text = message;

			Window mainWindow = Application.Current.MainWindow;

			if (mainWindow != null)
			{
				// Forces a layout pass so the content's ActualWidth and ActualHeight are known
				// before the popup opens; the offsets below depend on them.
				this.ToastPopupContent.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				this.ToastPopupContent.Arrange(new Rect(0, 0, mainWindow.ActualWidth, mainWindow.ActualHeight));

				this.PlacementTarget = mainWindow;
				this.Placement = PlacementMode.Relative;
				// Offsets are relative to the window's top-left. Example: window 800x600, content
				// 300x40 gives VerticalOffset 600 - 80 = 520 and HorizontalOffset (800 - 300) / 2
				// = 250, so the toast is centered with its bottom 40 above the window's bottom
				// edge.
				this.VerticalOffset = mainWindow.ActualHeight - (this.ToastPopupContent.ActualHeight * 2.0);
				this.HorizontalOffset = (mainWindow.ActualWidth - this.ToastPopupContent.ActualWidth) / 2.0;

				this.IsOpen = true;

				DispatcherTimer timer = new DispatcherTimer();
				timer.Interval = TimeSpan.FromSeconds(seconds);
				timer.Start();

				// The handler stops the timer on its first tick, so it closes the toast once. If
				// the close button already closed it, the tick just sets IsOpen false again.
				timer.Tick += (a, b) =>
				{
					this.IsOpen = false;
					timer.Stop();
				};
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			// Closing frees the slot, since ShowPopupMessage only checks IsOpen before creating
			// the next toast.
			this.IsOpen = false;
		}
	}
}
