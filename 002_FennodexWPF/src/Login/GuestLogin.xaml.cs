/*
 * Lets a guest enter a display name and join a room, either by room hash or by special invite plus
 * room id. The constructor that is called decides which identifiers go into the GuestLoginContext
 * kept as DataContext, and loading prefills the name from configuration. Continue creates a guest
 * login on a background thread, reloads REST credentials and joins the room. Sign in instead hands
 * the same room identifiers to a PreLogin view, so a full account login can follow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Fennodex.UI.NativeMethods;

using System.Windows.Controls.Primitives;
using Fennodex.WPF.Controls;
using System.Web.Management;

namespace Fennodex.WPF.Login
{
    public partial class GuestLogin : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read once at construction; only its TrackingID is used, when the guest login is created.
        /// </summary>
        public Configuration.ConnectionInfo connectionInfo { get; private set; }

        public GuestLogin(string roomHash)
        {
            GuestLoginInfo = new GuestLoginContext()
            {
                RoomHash = roomHash
            };

            this.connectionInfo = Configuration.GetConnectionInfo();

            InitializeComponent();
        }

        public GuestLogin(string specialInviteId, string roomId)
        {
            GuestLoginInfo = new GuestLoginContext()
            {
                SpecialInviteId = specialInviteId,
                RoomId = roomId
            };

            this.connectionInfo = Configuration.GetConnectionInfo();

            InitializeComponent();
        }


        /// <summary>
        /// All state lives in the DataContext; the as-cast yields null if DataContext is replaced
        /// by something other than a GuestLoginContext.
        /// </summary>
        GuestLoginContext GuestLoginInfo
        {
            get { return DataContext as GuestLoginContext; }
            set { DataContext = value; }
        }

        private void GuestLogin_Loaded(object sender, RoutedEventArgs e)
        {
            string displayName = Configuration.GetPropertyString("displayName", "");
            // An empty configured name leaves whatever DisplayName the context already has.
            if (!string.IsNullOrEmpty(displayName))
            {
                GuestLoginInfo.DisplayName = displayName;
            }
        }

        private void SignIn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var preLogin = new PreLogin();
            preLogin.PreLoginInfo.RoomHash = GuestLoginInfo.RoomHash;
            preLogin.PreLoginInfo.SpecialInviteId = GuestLoginInfo.SpecialInviteId;
            preLogin.PreLoginInfo.RoomId = GuestLoginInfo.RoomId;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLogin, this);
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Processing keeps a second click from starting another thread while one is still
            // running.
            if (!this.GuestLoginInfo.Processing && this.GuestLoginInfo.ValidateDisplayName())
            {
                this.GuestLoginInfo.Processing = true;

                // Values are copied to locals because the thread below may not read DataContext,
                // which is a dependency property tied to the UI thread.
                string displayName = this.GuestLoginInfo.DisplayName;
                string trackingId = this.connectionInfo.TrackingID;
                string roomHash = this.GuestLoginInfo.RoomHash;
                string specialInviteId = this.GuestLoginInfo.SpecialInviteId;
                string roomId = this.GuestLoginInfo.RoomId;
                GuestLoginContext guestLoginInfo = this.GuestLoginInfo;

                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    var guestLoginCreateResult = Fennodex.UI.NativeMethods.GraphQL.CStringToString(Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_CreateGuestLogin(displayName, trackingId), true);

                    //This acts like a login / auth action in that they have credintials.
                    RESTApi.RESTApi_ReloadAuthCredentials();

                    // With no room hash, the special invite route is taken even if its ids are
                    // empty.
                    if (!string.IsNullOrEmpty(roomHash))
                    {
                        if (!JoinRoom.JoinWithHash(roomHash))
                        {
                            // Processing is cleared only when joining fails, so after a successful
                            // join further Continue clicks stay ignored.
                            guestLoginInfo.Processing = false;
                        }
                    }
                    else
                    {
                        if (!JoinRoom.JoinWithSpecialInvite(specialInviteId, roomId))
                        {
                            guestLoginInfo.Processing = false;
                        }
                    }
                });

                thread.Start();
            }
        }
    }
}
