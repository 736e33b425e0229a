/*
 * Asks whether to point the desktop app at a new dashboard host and reports the choice through two
 * out parameters. ShowPopup hosts a ChangeHost control in a modal PopupWindow and subscribes to
 * its events. Each handler records whether the change is temporary, sets DialogResult and closes
 * the window. The permanent path needs two clicks: the first only moves the ChangeHostContext from
 * step 1 to step 2, and the second raises ChangeHostPermanent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;
using System.ComponentModel;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Interaction logic for ChangeHost.xaml
    /// </summary>
    public partial class ChangeHost : UserControl
    {
        public ChangeHost(string newHost)
        {
            InitializeComponent();
            NewHost.Text = $"Click confirm to update your desktop app configuration to point to the {newHost} domain for your dashboard.";
            DataContext = new ChangeHostContext();
        }

        public event EventHandler ChangeHostTemp;
        public event EventHandler ChangeHostPermanent;
        public event EventHandler Canceled;

        public static void ShowPopup(string newHost, out bool cancelOperation, out bool tempHostChange)
        {
            // Out parameters cannot be captured by lambdas, so the handlers write this local,
            // which is copied to tempHostChange after the modal loop ends.
            bool localTempHostChange = false;
            var popup = new PopupWindow(false);
            var message = new ChangeHost(newHost)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };
            message.ChangeHostTemp += (sender, e) =>
            {
                localTempHostChange = true;
                popup.DialogResult = true;
                popup.Close();
            };
            message.ChangeHostPermanent += (sender, e) =>
            {
                localTempHostChange = false;
                popup.DialogResult = true;
                popup.Close();
            };
            message.Canceled += (sender, e) =>
            {
                popup.DialogResult = false;
                popup.Close();
            };

            popup.MainGrid.Children.Insert(0, message);
            popup.Title = "Changing servers";
            popup.Width = 680;
            popup.Height = 280;
            popup.ResizeMode = ResizeMode.NoResize;
            popup.Owner = Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? retval = popup.ShowDialog();
            // A null or false result counts as cancel. For example, closing the window gives
            // retval false, so cancelOperation is true and tempHostChange stays false.
            cancelOperation = !(retval ?? false);
            tempHostChange = localTempHostChange;
        }

        private void ChangeHostTemp_Click(object sender, RoutedEventArgs e)
        {
            ChangeHostTemp?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Setting Step2Dialog true sets Step1Dialog false and raises notifications for both
        /// properties. Nothing is reported to ShowPopup at this stage.
        /// </summary>
        private void ChangeHostPermament_Click(object sender, RoutedEventArgs e)
        {
            ((ChangeHostContext)DataContext).Step2Dialog = true;
        }

        private void ChangeHostPermamentConfirm_Click(object sender, RoutedEventArgs e)
        {
            ChangeHostPermanent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ChangeHostContext : INotifyPropertyChanged
    {
        public ChangeHostContext() {}

        private bool isOnStep1 = true;
        public bool Step1Dialog
        {
            get 
            {
                return this.isOnStep1;
            }
            set 
            {
                this.isOnStep1 = value;
                // Both names are raised because Step2Dialog is derived from the same field, and
                // bindings to it would otherwise not refresh.
                this.OnPropertyChanged("Step1Dialog");
                this.OnPropertyChanged("Step2Dialog");
            }
        }

        public bool Step2Dialog
        {
            get { return !Step1Dialog; }
            set { Step1Dialog = !value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // Copying the delegate keeps the null check and the call on the same invocation list,
            // even if a handler unsubscribes between them.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
