/*
 * Holds the state for entering a room's MFA code: the room, recording arguments and room hash it
 * was created for, the typed code, an error message and a Processing flag. The setters for the
 * code and Processing raise change notifications. The error text is refreshed only through
 * ValidateCodeMFA.
 */
using System.Runtime.Remoting.Messaging;

namespace Fennodex.WPF.Login
{
    public class RoomMFACodeContext : Controls.BaseDataContext
    {
        public RoomMFACodeContext(Dashboard.Room room, CustomCommands.GoToRecordingsArgs recordingArgs, string roomHash)
        {
            this.CodeMFAError = string.Empty;
            this.Room = room;
            this.RecordingsArgs = recordingArgs;
            this.RoomHash = roomHash;

            this.Processing = false;
        }

        string codeMFA;
        bool processing;

        public bool Processing
        {
            get
            {
                return processing;
            }

            set
            {
                processing = value;
                this.OnPropertyChanged("Processing");
            }
        }

        public Dashboard.Room Room { get; set; }
        public CustomCommands.GoToRecordingsArgs RecordingsArgs { get; set; }
        public string RoomHash { get; set; }

        public bool ShowMFASetup
        {
            get
            {
                // True only when RoomHash is null; an empty string counts as present. No change
                // notice is raised for this property.
                return this.RoomHash == null;
            }
        }

        /// <summary>
        /// It has no notifying setter, so ValidateCodeMFA raises the CodeMFAError notice itself
        /// after each change.
        /// </summary>
        public string CodeMFAError { get; set; }

        public string CodeMFA
        {
            get
            {
                return codeMFA;
            }

            set
            {
                codeMFA = value;
                this.OnPropertyChanged("CodeMFA");
            }
        }

        public bool ValidateCodeMFA()
        {
            // Null and empty codes both fail; a code of only whitespace passes.
            if (string.IsNullOrEmpty(this.CodeMFA))
            {
                this.CodeMFAError = LoginResources.TwoFactorEmpty;
                this.OnPropertyChanged("CodeMFAError");
                return false;
            }

            this.CodeMFAError = string.Empty;
            this.OnPropertyChanged("CodeMFAError");
            return true;
        }
    }
}
