using System.Windows;
using System.Windows.Input;

namespace Fennodex.WPF.Integrations
{
    /// <summary>
    /// Borderless, always-on-top window that holds one integration control. The control's own
    /// window bar drives minimizing and dragging.
    /// </summary>
    public class IntegrationPopup : Window
    {
        private bool isDragging;
        private Point dragStart;

        public IntegrationPopup(UIElement content)
        {
            Content = content;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            Topmost = true;
            MouseMove += IntegrationPopup_MouseMove;
            // While dragging the window holds the mouse capture, so the release reaches it first.
            MouseLeftButtonUp += (sender, e) => StopDragging();
        }

        public void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        public void StartDragging()
        {
            isDragging = true;
            dragStart = Mouse.GetPosition(this);
            CaptureMouse();
        }

        public void StopDragging()
        {
            isDragging = false;
            ReleaseMouseCapture();
        }

        private void IntegrationPopup_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging)
            {
                return;
            }

            // Moving by the offset from the grab point keeps that point under the cursor.
            Point position = e.GetPosition(this);
            Left += position.X - dragStart.X;
            Top += position.Y - dragStart.Y;
        }
    }
}
