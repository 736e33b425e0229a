using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ConfirmationRedesigned.xaml
    /// </summary>
    public partial class ConfirmationRedesigned : UserControl
    {
        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        /// <summary>
        /// Automatically close this confirmation after a period of time.
        /// </summary>
        private DispatcherTimer autoCloseTimer;

        /// <summary>
        /// Create a new Confirmation dialog with a specified message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="yesText">Text for the Yes button</param>
        /// <param name="noText">Text for the No button</param>
        /// <returns></returns>
        public ConfirmationRedesigned(string message, string yesText, string noText)
        {
            InitializeComponent();
            DisplayText.Text = message;

            // A null or empty label hides that button. For example, ShowPopup(msg, "OK", null)
            // shows a single OK button.
            YesButton.Visibility = string.IsNullOrEmpty(yesText) ? Visibility.Collapsed : Visibility.Visible;
            YesButton.Content = yesText;

            NoButton.Visibility = string.IsNullOrEmpty(noText) ? Visibility.Collapsed : Visibility.Visible;
            NoButton.Content = noText;
        }

        /// <summary>
        /// Create a new Confirmation popup with default Ok and Cancel buttons.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="x">Horizontial placement of the popup, relative to the main window.</param>
        /// <param name="y">Vertical placement of the popup, relative to the main window.</param>
        /// <returns></returns>
        public static ConfirmationRedesigned ShowPopup(string message, int x = -1, int y = -1)
        {
            return ShowPopup(message, "OK", "Cancel", x, y);
        }

        /// <summary>
        /// Set only by ShowPopup. When the control is constructed directly it stays null, and
        /// AutoCloseAfter and CloseOnClickOut then have no effect.
        /// </summary>
        public BareDialog ParentPopup
        {
            get;
            set;
        }

        /// <summary>
        /// Create a new Confirmation popup dialog with a specified message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="yesText">Text for the Yes button</param>
        /// <param name="noText">Text for the No button</param>
        /// <param name="x">Horizontial placement of the popup, relative to the main window.</param>
        /// <param name="y">Vertical placement of the popup, relative to the main window.</param>
        /// <returns></returns>
        public static ConfirmationRedesigned ShowPopup(string message, string yesText, string noText, int x = -1, int y = -1)
        {
            BareDialog popup = new BareDialog();
            ConfirmationRedesigned selector = new ConfirmationRedesigned(message, yesText, noText);
            bool decided = false;

            selector.Confirmed += (sender, e) =>
            {
                decided = true;
                popup.IsOpen = false;
            };

            selector.Canceled += (sender, e) =>
            {
                decided = true;
                popup.IsOpen = false;
            };

            popup.Dispatcher.UnhandledException += (_s, excArgs) =>
            {
                if (popup.IsMouseOver == true)
                {
                    excArgs.Handled = true;
                    popup.IsOpen = false;
                    selector.Canceled.Invoke(selector, EventArgs.Empty);
                }
            };

            popup.Closed += (_s, _e) =>
            {
                if (!decided)
                {
                    selector.Canceled?.Invoke(selector, EventArgs.Empty);
                }
            };

            // Must be set before the caller gets the control back, because CloseOnClickOut and the
            // auto-close tick go through it.
            selector.ParentPopup = popup;
            popup.PopupContent = selector;
            popup.PlacementTarget = Application.Current.MainWindow;
            if (x == -1 && y == -1)
            {
                popup.Placement = PlacementMode.Center;
            }
            else
            {
                popup.Placement = PlacementMode.Relative;
                popup.HorizontalOffset = x;
                popup.VerticalOffset = y - popup.ActualHeight;
            }
            popup.IsOpen = true;
            return selector;
        }

        /// <summary>
        /// Will close this confirmation after specided delay.
        /// </summary>
        /// <param name="seconds"></param>
        public void AutoCloseAfter(double seconds)
        {
            // A second call replaces the first, and the old timer is stopped so only the latest
            // delay applies.
            autoCloseTimer?.Stop();

            autoCloseTimer = new DispatcherTimer();
            // DispatcherTimer rejects a negative interval, so a negative seconds value throws
            // here.
            autoCloseTimer.Interval = TimeSpan.FromSeconds(seconds);
            autoCloseTimer.Tick += AutoCloseTick;
            autoCloseTimer.Start();
        }

        /// <summary>
        /// Set if this popup should close when CLICK is heard anywhere other than this popup.
        /// </summary>
        public bool CloseOnClickOut
        {
            // Reads false when there is no parent popup.
            get => ParentPopup?.StaysOpen == false;
            set
            {
                if (ParentPopup != null)
                {
                    // A Popup with StaysOpen false closes when a click lands outside it.
                    ParentPopup.StaysOpen = !value;
                }
            }
        }

        private void StopTimer()
        {
            autoCloseTimer?.Stop();
            autoCloseTimer = null;
        }

        /// <summary>
        /// One-shot timer: it is stopped and unhooked on the first tick. Closing the popup raises
        /// Closed, so an auto-close reaches callers as Canceled.
        /// </summary>
        private void AutoCloseTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= AutoCloseTick;
            if (ParentPopup != null)
            {
                ParentPopup.IsOpen = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops the timer so it cannot fire after the user has chosen.
            StopTimer();
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
            Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
