/*
 * Defines the application's routed UI commands as shared static instances, plus small classes that
 * carry data alongside them. Routing lets handlers sit anywhere up the element tree from the
 * target rather than on the command. The TryExecute extension runs a command only when a handler
 * currently accepts it for the given parameter and target.
 */
using System.Windows.Input;

namespace Fennodex.WPF
{
    using Fennodex.WPF.Dashboard;
    using System.Windows;

    /// <summary>
    /// Contains the commands which influence the UI
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// A command's text and name are the first two constructor arguments. Here both are Login
        /// rather than the field name, so anything that matches by name must use Login.
        /// </summary>
        public static readonly RoutedUICommand LoginComplete = new RoutedUICommand("Login", "Login", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToDashboard = new RoutedUICommand("GoToDashboard", "GoToDashboard", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToAccount = new RoutedUICommand("GoToAccount", "GoToAccount", typeof(CustomCommands));

        public static readonly RoutedUICommand Logout = new RoutedUICommand("Logout", "Logout", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToLogin = new RoutedUICommand("GoToLogin", "GoToLogin", typeof(CustomCommands));

        public static readonly RoutedUICommand EnterLobby = new RoutedUICommand("EnterLobby", "EnterLobby", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToRoomMFACode = new RoutedUICommand("GoToRoomMFACode", "GoToRoomMFACode", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToSetupMFA = new RoutedUICommand("GoToSetupMFA", "GoToSetupMFA", typeof(CustomCommands));

        public static readonly RoutedUICommand EnterRoom = new RoutedUICommand("EnterRoom", "EnterRoom", typeof(CustomCommands));

        public static readonly RoutedUICommand ToggleFullscreen = new RoutedUICommand("ToggleFullscreen", "ToggleFullscreen", typeof(CustomCommands));

        public static readonly RoutedUICommand TransitionToLiveRoom = new RoutedUICommand("TransitionToLiveRoom", "TransitionToLiveRoom", typeof(CustomCommands));

        /// <summary>
        /// The text and name are EditChatMessage, not the field name. BeginEditNoteEntry below
        /// follows the same pattern with EditNoteEntry.
        /// </summary>
        public static readonly RoutedUICommand BeginEditChatMessage = new RoutedUICommand("EditChatMessage", "EditChatMessage", typeof(CustomCommands));

        public static readonly RoutedUICommand UpdateChatMessage = new RoutedUICommand("UpdateChatMessage", "UpdateChatMessage", typeof(CustomCommands));

        public static readonly RoutedUICommand DeleteChatMessage = new RoutedUICommand("DeleteChatMessage", "DeleteChatMessage", typeof(CustomCommands));

        public static readonly RoutedUICommand ClearAllChats = new RoutedUICommand("ClearAllChats", "ClearAllChats", typeof(CustomCommands));

        public static readonly RoutedUICommand ExportChats = new RoutedUICommand("ExportChats", "ExportChats", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToUIElem = new RoutedUICommand("GoToUIElem", "GoToUIElem", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToAuthError = new RoutedUICommand("GoToAuthError", "GoToAuthError", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToRecordings = new RoutedUICommand("GoToRecordings", "GoToRecordings", typeof(CustomCommands));

        // The commands below are for notes in recordings page
        public static readonly RoutedUICommand BeginEditNoteEntry = new RoutedUICommand("EditNoteEntry", "EditNoteEntry", typeof(CustomCommands));

        public static readonly RoutedUICommand UpdateNoteEntry = new RoutedUICommand("UpdateNoteEntry", "UpdateNoteEntry", typeof(CustomCommands));

        public static readonly RoutedUICommand DeleteNoteEntry = new RoutedUICommand("DeleteNoteEntry", "DeleteNoteEntry", typeof(CustomCommands));

        public static readonly RoutedUICommand ExportNotes = new RoutedUICommand("ExportNotes", "ExportNotes", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToLiveRoomReconnect = new RoutedUICommand("GoToLiveRoomReconnect", "GoToLiveRoomReconnect", typeof(CustomCommands));

        public static readonly RoutedUICommand GoToLoginSection = new RoutedUICommand("GoToLoginSection", "GoToLoginSection", typeof(CustomCommands));

        /// <summary>
        /// CanExecute is checked first, so callers need no guard. When no handler accepts the
        /// command, nothing happens and no error is raised. A null target makes routing start from
        /// the element that has keyboard focus.
        /// </summary>
        public static void TryExecute(this RoutedUICommand command, object parameter = null, IInputElement target = null)
        {
            if (!command.CanExecute(parameter, target)) return;

            command.Execute(parameter, target);
        }

        /// <summary>
        /// Room is set by both constructors. The one-argument constructor leaves SessionId null and
        /// SessionTime 0, so a receiver gets no session data.
        /// </summary>
        public class GoToRecordingsArgs
        {
            public Room Room;
            public string SessionId;
            public int SessionTime;

            public GoToRecordingsArgs(Room room)
            {
                this.Room = room;
            }

            public GoToRecordingsArgs(Room room, string sessionId, int sessionTime)
            {
                this.Room = room;
                this.SessionId = sessionId;
                this.SessionTime = sessionTime;
            }
        }

        /// <summary>
        /// Title and Detail are stored exactly as given, null included.
        /// </summary>
        public class GoToAuthErrorArgs
        {
            public string Title;
            public string Detail;

            public GoToAuthErrorArgs(string title, string detail)
            {
                this.Title = title;
                this.Detail = detail;
            }
        }

        /// <summary>
        /// Both properties are settable and default to false and null, so an object initializer can
        /// leave either of them unset.
        /// </summary>
        public class LiveRoomReconnectionParams
        {
            public bool WasRoomReallocated { get; set; }
            public Room Room { get; set;}
        }
    }
}
