/*
 * Shows a modal message with a status line and body text, and returns whether the user confirmed.
 * The action button raises Confirmed, which sets a true dialog result and closes the popup.
 * Closing the window any other way makes ShowPopup return false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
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

        /// <summary>
        /// title goes to the window caption, while status and message fill the control's two text
        /// blocks.
        /// </summary>
        public static bool ShowPopup(string title, string status, string message)
        {
            var popup = new PopupWindow(false);
            var info = new Info(status, message)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            info.Confirmed += (sender, e) =>
            {
                popup.DialogResult = true;
                popup.Close();
            };
            info.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };

            popup.MainGrid.Children.Insert(0, info);
            popup.Title = title;
            popup.Width = 600;
            popup.Height = 350;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Comparing the bool? with true maps both null and false to false.
            return popup.ShowDialog() == true;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}
