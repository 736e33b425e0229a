/*
 * Asks for confirmation before removing a participant from the live room. Unlike the other popups
 * here, ShowPopup opens the window modelessly and returns at once with no result. The control
 * itself makes the kick call and closes its host window.
 */
using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Interaction logic for KickFromRoom.xaml
    /// </summary>
    public partial class KickFromRoom : UserControl
    {
        public KickFromRoom()
        {
            InitializeComponent();
        }

        public static void ShowPopup(string name, string participantId)
        {
            // DisplayName and ParticipantId are dependency properties, so the XAML can bind to
            // them. ParticipantId is the value the action button passes to the kick call.
            var control = new KickFromRoom() { DisplayName = name, ParticipantId = participantId };
            var popup = new PopupWindow(false)
            {
                Title = "Remove from room",
                Width = 665,
                Height = 206,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            popup.MainGrid.Children.Insert(0, control);
            // Show does not block, so the caller continues running while the popup is open.
            popup.Show();
        }

        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(KickFromRoom));

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public static readonly DependencyProperty ParticipantIdProperty =
            DependencyProperty.Register("ParticipantId", typeof(string), typeof(KickFromRoom));

        public string ParticipantId
        {
            get { return (string)GetValue(ParticipantIdProperty); }
            set { SetValue(ParticipantIdProperty, value); }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the PopupWindow hosting this control. The null-conditional
            // skips the close if the control is not inside a window.
            Window.GetWindow(this)?.Close();
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            LiveRoomInterface.LiveRoom_VideoRoomKick(ParticipantId);
            Window.GetWindow(this)?.Close();
        }
    }
}
