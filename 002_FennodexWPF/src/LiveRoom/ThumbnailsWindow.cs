/*
 * Hosts a natively rendered thumbnails view inside a WPF window and keeps the window's size,
 * layout choice and hover chrome in step with that renderer. Create sizes the host from a
 * requested size clamped to the current screen. Once the host has loaded, it starts the native
 * thumbnails window and a per-frame refresh, which the Unloaded handler stops again. SetSize,
 * UpdateThumbnailsLength and the manual resize grip all change ControlHostContainer, and its
 * SizeChanged handler copies that size to the host and reports pixels to the native side. Mouse,
 * key, wheel, DPI and move events are forwarded to the native ThumbnailsView target. Hover state
 * drives the toolbar, the border and a scrollbar padding that a delayed, stopwatch-guarded leave
 * handler removes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fennodex.UI;
using static Fennodex.UI.NativeMethods.SDL;
using static Fennodex.UI.NativeMethods.LiveRoomInterface;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Pairs a ScreenshareResolution with display text; ToString returns that text, so a WPF list
    /// bound to these objects without a template shows the message.
    /// </summary>
    public class VideoQuality {
        public ScreenshareResolution Value;
        public string Message;
        public VideoQuality(ScreenshareResolution value, string message)
        {
            Value = value;
            Message = message;
        }
        
        
        public override string ToString()
        {
            return Message;
        }
    }
    
    public partial class ThumbnailsWindow
    {
        /// <summary>
        /// Extra room added on the scrollbar side while the window is hovered; it matches the
        /// scrollbar-shown borders, which drop that side from 16 to 4, a difference of 12.
        /// </summary>
        private static readonly int ScrollbarPadding = 12;
        private static readonly int ThumbnailsVirtualHeight = 160;
        /// <summary>
        /// (int)(160 * 4/3) truncates 213.33 to 213, which is the fixed width of the vertical strip
        /// and the window's MinWidth.
        /// </summary>
        private static readonly int ThumbnailsVirtualWidth = (int) (ThumbnailsVirtualHeight * (4.0 / 3.0));
        /// <summary>
        /// Subtracted from the space left on screen, so the computed maximum stops short of the
        /// screen edge.
        /// </summary>
        private static readonly int ThumbnailsBoundsMargin = 30;
        /// <summary>
        /// Lower bound for each computed maximum dimension, so a window near a screen edge still
        /// gets at least 200 units.
        /// </summary>
        private static readonly int WindowMinSize = 200;
        /// <summary>
        /// Milliseconds the pointer must stay outside before the toolbar, border and padding are
        /// hidden.
        /// </summary>
        private static int DelayTime = 2000;
        private static readonly Thickness DefaultWindowBorder = new Thickness(16);
        private static readonly Thickness HorizontalScrollbarShownWindowBorder = new Thickness(16, 16, 16, 4);
        private static readonly Thickness VerticalScrollbarShownWindowBorder = new Thickness(16, 16, 4, 16);

        /// <summary>
        /// True between a press on the resize grip and the left-button release; while true, preview
        /// mouse moves resize the host.
        /// </summary>
        private bool resizing = false;
        /// <summary>
        /// Whether the current size overflows the screen along the layout's scrolling axis; it
        /// decides whether hovering adds the scrollbar padding.
        /// </summary>
        private bool isScrollbarVisible;
        
        /// <summary>
        /// Restarted on every enter and leave, so a delayed hide can tell whether a newer hover
        /// event happened during its wait.
        /// </summary>
        private Stopwatch stopwatch;
        
        
        
        public ThumbnailsWindow(ThumbnailsLayout layout)
        {
            InitializeComponent();
            this.isScrollbarVisible = false;
            this.stopwatch = new Stopwatch();
            // Assigning through the property, not the field, also selects the matching layout tab.
            this.currentThumbnailsLayout = layout;
        }

        private ThumbnailsLayout _currentThumbnailsLayout;

        /// <summary>
        /// The setter only marks the chosen tab as selected and never clears the others; the click
        /// handlers clear them explicitly.
        /// </summary>
        private ThumbnailsLayout currentThumbnailsLayout {
            get {
                return _currentThumbnailsLayout;
            }
            set {
                _currentThumbnailsLayout = value;
                switch (value) {
                    case ThumbnailsLayout.Horizontal :
                        HorizontalLayout.IsSelected = true;
                        break;
                    case ThumbnailsLayout.Vertical :
                        VerticalLayout.IsSelected = true;
                        break;
                    case ThumbnailsLayout.Grid :
                        GridLayout.IsSelected = true;
                        break;
                }
            }
        }


        /// <summary>
        /// Builds and shows the window with its host sized to initialSize, limited to the screen
        /// and rounded to whole device pixels, and starts native rendering once the host loads.
        /// </summary>
        public static ThumbnailsWindow Create(Size initialSize, ThumbnailsLayout layout)
        {
            ThumbnailsWindow thumbnailWindow = new ThumbnailsWindow(layout);
            // The main window is set as Owner only so that CenterOwner can place the new window
            // over it.
            Window parent = Application.Current.MainWindow;
            thumbnailWindow.Owner = parent;
            thumbnailWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // we need to account for the window border sizes so the thumbnail control host is the exact size we want
            double maxUsableWidth = GetDisplayWidth(parent) - ThumbnailsBoundsMargin;
            // If the working area minus the 30 margin falls below 200, 200 is used instead.
            maxUsableWidth = maxUsableWidth < WindowMinSize ? WindowMinSize : maxUsableWidth;
            // Takes the smaller of the usable width and the truncated requested width; for
            // example, 1890 usable and a request of 2400.7 gives 1890.
            double targetWidth = maxUsableWidth < (int) initialSize.Width ? maxUsableWidth : (int) initialSize.Width;
            double targetHeight = initialSize.Height;

            DpiScale dpi = VisualTreeHelper.GetDpi(thumbnailWindow);
            // Rounds up in device pixels, then back to DIPs: 301 at scale 1.25 gives 376.25, which
            // becomes 377, and 377 / 1.25 = 301.6 becomes 302.
            targetWidth = Math.Ceiling(Math.Ceiling(targetWidth * dpi.DpiScaleX) / dpi.DpiScaleX);
            targetHeight = Math.Ceiling(Math.Ceiling(targetHeight * dpi.DpiScaleY) / dpi.DpiScaleY);
            thumbnailWindow.ControlHostContainer.Width = targetWidth;

            Size maxSize = GetMaxWindowSize(parent);
            // Height left on screen minus the 16-unit top and bottom borders.
            double usableHeight = maxSize.Height - DefaultWindowBorder.Top - DefaultWindowBorder.Bottom;
            // Clamps the container height between 160 and the usable height; for example, with 558
            // usable, a request of 900 gives 558 and a request of 100 gives 160.
            thumbnailWindow.ControlHostContainer.Height = Math.Max(Math.Min((int)targetHeight, usableHeight), ThumbnailsVirtualHeight);

            switch (layout) {
                case ThumbnailsLayout.Horizontal:
                    // The scrollbar is flagged when the requested width does not fit the screen.
                    thumbnailWindow.isScrollbarVisible = maxUsableWidth < (int) initialSize.Width;
                    thumbnailWindow.Container.BorderThickness = thumbnailWindow.isScrollbarVisible ? 
                        HorizontalScrollbarShownWindowBorder : DefaultWindowBorder;
                    break;
                case ThumbnailsLayout.Vertical:
                    // Vertical layout is flagged when the requested height exceeds the usable
                    // height.
                    thumbnailWindow.isScrollbarVisible = usableHeight < targetHeight;
                    thumbnailWindow.Container.BorderThickness = thumbnailWindow.isScrollbarVisible ? 
                        VerticalScrollbarShownWindowBorder : DefaultWindowBorder;
                    break;
                // Grid never sets the scrollbar flag, so it keeps its default value of false.
                case ThumbnailsLayout.Grid:
                    thumbnailWindow.Container.BorderThickness = DefaultWindowBorder;
                    break;
            }
            // The host and the native init get the rounded requested height, while the container's
            // height is the clamped value.
            ControlHost host = new ControlHost(targetWidth, targetHeight);
            thumbnailWindow.ControlHostContainer.Child = host;
            host.OnLoaded += (handle) =>
            {
                // The native window is created with the handle only after the host has loaded, and
                // it receives the size truncated to ints.
                SDLInterface_InitThumbnailsWindow(handle, (int) (targetWidth), (int) (targetHeight));
                // Rendering is a static event that fires on every WPF frame. The window removes
                // this subscription when it unloads.
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            };
            thumbnailWindow.Show();
            // Clearing Owner after Show keeps the centered start position but detaches the window
            // from the main window.
            thumbnailWindow.Owner = null;
            // The minimums are 213 by 160, the size of one thumbnail cell.
            thumbnailWindow.MinWidth = ThumbnailsVirtualWidth;
            thumbnailWindow.MinHeight = ThumbnailsVirtualHeight;
            return thumbnailWindow;
        }
        
        /// <summary>
        /// Resizes the host for a new content size. The scrolling axis is capped at the screen
        /// maximum and flagged when it overflows, while the other axis is fixed at one thumbnail.
        /// </summary>
        public void SetSize(int width, int height)
        {
            int newHeight = 0, newWidth = 0;
            
            Size maxSize = GetMaxWindowSize(this);
            if (currentThumbnailsLayout == ThumbnailsLayout.Horizontal)
            {
                // The horizontal strip is always one thumbnail tall.
                newHeight = ThumbnailsVirtualHeight;
                
                int maxWidth = (int) maxSize.Width;
                isScrollbarVisible = maxWidth < width;
                
                if (isScrollbarVisible)
                {
                    Container.BorderThickness = HorizontalScrollbarShownWindowBorder;
                    newWidth = maxWidth;
                }
                else
                {
                    Container.BorderThickness = DefaultWindowBorder;
                    newWidth = width;
                }
            }
            else if (currentThumbnailsLayout == ThumbnailsLayout.Vertical)
            {
                newWidth = ThumbnailsVirtualWidth;
                
                // Screen height left minus the 16 + 16 vertical borders, in whole units.
                int maxHeight = (int) maxSize.Height - (int) DefaultWindowBorder.Top - (int) DefaultWindowBorder.Bottom;
                isScrollbarVisible = maxHeight < height;
                if (isScrollbarVisible)
                {
                    Container.BorderThickness = VerticalScrollbarShownWindowBorder;
                    newHeight = maxHeight;
                }
                else
                {
                    Container.BorderThickness = DefaultWindowBorder;
                    newHeight = height;
                }
            }
            else if (currentThumbnailsLayout == ThumbnailsLayout.Grid)
            {
                int maxWidth = (int) maxSize.Width;
                int maxHeight = (int) maxSize.Height - (int) DefaultWindowBorder.Top - (int) DefaultWindowBorder.Bottom;
                // Grid clamps both sides between one thumbnail and the screen maximum, for example
                // a width of 50 becomes 213.
                newHeight = Math.Max(Math.Min(height, maxHeight), ThumbnailsVirtualHeight);
                newWidth = Math.Max(Math.Min(width, maxWidth), ThumbnailsVirtualWidth);
                isScrollbarVisible = false;
                Container.BorderThickness = DefaultWindowBorder;
            }

            // Create sets Child to a ControlHost; if the cast yields null, only the container is
            // resized.
            ControlHost host = ControlHostContainer.Child as ControlHost;
            
            // make sure we're setting control height and width in device independent units, which will result in 
            // the same result in DockPanel.SizeChanged
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            // Uses the same device-pixel rounding as Create, so both paths produce identical DIP
            // sizes.
            newWidth = (int) Math.Ceiling(Math.Ceiling(newWidth * dpi.DpiScaleX) / dpi.DpiScaleX);
            newHeight = (int) Math.Ceiling(Math.Ceiling(newHeight * dpi.DpiScaleY) / dpi.DpiScaleY);

            ControlHostContainer.Width = newWidth;
            ControlHostContainer.Height = newHeight;
            
            if (host != null)
            {
                host.Width = newWidth;
                host.Height = newHeight;
            }

            // The padding is applied only while hovered, because the mouse-leave handler removes
            // it and the enter handler adds it.
            if (this.IsMouseOver) {
                UpdateScrollbarStatus(isScrollbarVisible);
            } 
        }
        
        /// <summary>
        /// Returns the space from the window's top-left corner to the bottom-right of its screen in
        /// DIPs, minus 30 and at least 200. For example, 1920 by 1080 pixels at scale 1.5 with the
        /// window at (100, 100) gives 1150 by 590.
        /// </summary>
        public static Size GetMaxWindowSize(Window window)
        {
            Size currentScreenSize = new Size(0, 0);
            
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            
            int x = (int) (window.Left * dpi.DpiScaleX);
            int y = (int) (window.Top * dpi.DpiScaleY);
            var windowPt = new System.Drawing.Point(x, y);

            // Screen.FromPoint picks the monitor containing the window's top-left pixel, or the
            // nearest one.
            var screen = System.Windows.Forms.Screen.FromPoint(windowPt);

            // Screen Bounds include the taskbar area, unlike the WorkingArea used by
            // GetDisplayWidth.
            int maxWidth = screen.Bounds.Width - (x - screen.Bounds.Left);
            int maxWidthNormalized = (int) (maxWidth / dpi.DpiScaleX);
            maxWidthNormalized -= ThumbnailsBoundsMargin;
            maxWidthNormalized = maxWidthNormalized > WindowMinSize ? maxWidthNormalized : WindowMinSize;
            
            currentScreenSize.Width = maxWidthNormalized;
            
            int maxHeight = screen.Bounds.Height - (y - screen.Bounds.Top);
            int maxHeightNormalized = (int) (maxHeight / dpi.DpiScaleY);
            maxHeightNormalized -= ThumbnailsBoundsMargin;
            maxHeightNormalized = maxHeightNormalized > WindowMinSize ? maxHeightNormalized : WindowMinSize;
            currentScreenSize.Height = maxHeightNormalized;

            return currentScreenSize;
        }
        
        /// <summary>
        /// Returns the working-area width of the window's monitor in DIPs, for example 1920 pixels
        /// at scale 1.5 gives 1280.
        /// </summary>
        public static int GetDisplayWidth(Window window) {
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            
            int x = (int) (window.Left * dpi.DpiScaleX);
            int y = (int) (window.Top * dpi.DpiScaleY);
            var windowPt = new System.Drawing.Point(x, y);
            var screen = System.Windows.Forms.Screen.FromPoint(windowPt);

            return (int) (screen.WorkingArea.Width / dpi.DpiScaleX);
        }

        /// <summary>
        /// Static, so it can be subscribed without an instance; each loaded host adds one
        /// subscription.
        /// </summary>
        private static void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // this manual refresh is necessary because WPF limits rendering rate to 60 fps
            LiveRoom_RefreshThumbnailsWindow();
        }

        #region WindowEvents

        /// <summary>
        /// Taking focus lets the key handlers receive input; capturing the mouse means the
        /// button-up reaches this control even if released outside it.
        /// </summary>
        private void ControlHostContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ControlHostContainer.Focus();
            Keyboard.Focus(ControlHostContainer);
            SDLinterface_PushMouseButtonDownEvent(EventTarget.ThumbnailsView);
            Mouse.Capture(ControlHostContainer);

        }

        private void ControlHostContainer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SDLinterface_PushMouseButtonUpEvent(EventTarget.ThumbnailsView);
            Mouse.Capture(null);
        }

        private void ControlHostContainer_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = Mouse.GetPosition(ControlHostContainer);
            double currentWidth = ControlHostContainer.ActualWidth;
            double currentHeight = ControlHostContainer.ActualHeight;
            
            // Position as a fraction of the container, for example x = 150 in a 600-wide host
            // gives 0.25.
            var normalizedX = (float) (pos.X / currentWidth);
            var normalizedY = (float) (pos.Y / currentHeight);
            SDLinterface_PushMouseMoveEvent(EventTarget.ThumbnailsView, normalizedX, normalizedY);
        }
        
        private void ControlHostContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // -1, -1 lies outside the 0 to 1 range used by the move handler and reports that the
            // pointer has left.
            SDLinterface_PushMouseMoveEvent(EventTarget.ThumbnailsView, -1, -1);
        }

        private void ControlHostContainer_KeyDown(object sender, KeyEventArgs e)
        {
            // Sends the WPF Key enum name, for example "A" or "Escape", as an ANSI string in
            // unmanaged memory.
            string keyName = e.Key.ToString();
            SDLinterface_PushKeyDownEvent(EventTarget.ThumbnailsView, Marshal.StringToHGlobalAnsi(keyName));
        }

        private void ControlHostContainer_KeyUp(object sender, KeyEventArgs e)
        {
            string keyName = e.Key.ToString();
            SDLinterface_PushKeyUpEvent(EventTarget.ThumbnailsView, Marshal.StringToHGlobalAnsi(keyName));
        }

        private void ControlHostContainer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Integer division scales the wheel delta, so a 120 notch sends 6 and deltas below 20
            // send 0; the first amount is always 0.
            SDLinterface_PushScrollWheelEvent(EventTarget.ThumbnailsView, 0, e.Delta / 20);
        }

        #endregion

        private void CloseButton_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // Only a left-button press in the top 35 DIPs starts a window drag.
            if (e.ChangedButton == MouseButton.Left && pos.Y < 35)
                DragMove();
        }

        private void Window_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            // Only the horizontal DPI scale is forwarded.
            SDLinterface_UpdateWindowScale(EventTarget.ThumbnailsView, (float) e.NewDpi.DpiScaleX);
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Restarting the stopwatch makes any pending hide from an earlier leave fail its
            // elapsed-time check.
            stopwatch.Restart();
            LiveRoom_SetDetachedBordersVisibility(true);
            // The padding is added only when the toolbar is hidden, so it is never applied twice.
            if (isScrollbarVisible && Toolbar.Visibility == Visibility.Hidden)
            {
                UpdateScrollbarStatus(true);
            }

            var color = (Color) ColorConverter.ConvertFromString("#424242");
            Container.BorderBrush = new SolidColorBrush(color);
            Toolbar.Visibility = Visibility.Visible;
            // The resize grip is shown only in grid layout.
            ResizeButton.Visibility = currentThumbnailsLayout != ThumbnailsLayout.Grid ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            stopwatch.Restart();
            // The continuation runs off the UI thread after 2000 ms and uses Dispatcher.Invoke to
            // touch controls.
            Task.Delay(DelayTime).ContinueWith((Task _) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Hides only if the pointer is still outside and no enter or leave happened
                    // since. For example, leaving at 0, entering at 500 and leaving at 800 makes
                    // the first check at 2000 see 1200 ms and skip, while the second check at 2800
                    // hides.
                    if (!this.IsMouseOver && (stopwatch.ElapsedMilliseconds >= DelayTime))
                    {
                        LiveRoom_SetDetachedBordersVisibility(false);
                        if (isScrollbarVisible && Toolbar.Visibility == Visibility.Visible)
                        {
                            // forceShrink removes the 12 units rather than adding nothing.
                            UpdateScrollbarStatus(false, true);
                        }
                        // A fully transparent brush hides the border without changing its
                        // thickness.
                        Container.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                        Toolbar.Visibility = Visibility.Hidden;
                        ResizeButton.Visibility = Visibility.Collapsed;
                    }
                });
            });
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The native event receives Top before Left, both truncated DIPs.
            SDLinterface_PushWindowMovedEvent(EventTarget.ThumbnailsView, (int) Top, (int) Left);
        }

        /// <summary>
        /// The native layout and the stored layout change only when a different layout is clicked;
        /// the selection flags below are set either way, so exactly this tab stays selected.
        /// </summary>
        private void HorizontalLayout_Click(object sender, MouseButtonEventArgs e)
        {
            if (currentThumbnailsLayout != ThumbnailsLayout.Horizontal)
            {
                LiveRoom_ThumbnailsWindowUpdateLayout(ThumbnailsLayout.Horizontal);
                currentThumbnailsLayout = ThumbnailsLayout.Horizontal;
                ResizeButton.Visibility = Visibility.Collapsed;
            }

            HorizontalLayout.IsSelected = true;
            VerticalLayout.IsSelected = false;
            GridLayout.IsSelected = false;
        }

        private void GridLayout_Click(object sender, MouseButtonEventArgs e)
        {
            if (currentThumbnailsLayout != ThumbnailsLayout.Grid)
            {
                LiveRoom_ThumbnailsWindowUpdateLayout(ThumbnailsLayout.Grid);
                currentThumbnailsLayout = ThumbnailsLayout.Grid;
                ResizeButton.Visibility = Visibility.Visible;
            }
            
            HorizontalLayout.IsSelected = false;
            VerticalLayout.IsSelected = false;
            GridLayout.IsSelected = true;
        }

        private void VerticalLayout_Click(object sender, MouseButtonEventArgs e)
        {
            if (currentThumbnailsLayout != ThumbnailsLayout.Vertical)
            {
                LiveRoom_ThumbnailsWindowUpdateLayout(ThumbnailsLayout.Vertical);
                currentThumbnailsLayout = ThumbnailsLayout.Vertical;
                ResizeButton.Visibility = Visibility.Collapsed;
            }
            
            HorizontalLayout.IsSelected = false;
            VerticalLayout.IsSelected = true;
            GridLayout.IsSelected = false;
        }
        
        /// <summary>
        /// Adds 12, 0 or, with forceShrink, -12 units to the host: on the height in horizontal
        /// layout and on the width in vertical and grid layouts. The host then copies the
        /// container's size.
        /// </summary>
        private void UpdateScrollbarStatus(bool isShown, bool forceShrink = false)
        {
            double widthChange = 0;
            double heightChange = 0;

            double size = isShown ? ScrollbarPadding : 0;
            if (forceShrink)
            {
                size = -ScrollbarPadding;
            }

            if (currentThumbnailsLayout == ThumbnailsLayout.Horizontal)
            {
                heightChange = size;
            } else if (currentThumbnailsLayout == ThumbnailsLayout.Vertical)
            {
                widthChange = size;
            } else if (currentThumbnailsLayout == ThumbnailsLayout.Grid)
            {
                widthChange = size;
            }
            
            // A change is skipped if it exceeds the current actual size; -12 always passes, while
            // +12 needs at least 12 units already laid out.
            ControlHostContainer.Height += heightChange <= ControlHostContainer.ActualHeight ? heightChange : 0;
            ControlHostContainer.Width += widthChange <= ControlHostContainer.ActualWidth ? widthChange : 0;
            
            ControlHost host = ControlHostContainer.Child as ControlHost;
            if (host != null)
            {
                host.Width = ControlHostContainer.Width;
                host.Height = ControlHostContainer.Height;
            }
        }

        private void ThumbnailsWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the window also stops the frame refresh and tears down the native
            // thumbnails renderer.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            LiveRoom_QuitThumbnailsWindow();
        }

        /// <summary>
        /// Starts a grip resize. It records the cursor's device-pixel offset from the window's
        /// inner bottom-right corner, just inside the 16-unit border, so later moves keep that
        /// offset.
        /// </summary>
        private void ResizeButton_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            resizing = true;
            // Capturing on the window keeps preview mouse moves coming while the cursor leaves the
            // small grip.
            Mouse.Capture(this);

            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            int x = (int) (Left * dpi.DpiScaleX);
            int y = (int) (Top * dpi.DpiScaleY);
            int width = (int) ((ActualWidth - DefaultWindowBorder.Right) * dpi.DpiScaleX);
            int height = (int) ((ActualHeight - DefaultWindowBorder.Bottom) * dpi.DpiScaleY);
            // For example, a corner at 900 and a click at 895 gives an offset of -5.
            int dragMouseClickOffsetX = (int) PointToScreen(Mouse.GetPosition(this)).X - (width + x);
            int dragMouseClickOffsetY = (int) PointToScreen(Mouse.GetPosition(this)).Y - (height + y);
            dragMouseClickPosOffset = new Point(dragMouseClickOffsetX, dragMouseClickOffsetY);
            Mouse.OverrideCursor = Cursors.SizeNWSE;
        }

        /// <summary>
        /// Ends any grip resize and restores the arrow cursor, which OverrideCursor would otherwise
        /// keep forcing.
        /// </summary>
        private void ThumbnailsWindow_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            resizing = false;
            Mouse.Capture(null);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Screen positions in device pixels: the last seen cursor, and the cursor's offset from
        /// the inner corner at the moment the grip was pressed.
        /// </summary>
        private Point prevMousePos;
        private Point dragMouseClickPosOffset;
        
        private void ThumbnailsWindow_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // wait for mouse to first move after clicking resize button; if we skip this the frame jumpcuts to the 
            // click position which is visually jarring
            if (resizing)
            {
                Point pos = PointToScreen(Mouse.GetPosition(this));
                if (pos != prevMousePos)
                {
                    DpiScale dpi = VisualTreeHelper.GetDpi(this);
                    int x = (int) (Left * dpi.DpiScaleX);
                    int y = (int) (Top * dpi.DpiScaleY);
                    int currentWindowWidth = (int) (ActualWidth * dpi.DpiScaleX);
                    int width = (int) ((ActualWidth - DefaultWindowBorder.Right) * dpi.DpiScaleX);
                    int currentWindowHeight = (int) (ActualHeight * dpi.DpiScaleY);
                    int height = (int) ((ActualHeight - DefaultWindowBorder.Bottom) * dpi.DpiScaleY);

                    // The distance the corner must move in DIPs. For example, offset -5 with the
                    // cursor now 25 right of the corner gives (25 - (-5)) / 1.5 = 20 DIPs at scale
                    // 1.5.
                    double diffX = ((pos.X - (x + width)) - dragMouseClickPosOffset.X) / dpi.DpiScaleX;
                    double diffY = ((pos.Y - (y + height)) - dragMouseClickPosOffset.Y) / dpi.DpiScaleY;

                    // Each axis grows or shrinks only while it stays at or above the window's
                    // MinWidth or MinHeight of 213 by 160.
                    if (ControlHostContainer.Width + diffX >= MinWidth)
                    {
                        ControlHostContainer.Width += diffX;
                    }
                    if (ControlHostContainer.Height + diffY >= MinHeight)
                    {
                        ControlHostContainer.Height += diffY;
                    }
                }
            }
            // Recorded on every preview move, resizing or not, so the next comparison starts from
            // the latest position.
            prevMousePos = PointToScreen(Mouse.GetPosition(this));
        }

        /// <summary>
        /// Every container resize funnels through here: the host gets the container's set DIP size,
        /// and the native side receives the size returned by GetElementPixelSize, truncated to
        /// ints.
        /// </summary>
        private void ControlHostContainer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ControlHost host = ControlHostContainer.Child as ControlHost;

            if (host != null)
            {
                host.Width = ControlHostContainer.Width;
                host.Height = ControlHostContainer.Height;
            }
            Size controlHostPixelSize = Fennodex.UI.App.GetElementPixelSize(ControlHostContainer);
            int w = (int) controlHostPixelSize.Width;
            int h = (int) controlHostPixelSize.Height;
            LiveRoom_ThumbnailsWindowResize(w, h);
        }

        /// <summary>
        /// Re-applies the grid border and, if the window is hovered with its toolbar hidden, adds
        /// the scrollbar padding.
        /// </summary>
        public void UpdateThumbnailsLength(int totalThumbnailsLength)
        {
            Size maxSize = GetMaxWindowSize(this);
            // no borders for grid layout since grid is never scrollable
            if (currentThumbnailsLayout == ThumbnailsLayout.Grid)
            {
                Container.BorderThickness = DefaultWindowBorder;
            }

            // Like the enter handler, the padding is added only while it is not applied yet.
            if (this.IsMouseOver && Toolbar.Visibility == Visibility.Hidden)
            {
                UpdateScrollbarStatus(isScrollbarVisible);
            } 
        }
    }
}
