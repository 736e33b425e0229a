/*
 * Wraps one capturable screen or window for a picker view. It keeps the native id and a label
 * built from the source name. It starts a native preview capture on a background task with a fixed
 * 2 fps request. It exposes the latest frame as a bindable BitmapSource. Frames arrive through
 * LoadFrame from outside, and each change to FrameSource raises PropertyChanged so a bound image
 * redraws.
 */
using System.ComponentModel;
using Fennodex.UI.NativeMethods;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fennodex.WPF.LiveRoom
{
    public class LocalScreenCaptureContext : INotifyPropertyChanged
    {
        public LocalScreenCaptureContext(int id, string name, bool isWindow)
        {
            Id = id;

            if (isWindow)
            {
                Name = "Window - " + name;
            }
            else
            {
                Name = "Full " + name;
            }
            IsWindow = isWindow;
        }

        public int Id { get; set; }
        public string Name { get; set; }

        public bool IsWindow { get; set; }

        private bool captureStarted = false;
        private int previewRequestFPS = 2;

        private BitmapSource frameSource = null;

        public BitmapSource FrameSource
        {
            get { return frameSource; }
            set
            {
                frameSource = value;
                OnPropertyChanged("FrameSource");
            }
        }

        /// <summary>
        /// Expects imageData to hold width*height pixels of 4-byte BGRA, packed with no row
        /// padding, so the stride is width*4; for example, a 320x180 frame has 1280-byte rows and
        /// 230400 bytes in all.
        /// </summary>
        public void LoadFrame(int width, int height, byte[] imageData)
        {
            // Calculate the stride (bytes per row)
            int stride = width * 4;

            // Load image data
            FrameSource = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, imageData, stride);
        }

        public void ClearFrame()
        {
            FrameSource = null;
        }

        public void StartCapture(int controlWidth, int controlHeight, bool isWindowSource)
        {
            // The captureStarted guard means repeated calls start the native capture only once;
            // StopCapture does not clear captureStarted, so calling this after a stop does not
            // start capture again.
            if (!captureStarted)
            {
                // Id and fps are copied into locals before the lambda, so the background task uses
                // the values as they were at call time.
                int id = this.Id;
                int fps = this.previewRequestFPS;
                System.Threading.Tasks.Task.Run(() =>
                {
                    LiveRoomInterface.LiveRoom_StartLocalScreenCapture(id, controlWidth, controlHeight, fps, isWindowSource);
                });
                captureStarted = true;
            }
        }

        public void StopCapture()
        {
            LiveRoomInterface.LiveRoom_StopLocalScreenCapture(Id);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
