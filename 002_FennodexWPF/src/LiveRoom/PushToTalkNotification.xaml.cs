/*
 * Shows a fixed-size notification in a popup centred on the main window, naming the push-to-talk
 * key. Show builds the control inside a BareDialog, sets the key name and gives the control a
 * reference to that dialog so its close button can hide it. Changing IsNotificationDisabled writes
 * the new value to configuration.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// Interaction logic for PushToTalkNotification.xaml
    /// </summary>
    public partial class PushToTalkNotification : UserControl
    {
        public PushToTalkNotification()
        {
            InitializeComponent();
        }

        public string PushToTalkKeyName
        {
            // Both accessors upper-case the value, so "space" is stored and read as "SPACE".
            // Values set straight on the dependency property skip the setter, so the getter
            // upper-cases them as well.
            get { return ((string)GetValue(PushToTalkKeyNameProperty)).ToUpper(); }
            set { SetValue(PushToTalkKeyNameProperty, value.ToUpper()); }
        }

        public static readonly DependencyProperty PushToTalkKeyNameProperty = DependencyProperty.Register(
            "PushToTalkKeyName",
            typeof(string),
            typeof(PushToTalkNotification),
            new UIPropertyMetadata(""));

        public bool IsNotificationDisabled
        {
            get { return (bool)GetValue(IsNotificationDisabledProperty); }
            set { SetValue(IsNotificationDisabledProperty, value); }
        }

        public static readonly DependencyProperty IsNotificationDisabledProperty = DependencyProperty.Register(
            "IsNotificationDisabled",
            typeof(bool),
            typeof(PushToTalkNotification),
            new UIPropertyMetadata(false, IsNotificationDisabledChanged));

        private static void IsNotificationDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var disabled = (bool)e.NewValue;
            // Runs on every change, including those made through bindings, but not for the default
            // of false.
            Configuration.Configuration_SetPropertyBoolean(Configuration.PushToTalkNotificationDisabledKey, disabled);
        }
        public static Popup Show(string pushToTalkKey)
        {
            var control = new PushToTalkNotification();

            var popup = new BareDialog();
            popup.IsOpen = true;
            popup.PlacementTarget = Application.Current.MainWindow;
            popup.Placement = PlacementMode.Center;
            popup.StaysOpen = true;
            popup.Width = 450;
            popup.Height = 140;
            popup.MainGrid.Children.Add(control);

            control.PushToTalkKeyName = pushToTalkKey;

            // The close handler needs this reference; a control created outside Show keeps it
            // null, and its close button does nothing.
            control.parentPopup = popup;

            return popup;
        }

        private BareDialog parentPopup = null;

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }
        }
    }
}
