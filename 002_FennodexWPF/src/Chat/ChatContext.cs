/*
 * Holds the bindable chat state of one room for WPF: it creates a RoomChat for the room, loads the
 * newest page of messages, subscribes to remote changes and keeps an ObservableCollection of
 * MessageWrapper in step with them. Create, update, delete, clear and older-page requests run on a
 * worker thread through ExecuteAsyncWithUIResult, and their results are applied on the dispatcher
 * thread. Initialize must run before StoreMessage, DeleteMessage or ClearAllMessages, because chat
 * and messages stay null until then; LoadPage just returns early. Edit state lives in
 * ActiveMessageId and ActiveMessageText, and an empty id makes the next store create a new
 * message.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.GraphQL;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Modals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Fennodex.WPF.Chat
{
    public class ChatContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with null sender and args by every OnMessageCreated call, for local sends and
        /// remote New messages alike.
        /// </summary>
        public event EventHandler NewMessageCreated;
        /// <summary>
        /// Raised only for New messages that arrive through the RoomChat subscription, after the
        /// message has been added.
        /// </summary>
        public event EventHandler NewMessageReceived;

        /// <summary>
        /// Page size handed to RoomChat, used for the first load and for each older page.
        /// </summary>
        private const int DefaultMessageCount = 10;

        private RoomChat chat;
        private Dispatcher dispatcher;
        private string profileId;
        private string activeMessageText;
        private string activeMessageId;
        private string roomId;
        private string roomHash;
        private string roomOwnerId;
        RoomModes roomMode;
        private bool showInputSpinner;
        private bool showContentSpinner;
        /// <summary>
        /// The dispatcher is the thread that all results and remote events are applied on. The base
        /// export flag is false for StreamOnly rooms and otherwise comes from the room's
        /// AllowRoomChatDl feature.
        /// </summary>
        public ChatContext(Dispatcher dispatcher, Room room)
        {
            this.dispatcher = dispatcher;
            roomId = room.Id;
            RoomName = room.Name;
            roomHash = room.Hash;
            roomOwnerId = room.OwnerId;
            roomMode = room.Mode;
            canExport = roomMode != RoomModes.StreamOnly ? room.Features.HasFeature(RESTApi.Feature.AllowRoomChatDl) : false;
        }

        ~ChatContext()
        {
        }

        public ObservableCollection<MessageWrapper> Messages { 
            get => messages;
            set
            {
                messages = value;
                OnPropertyChanged("Messages");
            }
        }

        private void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Export needs the room feature, at least one message and the current profile being
            // the owner. For example, an owner in a room with the feature and no messages gets
            // false, and true as soon as the first message is added.
            CanExport = canExport && messages.Count > 0 && ProfileId == RoomOwnerId;
            // CanExport has a private auto-setter that raises nothing, so the change is announced
            // here by hand.
            OnPropertyChanged("CanExport");
        }
        private ObservableCollection<MessageWrapper> messages;

        public bool CanExport { get; private set; }

        private bool canExport;

        public bool ShowExportChatsError
        {
            get => showExportChatsError;
            set
            {
                showExportChatsError = value;
                OnPropertyChanged("ShowExportChatsError");
            }
        }
        private bool showExportChatsError;

        public string RoomName
        {
            get; set;
        }

        public string RoomHash { get => roomHash; }

        public string RoomId { get => roomId; }

        public string ProfileId
        {
            get => profileId;
            set
            {
                profileId = value;
                OnPropertyChanged("ProfileId");
            }
        }

        public string RoomOwnerId
        {
            get => roomOwnerId;
            set
            {
                roomOwnerId = value;
                OnPropertyChanged("RoomOwnerId");
            }
        }

        public RoomModes RoomMode
        {
            get => roomMode;
            set
            {
                roomMode = value;
                OnPropertyChanged("RoomMode");
            }
        }

        public string ActiveMessageText { 
            get => activeMessageText;
            set
            {
                activeMessageText = value;
                OnPropertyChanged("ActiveMessageText");
                OnPropertyChanged("IsEditingMessage");
            }
        }

        public string ActiveMessageId
        {
            get => activeMessageId;
            set
            {
                activeMessageId = value;
                OnPropertyChanged("ActiveMessageId");
                OnPropertyChanged("IsEditingMessage");
            }
        }

        /// <summary>
        /// Both ActiveMessageText and ActiveMessageId raise this name from their setters, because
        /// it depends on both and has no setter of its own.
        /// </summary>
        public bool IsEditingMessage => !string.IsNullOrEmpty(ActiveMessageId) && !string.IsNullOrEmpty(ActiveMessageText);

        /// <summary>
        /// Computed on each read from the RoomChat, so the code raises its change after every page
        /// load and clear.
        /// </summary>
        public bool OlderMessagesAvailable => chat != null ? chat.HasNext() : false;

        public bool ShowInputSpinner
        {
            get => showInputSpinner;
            set
            {
                showInputSpinner = value;
                OnPropertyChanged("ShowInputSpinner");
            }
        }

        public bool ShowContentSpinner
        {
            get => showContentSpinner;
            set
            {
                showContentSpinner = value;
                OnPropertyChanged("ShowContentSpinner");
            }
        }
        /// <summary>
        /// Static, so it is shared by every ChatContext; MinValue means no recording, and
        /// StoreMessage then sends a session time of zero.
        /// </summary>
        public static DateTime RecordingStartedTime = DateTime.MinValue;

        /// <summary>
        /// The order matters: profileId must be set before LoadMessages, since each wrapper
        /// compares against it. The handler is attached after Messages is assigned and then called
        /// once with null args to compute the first CanExport. Subscribe comes last, so remote
        /// events only arrive once the collection exists.
        /// </summary>
        public void Initialize()
        {
            chat = new RoomChat(roomHash, roomId, DefaultMessageCount);
            profileId = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetProfileId(), true);
            Messages = new ObservableCollection<MessageWrapper>(LoadMessages());
            messages.CollectionChanged += Messages_CollectionChanged;
            Messages_CollectionChanged(null, null);
            OnPropertyChanged("OlderMessagesAvailable");
            chat.Subscribe(OnMessage);
        }

        /// <summary>
        /// Does nothing before Initialize or when there are no older pages; the spinner is cleared
        /// by OnChatLoaded or by the failure path.
        /// </summary>
        public void LoadPage()
        {
            if (chat == null || !chat.HasNext())
            {
                return;
            }

            ShowContentSpinner = true;

            ExecuteAsyncWithUIResult(
                call: () => chat.LoadPage(),
                onSuccess: OnChatLoaded,
                onFailure: ex =>
                {
                    Logger.Error("Error loading chat messages: {0}", ex);
                }
            );
        }

        /// <summary>
        /// Runs call on the thread pool and posts onSuccess to the dispatcher with the result. On
        /// an exception both spinners are cleared on the dispatcher, but onFailure itself runs on
        /// the worker thread, so the handlers passed in here only log.
        /// </summary>
        private void ExecuteAsyncWithUIResult<T>(Func<T> call, Action<T> onSuccess, Action<Exception> onFailure)
        {
            Task.Run(() =>
            {
                try
                {
                    T result = call.Invoke();
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        onSuccess.Invoke(result);
                    }));
                }
                catch (Exception ex)
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowInputSpinner = false;
                        ShowContentSpinner = false;
                    }));
                    onFailure(ex);
                }
            });
        }

        public void StoreMessage()
        {
            // Blank or whitespace text is never sent, and the spinner is not shown.
            if (string.IsNullOrWhiteSpace(ActiveMessageText))
            {
                return;
            }

            ShowInputSpinner = true;
            int sessionTime = 0;
            if (RecordingStartedTime != DateTime.MinValue)
            {
                // Whole seconds since recording began, truncated: a recording started 90.7 seconds
                // ago gives 90.
                TimeSpan recordTime = DateTime.Now - RecordingStartedTime;
                sessionTime = (int)recordTime.TotalSeconds;
            }
            // An empty ActiveMessageId means a new message; otherwise the text replaces the
            // message with that id. The lambdas read the properties when they run on the worker
            // thread.
            if (string.IsNullOrWhiteSpace(ActiveMessageId))
            {
                ExecuteAsyncWithUIResult(
                    call: () => chat.NewMessage(ActiveMessageText, sessionTime),
                    onSuccess: OnMessageCreated,
                    onFailure: ex =>
                    {
                        Logger.Error("Error creating chat message: {0}", ex);
                    }
                );
            }
            else
            {
                ExecuteAsyncWithUIResult(
                    call: () => chat.UpdateMessage(ActiveMessageId, ActiveMessageText),
                    onSuccess: OnMessageUpdated,
                    onFailure: ex =>
                    {
                        Logger.Error("Error updating chat message: {0}", ex);
                    }
                );
            }
        }

        public void DeleteMessage(string id)
        {
            // Null, empty and whitespace ids all throw before any spinner is shown.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            ShowContentSpinner = true;

            ExecuteAsyncWithUIResult(
                call: () => chat.DeleteMessage(id),
                onSuccess: OnMessageDeleted,
                onFailure: ex =>
                {
                    Logger.Error("Error deleting chat message: {0}", ex);
                }
            );
        }

        public void ClearAllMessages()
        {
            ShowContentSpinner = true;
            // ClearChat returns a bool. OnMessagesCleared handles both outcomes, and the info
            // popup appears only on success.
            ExecuteAsyncWithUIResult(
                call: chat.ClearChat,
                onSuccess: success =>
                {
                    OnMessagesCleared(success);
                    if (success)
                    {
                        Modals.Info.ShowPopup("Clear chats", "Success!", "You have successfully cleared the chat for room " + RoomName);
                    }
                },
                onFailure: ex =>
            {
                    Logger.Error("Error clearing chat messages: {0}", ex);
                }
            );
        }

        private IEnumerable<MessageWrapper> LoadMessages()
        {
            // The first page is sorted by createdAt ascending, so the oldest message sits at the
            // top of the list.
            return
                from msg in chat.LoadPage().OrderBy(m => m.createdAt)
                select (new MessageWrapper(msg, profileId));
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Appends at the end. The edit box is cleared only when the message's author is the
        /// current profile, so messages from others leave a draft alone.
        /// </summary>
        private void OnMessageCreated(ChatMessage message)
        {
            messages.Add(new MessageWrapper(message, profileId));
            if (message.profileId == profileId)
            {
                ActiveMessageId = string.Empty;
                ActiveMessageText = string.Empty;
            }

            ShowInputSpinner = false;
            if (NewMessageCreated != null)
                NewMessageCreated(null, null);
        }

        private void OnMessageUpdated(ChatMessage message)
        {
            // Replaces the wrapper in place so the message keeps its position; an unknown id
            // leaves the list unchanged.
            for (int i = 0; i < messages.Count; i++)
            {
                if (messages[i].Message.id == message.id)
                {
                    messages[i] = new MessageWrapper(message, profileId);
                    break;
                }
            }

            if (message.profileId == profileId)
            {
                ActiveMessageId = string.Empty;
                ActiveMessageText = string.Empty;
            }

            ShowInputSpinner = false;
        }

        private void OnMessageDeleted(ChatMessage message)
        {
            // Removes by id; when no wrapper matches, found is null and nothing is removed, but
            // the spinner is still cleared.
            var found = messages?.FirstOrDefault(m => m.Message.id == message.id);
            if (!string.IsNullOrWhiteSpace(found?.Message.id))
            {
                messages.Remove(found);
            }

            ShowContentSpinner = false;
        }

        private void OnMessagesCleared(bool success)
        {
            // On failure the list and OlderMessagesAvailable stay as they were, and only the
            // spinner is reset.
            if (!success)
            {
                Logger.Error("Failed to clear chat.");
                ShowContentSpinner = false;
                return;
            }

            messages.Clear();
            OnPropertyChanged("OlderMessagesAvailable");
            ShowContentSpinner = false;
        }

        /// <summary>
        /// Subscription callback that may arrive on any thread; off the dispatcher it reposts
        /// itself there and returns, so the collection is only changed on the UI thread.
        /// </summary>
        private void OnMessage(ChatMessage? message, RoomChat.MessageType type)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnMessage(message, type)));
                return;
            }

            switch (type)
            {
                case RoomChat.MessageType.New:
                {
                    if (message != null)
                    {
                        OnMessageCreated(message.Value);
                        if (NewMessageReceived != null)
                            NewMessageReceived(null, null);
                    }

                    break;
                }
                case RoomChat.MessageType.Updated:
                {
                    if (message != null)
                    {
                        // An Updated message whose deletedAt differs from the default counts as a
                        // deletion and is removed rather than replaced.
                        if (message is null || message.Value.deletedAt != default)
                        {
                            OnMessageDeleted(message.Value);
                        }
                        else
                        {
                            OnMessageUpdated(message.Value);
                        }
                    }

                    break;
                }
                case RoomChat.MessageType.Cleared:
                {
                    // A remote clear is treated as a successful clear.
                    OnMessagesCleared(true);
                    break;
                }
                default:
                {
                    Logger.Warn("Unknown chat message type received from remote endpoint.");
                    break;
                }
            }
        }

        /// <summary>
        /// The parameter hides the messages field, so the collection is reached through the
        /// Messages property. Each message is inserted at index 0: a page [a, b, c] ends up as c,
        /// b, a above the existing messages.
        /// </summary>
        private void OnChatLoaded(ChatMessage[] messages)
        {
            foreach (var message in messages)
            {
                Messages.Insert(0, new MessageWrapper(message, profileId));
            }

            OnPropertyChanged("OlderMessagesAvailable");
            ShowContentSpinner = false;
        }
    }
}
