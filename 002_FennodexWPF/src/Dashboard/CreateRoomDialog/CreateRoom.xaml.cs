using System;
using System.Windows;
using System.Windows.Controls;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Dashboard.CreateRoomDialog
{
    /// <summary>
    /// Interaction logic for CreateRoom.xaml. Creates a room, or edits the name and access of an
    /// existing one, in a PopupWindow.
    /// </summary>
    public partial class CreateRoom : UserControl
    {
        /// <summary>
        /// The room being edited; null when a room is created.
        /// </summary>
        private readonly Room room;

        public CreateRoom(CreateRoomContext context, Room room)
        {
            InitializeComponent();
            this.room = room;
            DataContext = context;
        }

        public event EventHandler Confirmed;
        public event EventHandler Canceled;

        public CreateRoomContext CreateRoomInfo
        {
            get { return DataContext as CreateRoomContext; }
        }

        /// <summary>
        /// Shows the dialog for a new room. Returns true only when GraphQLClient_CreateRoom
        /// returned 0; the caller then reads the room through GraphQLClient_GetCreatedRoom.
        /// </summary>
        public static bool ShowCreatePopup()
        {
            var context = new CreateRoomContext
            {
                ConfirmationText = "Create"
            };

            return ShowPopup(new CreateRoom(context, null), "Create room", () =>
            {
                bool isPublic = context.RoomAccessIndex == context.PublicRoomStateIndex;
                return GraphQL.GraphQLClient_CreateRoom(context.DisplayName, isPublic) == 0;
            });
        }

        /// <summary>
        /// Shows the dialog for an existing room. On success the new name and access are written
        /// back into the room.
        /// </summary>
        public static bool ShowEditPopup(Room room)
        {
            var context = new CreateRoomContext
            {
                Updating = true,
                RoomId = room.Id,
                DisplayName = room.Name,
                ConfirmationText = "Save"
            };

            return ShowPopup(new CreateRoom(context, room), "Room settings", () =>
            {
                bool isPublic = context.RoomAccessIndex == context.PublicRoomStateIndex;
                if (GraphQL.GraphQLClient_UpdateRoom(context.RoomId, context.DisplayName, isPublic) != 0)
                {
                    return false;
                }

                room.Name = context.DisplayName;
                room.IsPublic = isPublic;
                return true;
            });
        }

        /// <summary>
        /// Shown the way RoomAccessDialog.ShowPopup shows its dialog. A save that fails closes the
        /// dialog with false, as DeleteRoom does.
        /// </summary>
        private static bool ShowPopup(CreateRoom content, string title, Func<bool> save)
        {
            var popupWindow = new PopupWindow(false);

            content.HorizontalAlignment = HorizontalAlignment.Stretch;
            content.VerticalAlignment = VerticalAlignment.Stretch;
            content.Confirmed += (sender, e) =>
            {
                popupWindow.DialogResult = save();
            };
            content.Canceled += (sender, e) =>
            {
                popupWindow.DialogResult = false;
            };
            popupWindow.MainGrid.Children.Insert(0, content);

            popupWindow.Title = title;
            popupWindow.Width = 500;
            popupWindow.Height = 360;
            popupWindow.Owner = Application.Current.MainWindow;
            popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            return popupWindow.ShowDialog() == true;
        }

        /// <summary>
        /// Creating: fills the credits and selects the first, which loads its organization's
        /// features. Editing: loads the room's and its organization's features, then selects the
        /// room's current access state (Private is always first).
        /// </summary>
        private async void CreateRoom_Loaded(object sender, RoutedEventArgs e)
        {
            CreateRoomContext info = CreateRoomInfo;

            if (room == null)
            {
                RESTApi.CreditsResponse response = await RESTApi.GetUnusedCredits();
                foreach (RESTApi.Credit credit in response.credits)
                {
                    info.Credits.Add(new CreateRoomContext.Credit
                    {
                        CreditId = credit.ID,
                        OrganizationId = credit.CustomerID,
                        OrganizationName = credit.CompanyName
                    });
                }

                if (info.Credits.Count > 0)
                {
                    CreditList.SelectedIndex = 0;
                }
            }
            else
            {
                info.RoomFeatures = await RESTApi.FeaturesByRoomID(room.Id);
                info.OrgFeatures = await RESTApi.FeaturesByOrganizationID(room.OrganizationId);
                info.RoomAccessIndex = room.IsPublic ? info.PublicRoomStateIndex : 0;
            }
        }

        /// <summary>
        /// The access states depend on the chosen credit's organization. Replacing the list clears
        /// the selection, so Private (the first state) is selected again.
        /// </summary>
        private async void Credit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreateRoomContext info = CreateRoomInfo;
            info.OrgFeatures = await RESTApi.FeaturesByOrganizationID(info.SelectedCredit.OrganizationId);
            info.RoomAccessIndex = 0;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (CreateRoomInfo.ValidateDisplayName())
            {
                Confirmed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }
    }
}
