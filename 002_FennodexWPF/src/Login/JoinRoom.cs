/*
 * Turns room links, room hashes and special-invite ids into a join: input is checked to be
 * GUID-shaped, a link for another host first switches the client's host after the user confirms,
 * and Join then does the network work on a new thread. That thread validates or accepts the
 * invite, checks login state and room access, waits for a permissions refresh, and finally posts
 * one navigation to the UI dispatcher: the lobby, an MFA step, a guest or pre-login screen, or an
 * error page. The entry points return false for input rejected up front or a cancelled host
 * change; once Join starts they return true and report outcomes by navigation.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Modals;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Fennodex.WPF.Login
{
    public partial class JoinRoom
    {
        /// <summary>
        /// Result of ValidateRoomLink; Invalid covers every link that matches neither accepted
        /// form.
        /// </summary>
        public enum LinkType
        {
            Invalid,
            RoomLink,
            InviteLink
        }

        /// <summary>
        /// True only for a non-empty string that Guid.TryParse accepts; null and empty strings are
        /// rejected before parsing.
        /// </summary>
        private static bool ValidateGuid(in string hash)
        {
            return (!String.IsNullOrEmpty(hash) && Guid.TryParse(hash, out _));
        }

        /// <summary>
        /// Parses the two link forms the client hands out: https://{host}/rooms/{hash} and
        /// https://{host}/accept_special_invite/{code}?roomId={id}. Each id must be a GUID, because
        /// Join does not check them again; anything else is Invalid.
        /// </summary>
        public static LinkType ValidateRoomLink(in string link, out string host, out string roomHash, out string specialInviteId, out string roomId)
        {
            // All outputs start null, so callers get null for every part not matched, including on
            // Invalid.
            host = null;
            roomHash = null;
            specialInviteId = null;
            roomId = null;

            // Relative links and any non-https scheme are rejected, so plain http links are
            // Invalid.
            if (!Uri.TryCreate(link, UriKind.Absolute, out Uri uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return LinkType.Invalid;
            }

            if (uri.Segments.Length == 3 && uri.Segments[1] == "rooms/" && ValidateGuid(uri.Segments[2]))
            {
                host = uri.Host;
                roomHash = uri.Segments[2];
                return LinkType.RoomLink;
            }

            if (uri.Segments.Length == 3 && uri.Segments[1] == "accept_special_invite/" && ValidateGuid(uri.Segments[2]))
            {
                // Scans query pairs in order and returns on the first roomId whose unescaped value
                // is a GUID; for ?a=1&roomId=G the first pair yields null and is skipped. With no
                // such pair the link falls through to Invalid even though the path matched.
                foreach (string pair in uri.Query.TrimStart('?').Split('&'))
                {
                    string value = pair.StartsWith("roomId=") ? Uri.UnescapeDataString(pair.Substring("roomId=".Length)) : null;
                    if (ValidateGuid(value))
                    {
                        host = uri.Host;
                        specialInviteId = uri.Segments[2];
                        roomId = value;
                        return LinkType.InviteLink;
                    }
                }
            }

            return LinkType.Invalid;
        }

        public static bool JoinWithLink(string roomLink)
        {
            LinkType linkType = ValidateRoomLink(in roomLink, out string host, out string roomHash, out string specialInviteId, out string roomId);
            if (linkType == LinkType.Invalid)
            {
                ToastPopup.Error("Please provide a valid link.", true, 3);
                return false;
            }

            Configuration.ConnectionInfo connectionInfo = Configuration.GetConnectionInfo();
            bool isSameHost = (connectionInfo.HostName == host);

            // A link for another server needs the user's confirmation; shouldCancel aborts with
            // false and leaves the current session untouched.
            if (!isSameHost)
            {
                ChangeHost.ShowPopup(host, out bool shouldCancel, out bool tempChange);
                if (shouldCancel)
                {
                    return false;
                }

                // Do a light logout without removing the last logged email.
                GraphQL.GraphQLClient_ResetCredentials();
                GraphQL.GraphQLClient_WebsocketEnd();
                RESTApi.Logout();

                Fennodex.UI.App app = (Fennodex.UI.App)Application.Current;
                // tempChange keeps the new host only on the App instance; otherwise the host is
                // saved to configuration and any temporary override is dropped so the saved value
                // applies.
                if (tempChange)
                {
                    app.TempHostServer = host;
                }
                else
                {
                    Configuration.Configuration_SetPropertyString(Configuration.HOST_SERVER_CONFIG_KEY, host);
                    app.DeleteTempHostServer();
                }
            }

            if (linkType == LinkType.RoomLink)
            {
                return Join(roomHash);
            }
            else if (linkType == LinkType.InviteLink)
            {
                return Join(null, specialInviteId, roomId);
            }

            return false;
        }

        public static bool JoinWithHash(string roomHash)
        {
            // The hash entry point shows the same toast as an invalid link when the hash is not a
            // GUID.
            if (!ValidateGuid(in roomHash))
            {
                ToastPopup.Error("Please provide a valid link.", true, 3);
                return false;
            }

            return Join(roomHash);
        }

        public static bool JoinWithSpecialInvite(string specialInviteId, string roomId)
        {
            // Unlike the other entry points, bad ids are rejected here with no toast.
            if (!ValidateGuid(in specialInviteId) || !ValidateGuid(in roomId))
            {
                return false;
            }

            return Join(null, specialInviteId, roomId);
        }

        private static void GoToInvalidInviteError()
        {
            // Posted to the dispatcher because Join's background thread calls it; unlike
            // GoToUnexpectedError it passes no command target.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                CustomCommands.TryExecute(CustomCommands.GoToAuthError,
                                          new CustomCommands.GoToAuthErrorArgs(
                                              "Invalid Invite",
                                              "The invite to this room is no longer valid. Please contact the room owner and ask for a new invite."));
            }));
        }

        /// <summary>
        /// Posted to the dispatcher, so the background join and the lobby can both call it.
        /// </summary>
        internal static void GoToUnexpectedError()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                CustomCommands.TryExecute(CustomCommands.GoToAuthError,
                                          new CustomCommands.GoToAuthErrorArgs(
                                              "Unexpected Error",
                                              "An unexpected error occurred. If this issue continues, please contact support."),
                                          Application.Current.MainWindow);
            }));
        }

        /// <summary>
        /// Returns true as soon as the worker thread starts; every later outcome, success or
        /// failure, is shown by navigation from that thread. An invite join needs both
        /// specialInviteId and roomId non-empty; otherwise roomHash is used.
        /// </summary>
        private static bool Join(string roomHash, string specialInviteId = null, string roomId = null)
        {
            bool joinWithInvite = (!String.IsNullOrEmpty(specialInviteId) && !String.IsNullOrEmpty(roomId));

            // Network and native-client calls run off the UI thread; every UI change below goes
            // through Application.Current.Dispatcher.
            Thread thread = new Thread(async () =>
            {
                try
                {
                    // Parallel permissions check that must be done before continuing to be joining room.
                    var permissionsTask = RESTApi.RefreshPermissions();

                    // Login state is refreshed before it is read so the branches below reflect the
                    // current session.
                    GraphQL.GraphQLClient_RefreshLoginState();
                    bool isLoggedIn = GraphQL.GraphQLClient_IsLoggedIn();
                    bool canJoinRoom = false;
                    IntPtr authRoomViewPtr = IntPtr.Zero;
                    bool unauthRoomView = false;
                    RESTApi.RoomAuthorizationResponse roomAuthResponse = null;

                    if (joinWithInvite)
                    {
                        // The invite is validated for guests and signed-in users alike; an invalid
                        // invite ends the join at the error page before any room lookup.
                        RESTApi.ValidateSpecialInviteResponse response = await RESTApi.ValidateSpecialInvite(roomId, specialInviteId);
                        if (!response.Valid)
                        {
                            GoToInvalidInviteError();
                            return;
                        }
                    }

                    if (isLoggedIn)
                    {
                        if (joinWithInvite)
                        {
                            // Accepting the invite yields the room hash, which replaces the null
                            // roomHash that invite joins start with.
                            RESTApi.AcceptSpecialInviteResponse response = await RESTApi.AcceptSpecialInvite(roomId, specialInviteId);
                            if (!response.IsAccepted)
                            {
                                GoToInvalidInviteError();
                                return;
                            }
                            roomHash = response.RoomHash;
                        }

                        // Access decides the lookup: a joinable room gets its authenticated view,
                        // otherwise the room's authorization details are fetched to see whether
                        // MFA could grant entry.
                        canJoinRoom = GraphQL.GraphQLClient_CanJoinRoom(roomHash);
                        if (canJoinRoom)
                        {
                            authRoomViewPtr = GraphQL.GraphQLClient_AuthenticatedRoomView(roomHash);
                        }
                        else
                        {
                            roomAuthResponse = await RESTApi.GetRoomAuthorization(roomHash);
                        }
                    }
                    else if (!joinWithInvite)
                    {
                        // Signed-out invite joins skip this room view and go to guest login with
                        // the invite ids; other signed-out joins record whether the room allows an
                        // unauthenticated view.
                        unauthRoomView = GraphQL.GraphQLClient_UnauthenticatedRoomView(roomHash);
                    }

                    // Wait until the permissions have been updated before navigating to the lobby.
                    permissionsTask.Wait();

                    // Every result is read from locals captured above, so the UI delegate does no
                    // network work.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        LoginContainer loginContainer = null;

                        if (isLoggedIn)
                        {
                            if (canJoinRoom)
                            {
                                // A zero pointer from the authenticated view is treated as a
                                // deleted room even though access was granted.
                                if (authRoomViewPtr != IntPtr.Zero)
                                {
                                    CustomCommands.TryExecute(CustomCommands.EnterLobby, Room.RoomFromPtr(authRoomViewPtr), Application.Current.MainWindow);
                                }
                                else
                                {
                                    CustomCommands.TryExecute(CustomCommands.GoToAuthError,
                                                              new CustomCommands.GoToAuthErrorArgs("Room Deleted",
                                                                                                   "This room was already deleted and cannot be accessed."));
                                }
                            }
                            else if (roomAuthResponse != null && roomAuthResponse.IsMFAProtected && !roomAuthResponse.DidUserSignInWithOrgSSO)
                            {
                                // This branch needs an MFA-protected room and a user who did not
                                // sign in with organization SSO; IsAccountAuthVerified then picks
                                // entering a code versus setting up MFA. Any other denial,
                                // including a null roomAuthResponse, falls to the private-room
                                // error.
                                if (roomAuthResponse.IsAccountAuthVerified)
                                {
                                    CustomCommands.TryExecute(CustomCommands.GoToRoomMFACode, roomHash, Application.Current.MainWindow);
                                }
                                else
                                {
                                    CustomCommands.TryExecute(CustomCommands.GoToSetupMFA, null, Application.Current.MainWindow);
                                }
                            }
                            else
                            {
                                CustomCommands.TryExecute(CustomCommands.GoToAuthError, new CustomCommands.GoToAuthErrorArgs("Private Room", "You don't have access to this private room. Please contact the room owner and ask for an invite."));
                            }
                        }
                        else
                        {
                            // Signed-out users get a login container: invite joins go to guest
                            // login with the invite, rooms allowing an unauthenticated view to
                            // guest login by hash, and all other rooms to PreLogin carrying the
                            // hash so it survives sign-in.
                            loginContainer = new LoginContainer();

                            if (joinWithInvite)
                            {
                                loginContainer.View = new GuestLogin(specialInviteId, roomId);
                            }
                            else if (unauthRoomView)
                            {
                                loginContainer.View = new GuestLogin(roomHash);
                            }
                            else
                            {
                                loginContainer.View = new PreLogin
                                {
                                    PreLoginInfo =
                                    {
                                        Description = "You must use the email address on your invitation.",
                                        RoomHash = roomHash
                                    }
                                };
                            }
                        }

                        CustomCommands.TryExecute(CustomCommands.GoToUIElem, loginContainer);
                    }));
                }
                catch (Exception ex)
                {
                    // Any exception from the calls above is logged by message only and turned into
                    // the generic error page.
                    Logger.Error("Error while trying to open room from link: " + ex.Message);
                    GoToUnexpectedError();
                }
            });

            thread.Start();

            return true;
        }
    }
}
