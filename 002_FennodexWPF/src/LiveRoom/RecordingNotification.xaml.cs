using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Recordings
{
    /// <summary>
    /// Tells the user a live recording has started. "Don't show this again" is saved per profile
    /// under the key the live room reads before showing it.
    /// </summary>
    public partial class RecordingNotification : UserControl
    {
        private const string ShowNotificationKeyPrefix = "Recordings.Show.Notification.";

        private BareDialog parentPopup = null;

        public RecordingNotification()
        {
            InitializeComponent();
        }

        public bool IsNotificationDisabled
        {
            get { return (bool)GetValue(IsNotificationDisabledProperty); }
            set { SetValue(IsNotificationDisabledProperty, value); }
        }

        public static readonly DependencyProperty IsNotificationDisabledProperty = DependencyProperty.Register(
            "IsNotificationDisabled",
            typeof(bool),
            typeof(RecordingNotification),
            new UIPropertyMetadata(false, IsNotificationDisabledChanged));

        /// <summary>
        /// Each toggle of the checkbox saves the setting at once; the stored value is whether to
        /// show the notification.
        /// </summary>
        private static void IsNotificationDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var disabled = (bool)e.NewValue;
            var profile = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
            Configuration.Configuration_SetPropertyBoolean(ShowNotificationKeyPrefix + profile, !disabled);
        }

        public static void ShowPopup()
        {
            var control = new RecordingNotification();

            var popup = new BareDialog();
            popup.IsOpen = true;
            popup.PlacementTarget = Application.Current.MainWindow;
            popup.Placement = PlacementMode.Center;
            // Clicking outside leaves the popup open; only the close button dismisses it.
            popup.StaysOpen = true;
            popup.Width = 450;
            popup.Height = 120;
            popup.MainGrid.Children.Add(control);

            control.parentPopup = popup;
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
