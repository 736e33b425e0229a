/*
 * Turns a room link, a room hash or a special invite into a join attempt. The public entry points
 * validate their input, and JoinWithLink may first switch the host server after asking the user.
 * All of them then call Join, which runs the network calls on one background thread and passes
 * every UI step to the dispatcher. Join turns a special invite into a room hash, requests room
 * access by hash, and then goes to guest login, pre-login, room entry, MFA entry or setup, or an
 * error screen, depending on the access flags. A true return only means the background work
 * started.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Modals;

namespace Fennodex.WPF.Login
{
    public partial class JoinRoom
    {
        private enum LinkType
        {
            Invalid,
            RoomLink,
            InviteLink
        }

        /// <summary>
        /// Holds the last join thread. Join waits for it to finish before starting a new one, so at
        /// most one join runs at a time.
        /// </summary>
        private static Thread joinThread;
        private static bool ValidateGuid(in string hash)
        {
            Guid guid;
            // Null and empty strings are rejected before parsing; anything Guid.TryParse accepts
            // passes.
            return !String.IsNullOrEmpty(hash) && Guid.TryParse(hash, out guid);
        }

        /// <summary>
        /// Returns false when the link is invalid or the user cancels the host switch. Otherwise it
        /// returns Join's result, which is true once the join thread has started.
        /// </summary>
        public static bool JoinWithLink(string roomLink)
        {
            LinkType linkType = ValidateRoomLink(in roomLink, out var baseUrl, out var roomHash, out var inviteID, out var roomID);

            if (linkType == LinkType.Invalid)
            {
                ToastPopup.Error("Please provide a valid link.", true, 3);
                return false;
            }

            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            // The link's base URL and the configured host name are compared as exact strings.
            bool canConnect = connectionInfo.HostName == baseUrl;

            if (!canConnect)
            {
                ChangeHost.ShowPopup(baseUrl, out var cancelled, out var temp);
                if (cancelled)
                {
                    return false;
                }

                // The session and the websocket belong to the old host, so both are ended before
                // the host changes.
                RESTApi.Logout();
                GraphQL.GraphQLClient_WebsocketEnd();

                var app = ((Fennodex.UI.App)Application.Current);

                // A temporary choice only sets the app's TempHostServer. A permanent choice writes
                // HostServer to the configuration and deletes any temporary host.
                if (temp)
                {
                    app.TempHostServer = baseUrl;
                }
                else
                {
                    Configuration.Configuration_SetPropertyString("HostServer", baseUrl);
                    app.DeleteTempHostServer();
                }
            }

            if (linkType == LinkType.RoomLink)
            {
                return Join(roomHash, null, null);
            }

            if (linkType == LinkType.InviteLink)
            {
                return Join(null, inviteID, roomID);
            }

            // Reached only for a link type other than the two handled above.
            return false;
        }

        public static bool JoinWithHash(string roomHash, bool streamOnly = false, bool skipLobby = false)
        {
            if (!ValidateGuid(in roomHash))
            {
                ToastPopup.Error("Please provide a valid link.", true, 3);
                return false;
            }

            // streamOnly and skipLobby take effect only when the user can join directly.
            return Join(roomHash, null, null, streamOnly, skipLobby);
        }

        public static bool JoinWithSpecialInvite(string specialInviteId, string roomId)
        {
            if (!ValidateGuid(in specialInviteId) || !ValidateGuid(in roomId))
            {
                // Unlike the other entry points, invalid input here returns false without showing
                // a toast.
                return false;
            }

            return Join(null, specialInviteId, roomId);
        }

        private static void GoToInvalidInviteError()
        {
            // BeginInvoke queues the navigation on the UI thread, so these helpers can be called
            // from the join thread.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                        {
                            CustomCommands.TryExecute(
                                CustomCommands.GoToAuthError,
                                new CustomCommands.GoToAuthErrorArgs(
                                    "Invalid Invite",
                                    "The invite to this room is no longer valid. Please contact a room administrator and ask for a new invite."),
                                Application.Current.MainWindow);
                        }));
        }

        private static void GoToPrivateRoomError()
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                        {
                            CustomCommands.TryExecute(
                                CustomCommands.GoToAuthError,
                                new CustomCommands.GoToAuthErrorArgs(
                                    "Private Room",
                                    "You don't have access to this private room. Please contact a room administrator and ask for an invite."),
                                Application.Current.MainWindow);
                        }));
        }

        private static void GoToUnexpectedError()
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                    {
                        CustomCommands.TryExecute(
                                CustomCommands.GoToAuthError,
                                new CustomCommands.GoToAuthErrorArgs(
                                    "Unexpected Error",
                                    "An unexpected error occurred. If this issue continues, please contact support."),
                                Application.Current.MainWindow);
                    }));
        }

        private static void GoToSpecialInviteLogin(string specialInviteId, string roomId)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                        {
                            var loginContainer = new LoginContainer
                            {
                                View = new GuestLogin(specialInviteId, roomId)
                            };
                            CustomCommands.TryExecute(
                                CustomCommands.GoToUIElem,
                                loginContainer,
                                Application.Current.MainWindow);
                        }));
        }
        
        /// <summary>
        /// Returns true only for Success. Every other case shows an error screen or logs out, then
        /// returns false, and a null response counts as an unexpected error.
        /// </summary>
        private static bool CheckSuccessStatus(RESTApi.Response response)
        {
            if (response == null)
            {
                GoToUnexpectedError();
            }
            else if (response.Status == RESTApi.StatusCode.Success)
            {
                return true;
            }
            else if (response.Status == RESTApi.StatusCode.AuthenticationError)
            {
                CustomCommands.Logout.Execute(null, null);
            }
            else if (response.Status == RESTApi.StatusCode.AuthorizationError)
            {
                GoToPrivateRoomError();
            }
            else if (response.Status == RESTApi.StatusCode.ConnectionError)
            {
                // The command runs directly rather than through the dispatcher, because this
                // method is called from Join's dispatcher callback and is already on the UI
                // thread.
                CustomCommands.TryExecute(
                                CustomCommands.GoToAuthError,
                                new CustomCommands.GoToAuthErrorArgs(
                                    "Connection error",
                                    "Please check your connection and try again. If this issue continues, please contact support."),
                                Application.Current.MainWindow);
            }
            else
            {
                GoToUnexpectedError();
            }
            return false;
        }

        private static bool Join(string roomHash, string specialInviteId, string roomId, bool streamOnly = false, bool skipLobby = false)
        {
            // The invite path is taken only when both IDs are non-empty; otherwise roomHash is
            // used as given.
            bool joinWithInvite = !String.IsNullOrEmpty(specialInviteId) && !String.IsNullOrEmpty(roomId);

            // Blocks the calling thread until any previous join thread has ended.
            joinThread?.Join();
            joinThread = new Thread(() =>
            {
                try
                {
                bool isLoggedIn = RESTApi.BackendAPI_IsLoggedIn();

                if (joinWithInvite)
                {
                    Logger.Debug("User joined with special invite with id: " + specialInviteId);

                    // .Result blocks this background thread until the REST call returns, and the
                    // same holds for the other REST calls below.
                    var validateResponse = RESTApi.ValidateSpecialInvite(roomId, specialInviteId).Result;
                    if (!validateResponse.Valid)
                    {
                        GoToInvalidInviteError();
                        return;
                    }

                    // If this user is not logged in, they cannot use special invites.
                    if (!isLoggedIn)
                    {
                        // The invite was validated before this check, so only a user with a valid
                        // invite who is not signed in reaches the guest login.
                        GoToSpecialInviteLogin(specialInviteId, roomId);
                        return;
                    }

                    var acceptResponse = RESTApi.AcceptSpecialInvite(roomId, specialInviteId).Result;
                    if (!acceptResponse.IsAccepted)
                    {
                        GoToInvalidInviteError();
                        return;
                    }

                    // From here on, the invite path continues like a hash join, using the hash
                    // returned by the accepted invite.
                    roomHash = acceptResponse.RoomHash;
                }

                // The access response is fetched on the background thread, and all branching on it
                // happens on the UI thread.
                var roomAccessResponse = RESTApi.GetRoomAccessByHash(roomHash).Result;
                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (!CheckSuccessStatus(roomAccessResponse))
                        {
                            return;
                        }

                        var roomAccessInfo = roomAccessResponse.roomAccessInfo;

                        // The branches are tested in order, so a user who can join enters the room
                        // before the access, MFA or isRoomDndActive checks are reached.
                        if (!roomAccessInfo.isUserLoggedIn)
                        {
                            var loginContainer = new LoginContainer();
                            
                            // A public room allows guest login with the hash; a private room goes
                            // to pre-login with a note to use the invited email address.
                            if (roomAccessInfo.isRoomPublic)
                            {
                                loginContainer.View = new GuestLogin(roomHash);
                            }
                            else
                            {
                                var preLogin = new PreLogin();
                                preLogin.PreLoginInfo.Description = "You must use the email address on your invitation.";
                                preLogin.PreLoginInfo.RoomHash = roomHash;
                                loginContainer.View = preLogin;
                            }

                            CustomCommands.TryExecute(CustomCommands.GoToUIElem, loginContainer, Application.Current.MainWindow);
                        }
                        else if (roomAccessInfo.canUserJoinRoom)
                        {
                            Room room = Room.RoomFromAccessResponseHack(roomHash, roomAccessResponse);
                            // For example, JoinWithHash(hash, streamOnly: true) enters in
                            // WatchOnly mode, while the default enters in Interactive mode.
                            room.Mode = streamOnly ? RoomModes.WatchOnly : RoomModes.Interactive;
                            room.SkipLobby = skipLobby;
                            CustomCommands.TryExecute(CustomCommands.EnterRoom, room, Application.Current.MainWindow);
                        }
                        else if (!roomAccessInfo.userHasAccessToRoom)
                        {
                            GoToPrivateRoomError();
                        }
                        else if (roomAccessInfo.isRoomMFAProtected && !roomAccessInfo.didUserSignInWithSSO && !roomAccessInfo.isUserMFAValid)
                        {
                            if (roomAccessInfo.userHasMFASetUp)
                            {
                                var args = new CustomCommands.GoToRoomMFACodeArgs(roomHash, streamOnly ? RoomModes.WatchOnly : RoomModes.Interactive);
                                CustomCommands.TryExecute(CustomCommands.GoToRoomMFACode, args, Application.Current.MainWindow);
                            }
                            else
                            {
                                CustomCommands.TryExecute(CustomCommands.GoToSetupMFA, null, Application.Current.MainWindow);
                            }
                        }
                        else if (roomAccessInfo.isRoomDndActive)
                        {
                            // This path enters the room without setting Mode or SkipLobby, so both
                            // keep their Room defaults.
                            Room room = Room.RoomFromAccessResponseHack(roomHash, roomAccessResponse);
                            CustomCommands.TryExecute(CustomCommands.EnterRoom, room, Application.Current.MainWindow);
                        }
                        else
                        {
                            // Reached when a signed-in user with access is not allowed in by any
                            // of the flags above.
                            Logger.Error("Error while trying to open room from link: No response");
                            GoToUnexpectedError();
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Catches exceptions from the REST calls on this thread, logs only the message
                    // and shows the unexpected-error screen.
                    Logger.Error("Error while trying to open room from link: " + ex.Message);
                    GoToUnexpectedError();
                }
            });
            // Join returns as soon as the thread starts, so a true result does not mean the room
            // was entered.
            joinThread.Start();
            return true;
        }
    }
}
