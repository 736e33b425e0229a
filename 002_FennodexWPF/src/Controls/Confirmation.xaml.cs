using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for Confirmation.xaml
    /// </summary>
    public partial class Confirmation : UserControl
    {
        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        /// <summary>
        /// Create a new Confirmation dialog with a specified message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="yesText">Text for the Yes button</param>
        /// <param name="noText">Text for the No button</param>
        /// <returns></returns>
        public Confirmation(string message, string yesText, string noText)
        {
            InitializeComponent();
            DisplayText.Text = message;
            YesButton.Content = yesText;
            NoButton.Content = noText;
        }

        /// <summary>
        /// Create a new Confirmation popup with default Ok and Cancel buttons.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="x">Horizontial placement of the popup, relative to the main window.</param>
        /// <param name="y">Vertical placement of the popup, relative to the main window.</param>
        /// <returns></returns>
        public static Confirmation ShowPopup(string message, int x = -1,int y=-1)
        {
            return ShowPopup(message, "OK", "Cancel", x, y);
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
        public static Confirmation ShowPopup(string message, string yesText, string noText, int x = -1, int y = -1)
        {
            // Either button closes the popup. Handlers the caller adds to the returned control run
            // after these, because they subscribe later.
            BareDialog popup = new BareDialog();
            Confirmation selector = new Confirmation(message, yesText, noText);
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

            // An exception left unhandled on this dispatcher while the pointer is over the popup
            // is marked handled and treated as a cancel. Otherwise it goes on unhandled.
            popup.Dispatcher.UnhandledException += (_s, excArgs) =>
            {
                if (popup.IsMouseOver == true)
                {
                    excArgs.Handled = true;
                    popup.IsOpen = false;
                    selector.Canceled.Invoke(selector, EventArgs.Empty);
                }
            };

            // Raises Canceled when the popup closes without either button having been used.
            popup.Closed += (_s, _e) =>
            {
                if (!answered)
                {
                    selector.Canceled.Invoke(selector, EventArgs.Empty);
                }
            };

            popup.MainGrid.Children.Add(selector);
            popup.PlacementTarget = Application.Current.MainWindow;
            // (-1, -1) centres the popup on the main window. If only one coordinate is -1,
            // relative placement is still used.
            if (x == -1 && y == -1)
            {
                popup.Placement = PlacementMode.Center;
            }
            else
            {
                popup.Placement = PlacementMode.Relative;
                popup.HorizontalOffset = x;
                // Subtracting the popup's current ActualHeight makes y mark its bottom edge. For
                // example, y = 300 with a height of 100 gives an offset of 200.
                popup.VerticalOffset = y - popup.ActualHeight;
            }
            popup.IsOpen = true;
            // Returned so the caller can subscribe to Confirmed and Canceled.
            return selector;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
