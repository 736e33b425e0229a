/*
 * Builds a confirmation control with two labelled buttons and shows it in a BareDialog popup
 * placed over the main window. ShowPopup wires Confirmed and Canceled to close the popup. A
 * captured answered flag lets the Closed handler raise Canceled only when the popup closed without
 * a button click. ShowPopup returns the control so that callers can subscribe to its events after
 * the popup has opened.
 */
using Fennodex.WPF.Utils;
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
        public Confirmation(string message, string yesText, string noText)
        {
            InitializeComponent();
            DisplayText.Text = message;
            YesButton.Content = yesText;
            NoButton.Content = noText;
        }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        /// <summary>
        /// Labels the buttons OK and Cancel. Both coordinates default to -1, which centres the
        /// popup.
        /// </summary>
        public static Confirmation ShowPopup(string message, int x = -1, int y = -1)
        {
            return ShowPopup(message, "OK", "Cancel", x, y);
        }

        public static Confirmation ShowPopup(string message, string yesText, string noText, int x = -1, int y = -1)
        {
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
          
            // While the pointer is over the popup, an unhandled exception on its dispatcher is
            // marked handled, the popup closes and Canceled is raised directly.
            popup.Dispatcher.UnhandledException += (_s, excArgs) =>
            {
                if (popup.IsMouseOver)
                {
                    excArgs.Handled = true;
                    popup.IsOpen = false;
                    selector.Canceled(selector, EventArgs.Empty);
                }
            };

            // Canceled is raised when the popup closes without either button having been used.
            popup.Closed += (_s, _e) =>
            {
                if (!answered)
                {
                    selector.Canceled(selector, EventArgs.Empty);
                }
            };

            popup.MainGrid.Children.Add(selector);

            popup.PlacementTarget = Application.Current.MainWindow;

            // The popup is centred only when both coordinates are -1. Otherwise the offsets are
            // relative to the main window: for example, x=100 and y=200 give a horizontal offset
            // of 100 and a vertical offset of 200 minus the popup's ActualHeight.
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
