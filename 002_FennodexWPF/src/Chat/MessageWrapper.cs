using static Fennodex.UI.NativeMethods.GraphQL;
using System;
using System.ComponentModel;

namespace Fennodex.WPF.Chat
{
    /// <summary>
    /// Tracks additional details about a ChatMessage which exists on the
    /// wrapper instead of on the generated struct
    /// </summary>
    public class MessageWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ChatMessage message;

        public MessageWrapper(ChatMessage message, string ownerProfileId)
        {
            // Assigned through the property so the field is set before CanEdit reads it.
            this.Message = message;
            // The comparison ignores case, and two null ids compare equal. CanEdit is computed
            // once here.
            this.CanEdit = String.Equals(ownerProfileId, this.message.profileId, StringComparison.OrdinalIgnoreCase);
        }

        public ChatMessage Message {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
                this.OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Determines whether or not the message is editable by the user interacting with the chat
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// Indicates if a message was ever edited
        /// </summary>
        public bool MessageWasEdited
        {
            get
            {
                // MinValue means the message was never updated. An equal timestamp means it was
                // created but not changed.
                return this.Message.updatedAt != DateTime.MinValue &&
                    this.Message.updatedAt != this.Message.createdAt;
            }
        }

        private void OnPropertyChanged(string name)
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null invocation.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
