/*
 * Shows a modal popup with a status line and a message, and reports whether the user confirmed it.
 * ShowPopup builds a PopupWindow, puts an Info view first in its grid and closes the popup with
 * DialogResult true when ActionButton_Click raises Confirmed. Closing it any other way makes
 * ShowPopup return false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        public Info(string status, string message)
        {
            InitializeComponent();
            Status.Text = status;
            Message.Text = message;
        }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        public static bool ShowPopup(string title, string status, string message)
        {
            bool result = false;

            var popup = new PopupWindow(false);
            var view = new Info(status, message);
            view.HorizontalAlignment = HorizontalAlignment.Stretch;
            view.VerticalAlignment = VerticalAlignment.Stretch;
            view.Confirmed += (sender, e) =>
            {
                popup.DialogResult = true;
                popup.Close();
            };
            view.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };
            // Index 0 places the view before any children the popup's grid already has, so those
            // draw above it.
            popup.MainGrid.Children.Insert(0, view);
            popup.Title = title;
            popup.Width = 600;
            popup.Height = 350;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog returns a nullable bool. Comparing it with true turns both null (closed
            // with no result) and false into false.
            result = popup.ShowDialog() == true;

            return result;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
