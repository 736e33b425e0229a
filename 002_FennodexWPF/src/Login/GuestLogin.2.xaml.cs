/*
 * Signs a visitor in as a guest and joins one room, picked either by a room hash or by a special
 * invite id with a room id. A GuestLoginContext holds the room data and the entered name and
 * email, and it doubles as the DataContext, so bindings and handlers share it. Continue validates
 * the fields, then a separate thread calls the guest login endpoint, waits for it and joins the
 * room. The context's Processing flag blocks repeat submissions until a step fails.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Jitsi.WPFCalls;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Fennodex.UI.NativeMethods.RESTApi;
using StatusCode = Fennodex.UI.NativeMethods.RESTApi.StatusCode;

namespace Fennodex.WPF.Login
{
    public partial class GuestLogin : UserControl
    {
        public GuestLogin(string roomHash)
        {
            GuestLoginInfo = new GuestLoginContext
            {
                RoomHash = roomHash
            };
            InitializeComponent();
        }

        /// <summary>
        /// Used for special invites; RoomHash stays null, which sends Continue down the
        /// special-invite join path.
        /// </summary>
        public GuestLogin(string specialInviteId, string roomId)
        {
            GuestLoginInfo = new GuestLoginContext
            {
                SpecialInviteId = specialInviteId,
                RoomId = roomId
            };
            InitializeComponent();
        }

        /// <summary>
        /// Kept in DataContext rather than a field, so the XAML bindings and this code read and
        /// write the same context object.
        /// </summary>
        private GuestLoginContext GuestLoginInfo
        {
            get => DataContext as GuestLoginContext;
            set => DataContext = value;
        }

        private void GuestLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // A non-empty saved display name replaces the default, while the email is always
            // overwritten with the last logged-in one.
            string displayName = Configuration.GetPropertyString("displayName", "");
            if (!String.IsNullOrEmpty(displayName))
            {
                GuestLoginInfo.DisplayName = displayName;
            }

            GuestLoginInfo.Email = Configuration.GetConnectionInfo().LastLoggedEmail;
        }

        private void SignIn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The room data is passed on, so a full sign-in still ends in the same room.
            PreLogin preLogin = new PreLogin();
            preLogin.PreLoginInfo.RoomHash = GuestLoginInfo.RoomHash;
            preLogin.PreLoginInfo.SpecialInviteId = GuestLoginInfo.SpecialInviteId;
            preLogin.PreLoginInfo.RoomId = GuestLoginInfo.RoomId;

            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLogin, this);
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Both validators are called before the combined check, so neither is skipped by
            // short-circuit evaluation.
            bool isDisplayName = GuestLoginInfo.ValidateDisplayName();
            bool isEmail = GuestLoginInfo.ValidateEmail();

            if (GuestLoginInfo.Processing == false && isDisplayName && isEmail)
            {
                GuestLoginInfo.Processing = true;

                // DataContext is a dependency property that can only be read on the UI thread, so
                // the values and the context object are captured here for the worker thread.
                string guestEmail = GuestLoginInfo.Email;
                string guestDisplayName = GuestLoginInfo.DisplayName;
                string roomHash = GuestLoginInfo.RoomHash;
                string specialInviteId = GuestLoginInfo.SpecialInviteId;
                string roomId = GuestLoginInfo.RoomId;
                GuestLoginContext guestLoginContext = GuestLoginInfo;

                Thread preLoginThread = new Thread(() =>
                {
                    Task<LoginResponse> guestLoginTask = RESTApi.GuestLogin(guestEmail, guestDisplayName);
                    // Blocks this worker thread, not the UI, until the guest login request
                    // finishes.
                    LoginResponse guestLoginResponse = guestLoginTask.Result;

                    // A rejected guest login joins nothing, and Continue can be clicked again.
                    if (guestLoginResponse.Status != StatusCode.Success)
                    {
                        guestLoginContext.Processing = false;
                        Dispatcher.BeginInvoke(new Action(() => ToastPopup.Error(LoginResources.UnknownLoginError, true, 3)));
                        return;
                    }

                    // A non-empty room hash takes precedence over the special invite. After a
                    // successful join Processing stays true, so further Continue clicks do
                    // nothing; only a failed join re-enables it.
                    if (!String.IsNullOrEmpty(roomHash))
                    {
                        if (!JoinRoom.JoinWithHash(roomHash))
                        {
                            guestLoginContext.Processing = false;
                        }
                    }
                    else
                    {
                        if (!JoinRoom.JoinWithSpecialInvite(specialInviteId, roomId))
                        {
                            guestLoginContext.Processing = false;
                        }
                    }
                });

                preLoginThread.Start();
            }
        }
    }
}
