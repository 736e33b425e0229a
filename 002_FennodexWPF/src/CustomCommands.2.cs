/*
 * Defines shared routed UI commands for view navigation, login and logout, room entry, fullscreen,
 * and editing or exporting chat messages and notes, plus small parameter classes passed with some
 * of them. Each command is one static instance, so bindings and invocations match it by reference.
 * TryExecute lets callers fire a command only when a handler along the route currently allows it.
 */
using System.Windows;
using System.Windows.Input;

namespace Fennodex.WPF
{
    public static class CustomCommands
    {
        /// <summary>
        /// The arguments are display text, command name and owner type. Some names differ from
        /// their fields: LoginComplete is named Login, and the two BeginEdit commands are named
        /// EditChatMessage and EditNoteEntry.
        /// </summary>
        public static readonly RoutedUICommand CompleteViewTransition = new RoutedUICommand("CompleteViewTransition", "CompleteViewTransition", typeof(CustomCommands));
        public static readonly RoutedUICommand LoginComplete = new RoutedUICommand("Login", "Login", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToDashboard = new RoutedUICommand("GoToDashboard", "GoToDashboard", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToAccount = new RoutedUICommand("GoToAccount", "GoToAccount", typeof(CustomCommands));
        public static readonly RoutedUICommand Logout = new RoutedUICommand("Logout", "Logout", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToLogin = new RoutedUICommand("GoToLogin", "GoToLogin", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToRoomMFACode = new RoutedUICommand("GoToRoomMFACode", "GoToRoomMFACode", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToSetupMFA = new RoutedUICommand("GoToSetupMFA", "GoToSetupMFA", typeof(CustomCommands));
        public static readonly RoutedUICommand EnterRoom = new RoutedUICommand("EnterRoom", "EnterRoom", typeof(CustomCommands));
        public static readonly RoutedUICommand ToggleFullscreen = new RoutedUICommand("ToggleFullscreen", "ToggleFullscreen", typeof(CustomCommands));

        /// <summary>
        /// The chat and note commands follow the same begin-edit, update, delete and export
        /// pattern, with ClearAllChats only on the chat side.
        /// </summary>
        public static readonly RoutedUICommand BeginEditChatMessage = new RoutedUICommand("EditChatMessage", "EditChatMessage", typeof(CustomCommands));
        public static readonly RoutedUICommand UpdateChatMessage = new RoutedUICommand("UpdateChatMessage", "UpdateChatMessage", typeof(CustomCommands));
        public static readonly RoutedUICommand DeleteChatMessage = new RoutedUICommand("DeleteChatMessage", "DeleteChatMessage", typeof(CustomCommands));
        public static readonly RoutedUICommand ClearAllChats = new RoutedUICommand("ClearAllChats", "ClearAllChats", typeof(CustomCommands));
        public static readonly RoutedUICommand ExportChats = new RoutedUICommand("ExportChats", "ExportChats", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToUIElem = new RoutedUICommand("GoToUIElem", "GoToUIElem", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToAuthError = new RoutedUICommand("GoToAuthError", "GoToAuthError", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToRecordings = new RoutedUICommand("GoToRecordings", "GoToRecordings", typeof(CustomCommands));

        public static readonly RoutedUICommand BeginEditNoteEntry = new RoutedUICommand("EditNoteEntry", "EditNoteEntry", typeof(CustomCommands));
        public static readonly RoutedUICommand UpdateNoteEntry = new RoutedUICommand("UpdateNoteEntry", "UpdateNoteEntry", typeof(CustomCommands));
        public static readonly RoutedUICommand DeleteNoteEntry = new RoutedUICommand("DeleteNoteEntry", "DeleteNoteEntry", typeof(CustomCommands));
        public static readonly RoutedUICommand ExportNotes = new RoutedUICommand("ExportNotes", "ExportNotes", typeof(CustomCommands));

        /// <summary>
        /// These two navigation commands are grouped apart from the ones above but are declared the
        /// same way.
        /// </summary>
        public static readonly RoutedUICommand GoToLiveRoomReconnect = new RoutedUICommand("GoToLiveRoomReconnect", "GoToLiveRoomReconnect", typeof(CustomCommands));
        public static readonly RoutedUICommand GoToLoginSection = new RoutedUICommand("GoToLoginSection", "GoToLoginSection", typeof(CustomCommands));

        /// <summary>
        /// This extension method first asks CanExecute with the same parameter and target. When
        /// that is false it returns quietly, so callers need not check availability themselves.
        /// </summary>
        public static void TryExecute(this RoutedUICommand command, object parameter, IInputElement target)
        {
            if (!command.CanExecute(parameter, target))
            {
                return;
            }

            command.Execute(parameter, target);
        }

        /// <summary>
        /// Parameter for GoToRoomMFACode, naming the room by its hash together with a
        /// Dashboard.RoomModes value.
        /// </summary>
        public class GoToRoomMFACodeArgs
        {
            /// <summary>
            /// Public mutable fields, filled in by the constructor.
            /// </summary>
            public string RoomHash;
            public Dashboard.RoomModes RoomMode;

            public GoToRoomMFACodeArgs(string roomHash, Dashboard.RoomModes roomMode)
            {
                RoomHash = roomHash;
                RoomMode = roomMode;
            }
        }

        /// <summary>
        /// Parameter for GoToAuthError, carrying a title string and a detail string.
        /// </summary>
        public class GoToAuthErrorArgs
        {
            public string Title;
            public string Detail;

            public GoToAuthErrorArgs(string title, string detail)
            {
                Title = title;
                Detail = detail;
            }
        }

        /// <summary>
        /// Parameter for GoToLiveRoomReconnect. Its settable properties and empty constructor suit
        /// object-initializer use, and Room stays null until it is set.
        /// </summary>
        public class LiveRoomReconnectionParams
        {
            public bool WasRoomReallocated { get; set; }
            public Dashboard.Room Room { get; set; }

            public LiveRoomReconnectionParams()
            {
            }
        }
    }
}
