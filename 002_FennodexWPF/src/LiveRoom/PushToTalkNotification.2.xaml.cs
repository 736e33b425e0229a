/*
 * Shows the push-to-talk key in a centered dialog and lets the user turn the notification off.
 * Show creates the control, places it in a BareDialog and keeps a back reference so the close
 * button can close that dialog. Each change to the disable flag is written to configuration
 * through the property-changed callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.LiveRoom
{
    public partial class PushToTalkNotification : UserControl
    {
        public static readonly DependencyProperty PushToTalkKeyNameProperty =
            DependencyProperty.Register("PushToTalkKeyName", typeof(string), typeof(PushToTalkNotification),
                new UIPropertyMetadata(""));
        public static readonly DependencyProperty IsNotificationDisabledProperty =
            DependencyProperty.Register("IsNotificationDisabled", typeof(bool), typeof(PushToTalkNotification),
                new UIPropertyMetadata(false, IsNotificationDisabledChanged));
        private BareDialog parentPopup = null;
        /// <summary>
        /// The dialog opens immediately at 450 by 140, centered on the main window, and stays open
        /// on outside clicks; the returned popup is the caller's handle to it.
        /// </summary>
        public static Popup Show(string pushToTalkKey)
        {
            var popup = new PushToTalkNotification();

            var baseDialog = new BareDialog();
            baseDialog.IsOpen = true;
            baseDialog.PlacementTarget = Application.Current.MainWindow;
            baseDialog.Placement = PlacementMode.Center;
            baseDialog.StaysOpen = true;
            baseDialog.Width = 450;
            baseDialog.Height = 140;
            baseDialog.MainGrid.Children.Add(popup);

            popup.PushToTalkKeyName = pushToTalkKey;

            // Without this back reference the close button does nothing, which is the case for
            // instances created directly by the constructor.
            popup.parentPopup = baseDialog;

            return baseDialog;
        }

        public PushToTalkNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The name is upper-cased both when set and when read, so "f1" displays as "F1"; setting
        /// null throws from ToUpper.
        /// </summary>
        public string PushToTalkKeyName
        {
            get => ((string) GetValue(PushToTalkKeyNameProperty)).ToUpper();
            set => SetValue(PushToTalkKeyNameProperty, value.ToUpper());
        }

        public bool IsNotificationDisabled
        {
            get => (bool) GetValue(IsNotificationDisabledProperty);
            set => SetValue(IsNotificationDisabledProperty, value);
        }

        /// <summary>
        /// Runs only when the value actually changes, so the default of false is never written;
        /// each change stores the new flag under the push-to-talk notification key.
        /// </summary>
        private static void IsNotificationDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = (bool) e.NewValue;
            Configuration.Configuration_SetPropertyBoolean(Configuration.PushToTalkNotificationDisabledKey, value);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }
        }
    }
}
