/*
 * Code-behind for the pane that shows a ChatContext taken from its DataContext. On load it
 * initializes the context, unless the room is StreamOnly, and scrolls to the bottom whenever a
 * message is added; an empty text box shows a gray placeholder. Command handlers send edit, store,
 * delete, clear-all and export actions to the context, with confirmation popups and RESTApi
 * permission checks. Export fetches the file content on its own thread and returns to the
 * dispatcher to show a save dialog.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.GraphQL;
using Fennodex.WPF.Controls;
using Fennodex.WPF.Dashboard;
using Fennodex.WPF.Modals;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Fennodex.WPF.Chat
{
    /// <summary>
    /// Interaction logic for ChatPane.xaml
    /// </summary>
    public partial class ChatPane : UserControl
    {
        /// <summary>
        /// GotFocus clears the box only when its text equals this exact string, so changing it
        /// changes both what is shown and what gets removed.
        /// </summary>
        private const string MessagePlaceholder = "Write a chat message here. Press Enter to submit.";

        private Brush grayBrush;

        public ChatPane()
        {
            InitializeComponent();
            // Gray used for placeholder text; the as cast gives null if the resource is not a
            // Brush.
            grayBrush = FindResource("FennodexMidGray") as Brush;
        }

        /// <summary>
        /// A typed view of DataContext, which is null when the DataContext holds any other type.
        /// </summary>
        public ChatContext ChatContext
        {
            get => DataContext as ChatContext;
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// The placeholder is set first. StreamOnly rooms skip Initialize, so their context keeps
        /// no RoomChat and no message list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ResetTextbox(MessageEntry);
            if (ChatContext != null)
            {
                if (ChatContext.RoomMode != RoomModes.StreamOnly)
                {
                    ChatContext.Initialize();
                    MessageScrollViewer.ScrollToEnd();
                    ChatContext.NewMessageCreated += onNewMessageCreated;
                }
            }
            else
            {
                Logger.Error("The Chat pane requires a chat context to be available.");
            }
        }

        private void onNewMessageCreated(object _s, EventArgs _e)
        {
            MessageScrollViewer.ScrollToEnd();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            // Enter submits through the UpdateChatMessage command; if either Shift key is held at
            // key-up, nothing is sent.
            if (e.Key == Key.Return)
            {
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    CustomCommands.TryExecute(CustomCommands.UpdateChatMessage, null);
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Only the exact placeholder is cleared, so text the user typed survives a focus
            // change.
            if (textBox.Text == MessagePlaceholder)
            {
                textBox.Foreground = Brushes.White;
                textBox.Text = string.Empty;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ResetTextbox(sender as TextBox);
        }

        private void ResetTextbox(TextBox textBox)
        {
            // Whitespace-only text counts as empty and is replaced by the placeholder.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Foreground = grayBrush;
                textBox.Text = MessagePlaceholder;
            }
        }

        private void LoadMore_Click(object sender, RoutedEventArgs e)
        {
            ChatContext.LoadPage();
        }

        private void BeginEditChatMessage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void BeginEditChatMessage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a ChatMessage, or the cast throws. Text is set before id;
            // IsEditingMessage becomes true only after both are set.
            var message = (ChatMessage)e.Parameter;
            ChatContext.ActiveMessageText = message.content;
            ChatContext.ActiveMessageId = message.id;
            MessageEntry.Foreground = Brushes.White;
            MessageEntry.Focus();
            // Moves the caret to the end of the text with no selection.
            MessageEntry.SelectionStart = MessageEntry.Text.Length;
            MessageEntry.SelectionLength = 0;
        }

        private void EditMessage_Confirm(object sender, RoutedEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.UpdateChatMessage, null);
        }

        /// <summary>
        /// Clearing both values makes the next store create a new message, and the placeholder
        /// comes back.
        /// </summary>
        private void EditMessage_Cancel(object sender, RoutedEventArgs e)
        {
            ChatContext.ActiveMessageText = string.Empty;
            ChatContext.ActiveMessageId = string.Empty;
            ResetTextbox(MessageEntry);
        }

        private void UpdateChatMessage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void UpdateChatMessage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ChatContext.StoreMessage();
        }

        private void DeleteChatMessage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a ChatMessage parameter with an id can be deleted; WPF may ask with a null
            // parameter before the binding resolves.
            e.CanExecute = e.Parameter is ChatMessage message && !string.IsNullOrWhiteSpace(message.id);
        }

        private void DeleteChatMessage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The delete runs only if the popup raises Confirmed; the handler keeps e.Parameter to
            // read the id later.
            var popup = Confirmation.ShowPopup("Delete this message?");
            popup.Confirmed += (_s, _e) =>
            {
                ChatContext.DeleteMessage(((ChatMessage)e.Parameter).id);
            };
        }

        private void ClearAllChats_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the user has the RoomChatDelete permission for this room.
            e.CanExecute = RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomChatDelete, ChatContext.RoomId);
        }

        /// <summary>
        /// Raises ClearAllChats on this pane, so the permission is checked only when clicked.
        /// </summary>
        private void ClearAllChats_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.ClearAllChats, null, this);
        }

        private void ClearAllChats_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ShowPopup returns whether the user confirmed, and the chat is cleared only then.
            var deleteConfirmed = DeleteAllConfirmation.ShowPopup(ChatContext.RoomName);
            if (deleteConfirmed)
            {
                ChatContext.ClearAllMessages();
            }
        }

        private void ExportChats_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var condition = e.Parameter as ExportCondition;
            // Needs an ExportCondition parameter and the RoomChatDownload permission for this
            // room.
            e.CanExecute = condition != null && RESTApi.HasPermissionForRoom(RESTApi.Permission.RoomChatDownload, ChatContext.RoomId);
        }

        private void ExportChats_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var condition = e.Parameter as ExportCondition;
            // RoomHash is read on the UI thread before the worker thread starts.
            var roomHash = ChatContext.RoomHash;
            var thread = new Thread(() =>
            {
                try
                {
                    string content = GraphQL.CStringToString(GraphQL.GraphQLClient_ExportChatMessages(roomHash, condition.FileType, condition.StartTime, true, condition.EndTime, true), true);
                    string fileExt = "";
                    string filter = "";

                    // File types other than CSV and TextFile leave the extension and filter empty.
                    switch (condition.FileType)
                    {
                        case ExportType.CSV:
                            fileExt = "csv";
                            filter = "CSV Files|*.csv";
                            break;
                        case ExportType.TextFile:
                            fileExt = "txt";
                            filter = "Text Files|*.txt";
                            break;
                    }
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Empty content shows the export error flag instead of a save dialog.
                        if (content.Equals(string.Empty))
                        {
                            ChatContext.ShowExportChatsError = true;
                        }
                        else
                        {
                            SaveFileDialog saveDialog = new SaveFileDialog();
                            // For example, a CSV export at Unix time 1000 suggests
                            // "CSV-chatDownload-1000.csv".
                            saveDialog.FileName = string.Format("{0}-chatDownload-{1}.{2}", condition.FileType.ToString(), DateTimeOffset.Now.ToUnixTimeSeconds(), fileExt);
                            saveDialog.Filter = filter;

                            var result = saveDialog.ShowDialog();
                            // ShowDialog returns a nullable bool, and the file is written only
                            // when it is true.
                            if (result == true)
                            {
                                File.WriteAllText(saveDialog.FileName, content);
                            }
                        }

                    }));

                }
                catch (Exception)
                {
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Passes seek requests from message items on to outer listeners, keeping the original
        /// sender.
        /// </summary>
        public event EventHandler<SeekRecordingEventArgs> OnSeekRecording;
        private void Message_OnSeekRecording(object sender, SeekRecordingEventArgs e)
        {
            OnSeekRecording?.Invoke(sender, e);
        }
    }
}
