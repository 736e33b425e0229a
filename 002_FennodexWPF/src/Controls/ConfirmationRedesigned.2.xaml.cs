/*
 * Shows a confirmation control in a BareDialog popup over the main window, like Confirmation, but
 * collapses any button whose label is null or empty and keeps a reference to its popup. That
 * reference lets AutoCloseAfter close the popup from a dispatcher timer and lets CloseOnClickOut
 * toggle StaysOpen. A button click stops any pending timer before raising Confirmed or Canceled,
 * whose handlers close the popup. A close without an answer, including a close by timer, raises
 * Canceled through the Closed handler.
 */
using Fennodex.WPF.Utils;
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
        /// <summary>
        /// Holds the pending auto-close timer. It is null after a button click, and AutoCloseAfter
        /// replaces it.
        /// </summary>
        DispatcherTimer autoCloseTimer;

        public ConfirmationRedesigned(string message, string yesText, string noText)
        {
            InitializeComponent();
            DisplayText.Text = message;

            // A null or empty label collapses that button, so a popup can show just one button or
            // only the message.
            YesButton.Visibility = string.IsNullOrEmpty(yesText) ? Visibility.Collapsed : Visibility.Visible;
            YesButton.Content = yesText;

            NoButton.Visibility = string.IsNullOrEmpty(noText) ? Visibility.Collapsed : Visibility.Visible;
            NoButton.Content = noText;
        }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        public static ConfirmationRedesigned ShowPopup(string message, int x = -1, int y = -1)
        {
            return ShowPopup(message, "OK", "Cancel", x, y);
        }

        public BareDialog ParentPopup { get; set; }

        public static ConfirmationRedesigned ShowPopup(string message, string yesText, string noText, int x = -1, int y = -1)
        {
            BareDialog popup = new BareDialog();

            ConfirmationRedesigned selector = new ConfirmationRedesigned(message, yesText, noText);
            bool answered = false;
            selector.Confirmed += (sender, e) =>
            {
                answered = true;
                popup.IsOpen = false;
            };

            selector.Canceled += (sender, e) =>
            {
                answered = true;
                popup.IsOpen = false;
            };

            popup.Dispatcher.UnhandledException += (_s, excArgs) =>
            {
                if (popup.IsMouseOver)
                {
                    excArgs.Handled = true;
                    popup.IsOpen = false;
                    selector.Canceled(selector, EventArgs.Empty);
                }
            };

            popup.Closed += (_s, _e) =>
            {
                if (!answered)
                {
                    selector.Canceled(selector, EventArgs.Empty);
                }
            };

            // Setting ParentPopup here gives AutoCloseAfter and CloseOnClickOut a popup to act on;
            // without it, both do nothing.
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
        /// Stops any earlier timer before starting a new one, so a second call restarts the
        /// countdown. For example, calling with 3 and then 5 seconds closes the popup 5 seconds
        /// after the second call.
        /// </summary>
        public void AutoCloseAfter(double seconds)
        {
            autoCloseTimer?.Stop();

            autoCloseTimer = new DispatcherTimer();
            autoCloseTimer.Interval = TimeSpan.FromSeconds(seconds);
            autoCloseTimer.Tick += AutoCloseTick;
            autoCloseTimer.Start();
        }

        public bool CloseOnClickOut
        {
            // Reads false when no popup is attached, and writes are ignored in that case.
            get => ParentPopup?.StaysOpen == false;
            set
            {
                if(ParentPopup != null)
                    ParentPopup.StaysOpen = !value;
            }
        }

        void StopTimer()
        {
            autoCloseTimer?.Stop();
            autoCloseTimer = null;
        }

        void AutoCloseTick(object sender, EventArgs e)
        {
            // Stops and unhooks the timer that fired, so it cannot close the popup again.
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= AutoCloseTick;

            if (ParentPopup != null)
                ParentPopup.IsOpen = false;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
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
