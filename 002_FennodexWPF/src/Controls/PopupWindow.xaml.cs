/*
 * Shows a popup window that the user drags by its top bar and can optionally pin in place. When
 * the constructor is asked to fix motion, it waits until the native handle exists, then hooks the
 * window procedure and marks move system commands as handled so Windows does not carry them out.
 * Closing detaches both handlers and empties the main grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Fennodex.WPF.Controls
{
    public partial class PopupWindow : Window
    {
        public PopupWindow(bool fixMotion = false)
        {
            InitializeComponent();

            this.TopBarContainer.MouseLeftButtonDown += DragMoveEvent;

            if (fixMotion)
            {
                // The hook can only be added once the native window handle exists, which is why it
                // waits for SourceInitialized rather than running in the constructor.
                this.SourceInitialized += new EventHandler(PopupWindow_SourceInitialized);
            }
        }

        private void DragMoveEvent(object o, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private const int WM_SYSCOMMAND   = 0x0112;
        const int  SC_MOVE = 0xF010;

        void PopupWindow_SourceInitialized(Object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    // Windows uses the low four bits of this command internally, so masking them
                    // off lets every variant of the move command compare equal to SC_MOVE.
                    int command = wParam.ToInt32() & 0xfff0;
                    if (command == SC_MOVE)
                    {
                        handled = true;
                    }
                    break;
                default: break;
            }
            return IntPtr.Zero;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            this.TopBarContainer.MouseLeftButtonDown -= DragMoveEvent;
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in the constructor; when fixMotion was false it does nothing.
            this.SourceInitialized -= new EventHandler(PopupWindow_SourceInitialized);
            MainGrid.Children.Clear();
        }
    }
}
