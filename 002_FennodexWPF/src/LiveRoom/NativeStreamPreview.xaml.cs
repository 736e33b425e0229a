/*
 * Shows a live preview of an NDI, DeckLink or other capture device stream, with a placeholder when
 * no stream runs, an audio level meter and a panel of stream metadata. The start methods hand the
 * capture to VideoView together with this control's audio meter and metadata delegates. Native
 * code reports back through those delegates, and each report is queued onto the UI thread. There
 * it fills the metadata tags, seeds the YUV matrix choice once, shows the export button and raises
 * the resolution, frame rate and metadata events. StopCapture and unloading hide the metadata
 * again, and a failed capture brings the placeholder back.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Windows;
using System.Windows.Controls;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using NativeAudioChannelLayout = Fennodex.UI.NativeMethods.LiveRoomInterface.NativeStreamAudioChannelLayout;
namespace Fennodex.WPF.LiveRoom
{

	/// <summary>
	/// Interaction logic for NativeStreamPreview.xaml
	/// </summary>
	public partial class NativeStreamPreview : UserControl
	{
		/// <summary>
		/// The view model set as this control's DataContext. It holds the YUV matrix options and
		/// the matrix reported by the stream.
		/// </summary>
		public class PreviewDataContext : Controls.BaseDataContext
		{
			public NativeStreamComboField<ColorSpaceMatrix> YUVMatrix { get; set; }
			private ColorSpaceMatrix? _detected;
			/// <summary>
			/// Setting this also picks the matching option, adds " (detected)" to its label and
			/// raises a change for YUVMatrix so bindings refresh.
			/// </summary>
			public ColorSpaceMatrix? DetectedYUVMatrix
			{
				get => _detected;
				set {
					_detected = value;
					// Only BT709 maps to the first option; any other value, null included, maps to
					// the second. Example: BT2020_NCL gives index 1, whose label becomes "Rec.
					// 2020 (detected)".
					var detected = YUVMatrix.Options[((value == Fennodex.UI.NativeMethods.ColorSpaceMatrix.BT709) ? 0 : 1)];
					detected.Message += " (detected)";
					YUVMatrix.Selected = detected;
					OnPropertyChanged("YUVMatrix");
				}
			}

			public PreviewDataContext()
			{
				// The option order matters, because the DetectedYUVMatrix setter picks options by
				// index 0 and 1.
				YUVMatrix = new NativeStreamComboField<ColorSpaceMatrix>(new System.Collections.Generic.List<NativeStreamProperty<ColorSpaceMatrix>>()
				{
					new NativeStreamProperty<ColorSpaceMatrix>(ColorSpaceMatrix.BT709, "Rec. 709", null),
					new NativeStreamProperty<ColorSpaceMatrix>(ColorSpaceMatrix.BT2020_NCL, "Rec. 2020", null)
				});
				// Starting with no selection lets the first DeckLink or other-device metadata
				// report seed the choice.
				YUVMatrix.Selected = null;
				OnPropertyChanged("YUVMatrix");
			}
		}

		/// <summary>
		/// Null when DataContext has been replaced by anything other than a PreviewDataContext.
		/// </summary>
		public PreviewDataContext PreviewContext => DataContext as PreviewDataContext;

		public bool HideMetadataFields
		{
			get => (bool)GetValue(HideMetadataFieldsProperty);
			set => SetValue(HideMetadataFieldsProperty, value);
		}
		/// <summary>
		/// Defaults to false, so the metadata panel shows until a host sets this to true.
		/// </summary>
		public static readonly DependencyProperty HideMetadataFieldsProperty = DependencyProperty.Register(
			"HideMetadataFields", typeof(bool), typeof(NativeStreamPreview),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, OnHideMetadataFieldsChanged));

		private static void OnHideMetadataFieldsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var preview = (NativeStreamPreview)d;
			preview.MetadataContainer.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Raised on the UI thread after each metadata report, with the stream height in pixels
		/// cast to int.
		/// </summary>
		public delegate void OnResolutionUpdatedCallback(int newHeight);
		public event OnResolutionUpdatedCallback OnResolutionUpdated = null;

		public delegate void OnFrameRateUpdatedCallback(double newFPS);
		public event OnFrameRateUpdatedCallback OnFrameRateUpdated = null;

		public delegate void OnMetadataChangedCallback();
		/// <summary>
		/// Raised last in each metadata report, after the tags and the resolution and frame rate
		/// events.
		/// </summary>
		public event OnMetadataChangedCallback OnMetadataChanged = null;

		/// <summary>
		/// The delegates handed to native capture code are kept in fields so they stay reachable,
		/// and are not garbage-collected, for as long as this control lives.
		/// </summary>
		private AudioMeterStatusCallback audioMeterStatusCallback = null;
		private NDIMetadataUpdatedCallbackInterop ndiMetadataUpdatedCallback = null;
		private DeckLinkMetadataUpdatedCallbackInterop deckLinkMetadataUpdatedCallback = null;
		private OtherDeviceMetadataUpdatedCallbackInterop otherDeviceMetadataUpdatedCallback = null;

		public NativeStreamPreview()
		{
			InitializeComponent();

			// The three metadata fields bind to different overloads of OnMetadataUpdated, chosen
			// by each field's delegate type.
			audioMeterStatusCallback = OnAudioMeterUpdate;
			ndiMetadataUpdatedCallback = OnMetadataUpdated;
			deckLinkMetadataUpdatedCallback = OnMetadataUpdated;
			otherDeviceMetadataUpdatedCallback = OnMetadataUpdated;

			// The preview starts idle, with the placeholder showing until a capture starts.
			ShowPlaceholder();

			VideoView.CaptureFailed += OnCaptureFailed;

			// Each control gets its own view model, so YUV matrix state is not shared between
			// previews.
			DataContext = new PreviewDataContext();
		}

		private void HidePlaceholder()
		{
			VideoView.Visibility = Visibility.Visible;
			PreviewPlaceholder.Visibility = Visibility.Collapsed;

			// UpdateLayout forces layout at once, so the swap between video and placeholder
			// applies without waiting for the next layout pass.
			InvalidateVisual();
			UpdateLayout();
		}

		private void ShowPlaceholder()
		{
			VideoView.Visibility = Visibility.Collapsed;
			PreviewPlaceholder.Visibility = Visibility.Visible;

			InvalidateVisual();
			UpdateLayout();
		}

		private void ShowExportFrameButton()
		{
			// The button is shown only when native code reports that a frame can be exported.
			// Nothing here hides it; HideMetadata collapses it.
			if (LiveRoomInterface.LiveRoom_NativeStreamCanExportNextFrame())
			{
				ExportFrameButton.Visibility = Visibility.Visible;
			}
		}

		public void StartNDICapture(string sourceName, NDISourceBandwidth bandwidth, NDIPixelFormat colorFormat, UI.NativeMethods.ColorSpaceRange colorSpaceRange)
		{
			// A null or empty source name starts no capture and leaves the placeholder showing.
			if (!string.IsNullOrEmpty(sourceName))
			{
				HidePlaceholder();
				VideoView.StartNDICapture(sourceName, bandwidth, colorFormat, colorSpaceRange, audioMeterStatusCallback, ndiMetadataUpdatedCallback);
			}
			else
			{
				ShowPlaceholder();
			}
		}

		public void StartDeckLinkCapture(UI.NativeMethods.Configuration.NativeStreamDeckLinkConfiguration config)
		{
			// The placeholder is hidden here only for a non-null configuration. The DeckLink
			// metadata handler also hides it when a report arrives.
			if (config != null)
			{
				HidePlaceholder();
			}
			VideoView.StartDeckLinkCapture(config, audioMeterStatusCallback, deckLinkMetadataUpdatedCallback);
		}

		public void OnCaptureFailed(object sender, EventArgs args)
		{
			ShowPlaceholder();
		}

		public void StartOtherDeviceCapture(
			Fennodex.UI.NativeMethods.LiveRoomInterface.DeviceSelectionType selectionType,
			int videoCaptureId, 
			int audioCaptureId, 
			double frameRate, 
			int bitrate, 
			UI.NativeMethods.LiveRoomInterface.NativeStreamPixelFormat pixelFormat, 
			UI.NativeMethods.ColorSpacePrimitives colorSpace,
			int quality, 
			NativeAudioChannelLayout audioChannelLayout)
		{
			// A negative video device id starts no capture and shows the placeholder instead.
			if (videoCaptureId >= 0)
			{
				// Any running capture is stopped, and its metadata hidden, before the new device
				// starts.
				StopCapture();
				HidePlaceholder();
				VideoView.StartOtherDeviceCapture(
					selectionType,
					videoCaptureId,
					audioCaptureId,
					frameRate,
					bitrate,
					pixelFormat,
					colorSpace,
					quality,
					audioChannelLayout,
					audioMeterStatusCallback,
					otherDeviceMetadataUpdatedCallback);
			}
			else
			{
				ShowPlaceholder();
			}
		}

		public void OnAudioMeterUpdate(
			float value
			)
		{
			// Native code may call this from any thread, so the level is queued onto the
			// dispatcher, where WPF elements may be touched.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				VolumeMeter.Volume = value;
			}));
		}

		public void StopCapture()
		{
			VideoView.StopCapture();
			HideMetadata();
		}

		private void NativeStreamPreview_OnUnloaded(object sender, RoutedEventArgs e)
		{
			ShowPlaceholder();
			// Resetting the meter to 0 leaves no stale level showing.
			OnAudioMeterUpdate(0.0f);
			HideMetadata();
		}

		private void HideMetadata()
		{
			ResolutionContainer.Visibility = Visibility.Collapsed;
			FPSContainer.Visibility = Visibility.Collapsed;
			DisplayModeContainer.Visibility = Visibility.Collapsed;
			PixelFormatContainer.Visibility = Visibility.Collapsed;
			YUVMatrixSelector.Visibility = Visibility.Collapsed;
			ExportFrameButton.Visibility = Visibility.Collapsed;
		}

		private void OnMetadataUpdated(
			Fennodex.UI.NativeMethods.LiveRoomInterface.NDIMetadata metadata
			)
		{
			// NDI reports fill only resolution and frame rate, and unlike the other handlers they
			// do not hide the placeholder.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				ResolutionContainer.Visibility = Visibility.Visible;
				// Example: width 1920 and height 1080 give "1920 X 1080".
				ResolutionContainer.Value = string.Format("{0} X {1}", metadata.width, metadata.height);

				FPSContainer.Visibility = Visibility.Visible;
				// N2 keeps two decimals in the current culture: 59.94 shows as "59.94 FPS", and 30
				// as "30.00 FPS".
				string fpsText = string.Format("{0:N2}", metadata.fps);
				FPSContainer.Value = string.Format("{0} FPS", fpsText);

				ShowExportFrameButton();

				OnResolutionUpdated?.Invoke((int)metadata.height);
				OnFrameRateUpdated?.Invoke(metadata.fps);

				OnMetadataChanged?.Invoke();
			}));
		}

		private void OnMetadataUpdated(
			Fennodex.UI.NativeMethods.LiveRoomInterface.DeckLinkMetadata metadata
			)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				IntPtr bufferPtr;
				// Native code fills bufferPtr with the display mode's name, which is then turned
				// into a managed string.
				LiveRoomInterface.LiveRoom_DeckLinkGetDisplayModeName(metadata.displayMode, out bufferPtr);
				string displayModeName = InteropHelpers.ConvertInteropString(bufferPtr);

				DisplayModeContainer.Visibility = Visibility.Visible;
				DisplayModeContainer.Value = displayModeName;

				ResolutionContainer.Visibility = Visibility.Visible;
				ResolutionContainer.Value = string.Format("{0} X {1}", metadata.width, metadata.height);

				FPSContainer.Visibility = Visibility.Visible;
				string fpsText = string.Format("{0:N2}", metadata.fps);
				FPSContainer.Value = string.Format("{0} FPS", fpsText);

				PixelFormatContainer.Visibility = Visibility.Visible;
				PixelFormatContainer.Value = NativeStreamSelectorUtils.GetPixelFormatName(metadata.pixelFormat);

				YUVMatrixSelector.Visibility = Visibility.Visible;
				if (DataContext is PreviewDataContext context)
				{
					// The matrix is seeded only while nothing is selected, so a later report does
					// not override a selection already made.
					if (context.YUVMatrix.Selected == null)
					{
						context.YUVMatrix.SetSelected(metadata.videoMatrix);
						context.DetectedYUVMatrix = metadata.videoMatrix;
					}
				}

				ShowExportFrameButton();

				OnResolutionUpdated?.Invoke((int)metadata.height);
				OnFrameRateUpdated?.Invoke(metadata.fps);

				OnMetadataChanged?.Invoke();

				// DeckLink and other-device reports hide the placeholder themselves once metadata
				// arrives.
				HidePlaceholder();
			}));
		}

		private void OnMetadataUpdated(
			Fennodex.UI.NativeMethods.LiveRoomInterface.OtherDeviceMetadata metadata
			)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				ResolutionContainer.Visibility = Visibility.Visible;
				ResolutionContainer.Value = string.Format("{0} X {1}", metadata.width, metadata.height);

				FPSContainer.Visibility = Visibility.Visible;
				string fpsText = string.Format("{0:N2}", metadata.fps);
				FPSContainer.Value = string.Format("{0} FPS", fpsText);

				PixelFormatContainer.Visibility = Visibility.Visible;
				PixelFormatContainer.Value = NativeStreamSelectorUtils.GetPixelFormatName(metadata.pixelFormat);

				YUVMatrixSelector.Visibility = Visibility.Visible;
				if (DataContext is PreviewDataContext context)
				{
					if (context.YUVMatrix.Selected == null)
					{
						context.YUVMatrix.SetSelected(metadata.videoMatrix);
						context.DetectedYUVMatrix = metadata.videoMatrix;
					}
				}

				ShowExportFrameButton();

				OnResolutionUpdated?.Invoke((int)metadata.height);
				OnFrameRateUpdated?.Invoke(metadata.fps);

				OnMetadataChanged?.Invoke();

				HidePlaceholder();
			}));
		}

		private void ExportFrame_Click(object sender, RoutedEventArgs e)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				int videoViewId = VideoView.GetVideoViewId();
				// A negative id means the view has no native preview, so no export is requested.
				// Otherwise native code is asked to export the next frame.
				if (videoViewId >= 0)
				{
					LiveRoomInterface.LiveRoom_NativeStreamPreviewSetExportNextFrame(videoViewId);
				}
			}));
		}
	}
}
