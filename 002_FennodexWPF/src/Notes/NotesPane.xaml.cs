/*
 * Hosts the notes list and the entry textbox for the NotesContext held in DataContext. On load it
 * initializes that context, scrolls to the newest note and keeps scrolling there whenever
 * NewNoteCreated fires. Enter submits through the UpdateNoteEntry command, while edit, cancel and
 * delete move the selected note's text and id into or out of the context's ActiveNoteText and
 * ActiveNoteId. Export calls the native GraphQL export on a worker thread, then returns to the
 * dispatcher to show an error flag or a save dialog.
 */
using Fennodex.UI.NativeMethods;
using static Fennodex.UI.NativeMethods.GraphQL;
using Fennodex.WPF.Controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Fennodex.WPF.Notes
{
    /// <summary>
    /// Interaction logic for NotesPane.xaml
    /// </summary>
    public partial class NotesPane : UserControl
    {
        /// <summary>
        /// Text equal to this exact string is treated as the placeholder; TextBox_GotFocus compares
        /// against it to decide whether to clear the box.
        /// </summary>
        private const string NotePlaceholder = "Write a note here. Press Enter to submit.";
        /// <summary>
        /// Looked up once in the constructor and applied by ResetTextbox whenever the placeholder
        /// is shown.
        /// </summary>
        private Brush grayBrush;

        public NotesPane()
        {
            InitializeComponent();
            this.grayBrush = this.FindResource("FennodexMidGray") as Brush;
        }

        /// <summary>
        /// Returns null when DataContext is anything other than a NotesContext; UserControl_Loaded
        /// checks for that case and logs it.
        /// </summary>
        public NotesContext NotesContext
        {
            get { return this.DataContext as NotesContext; }
            set { this.DataContext = value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the context check, so the placeholder appears even when no context is
            // available.
            ResetTextbox(this.NoteEntry);
            if (this.NotesContext != null)
            {
                this.NotesContext.Initialize();
                this.NotesScrollViewer.ScrollToEnd();
                this.NotesContext.NewNoteCreated += this.onNewNoteCreated;
            }
            else
            {
                Logger.Error("The notes pane requires a notes context to be available.");
            }
        }

        private void onNewNoteCreated(object _s, EventArgs _e)
        {
            this.NotesScrollViewer.ScrollToEnd();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Shift+Return appends a CRLF line break to ActiveNoteText on the context; plain
            // Return submits the note instead.
            if (e.Key.Equals(Key.Return))
            {
                bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                if (isShiftDown)
                {
                    this.NotesContext.ActiveNoteText += "\r\n";
                }
                else
                {
                    // The parameter is null because UpdateNoteEntry_Executed ignores it and
                    // StoreNote works from the context's active note state.
                    CustomCommands.TryExecute(CustomCommands.UpdateNoteEntry, null, null);
                }
            }
        }

        /// <summary>
        /// Clears the gray placeholder text for the entry textbox
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only the exact placeholder string is cleared, so text the user has typed survives
            // focus changes.
            if (textBox.Text.Equals(NotePlaceholder))
            {
                textBox.Foreground = Brushes.White;
                textBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sets the gray placeholder text for the entry textbox
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ResetTextbox(sender as TextBox);
        }

        /// <summary>
        /// Optionally sets the gray placeholder text for the entry textbox
        /// </summary>
        private void ResetTextbox(TextBox textBox)
        {
            // Whitespace-only text counts as empty and is replaced by the gray placeholder.
            if (String.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Foreground = this.grayBrush;
                textBox.Text = NotePlaceholder;
            }
        }

        /// <summary>
        /// Fetches additional notes for pagination
        /// </summary>
        private void LoadMore_Click(object sender, RoutedEventArgs e)
        {
            this.NotesContext.LoadPage();
        }

        #region Edit & Delete notes

        /// <summary>
        /// Injects the selected note text into the textbox for editing
        /// </summary>
        private void BeginEditNoteEntry_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void BeginEditNoteEntry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is the NoteEntry that Note.Edit_Click sends. Its id is kept on the
            // context next to its text, and EditNote_Cancel clears both back to empty.
            NoteEntry noteEntry = (NoteEntry)e.Parameter;
            this.NotesContext.ActiveNoteText = noteEntry.content;
            this.NotesContext.ActiveNoteId = noteEntry.id;
            // The box may still carry the gray placeholder brush, so it is switched to white
            // explicitly.
            this.NoteEntry.Foreground = Brushes.White;
            this.NoteEntry.Focus();
            // Moves the caret to the end of the loaded text once the box has focus.
            this.NoteEntry.SelectionStart = this.NoteEntry.Text.Length;
            this.NoteEntry.SelectionLength = 0;
        }

        /// <summary>
        /// Updates an edited note
        /// </summary>
        private void EditNote_Confirm(object sender, RoutedEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.UpdateNoteEntry, null, null);
        }

        /// <summary>
        /// Cancels note text editing
        /// </summary>
        private void EditNote_Cancel(object sender, RoutedEventArgs e)
        {
            // Clears both the text and the id; ResetTextbox then shows the placeholder if the box
            // is left blank.
            this.NotesContext.ActiveNoteText = string.Empty;
            this.NotesContext.ActiveNoteId = string.Empty;
            ResetTextbox(this.NoteEntry);
        }

        /// <summary>
        /// Performs an update or add of note data
        /// </summary>
        private void UpdateNoteEntry_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void UpdateNoteEntry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.NotesContext.StoreNote();
        }

        /// <summary>
        /// Executes note deletion
        /// </summary>
        private void DeleteNoteEntry_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Entries without an id cannot be deleted, and a null parameter (the binding not yet
            // resolved) deletes nothing.
            e.CanExecute = e.Parameter is NoteEntry noteEntry && !String.IsNullOrWhiteSpace(noteEntry.id);
        }
        private void DeleteNoteEntry_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String message = "Delete this note?";
            // Nothing is deleted here; the deletion only happens in the Confirmed handler, so
            // cancelling the popup leaves the note untouched.
            var confirmation = Confirmation.ShowPopup(message, "OK", "Cancel");
            confirmation.Confirmed += delegate (object _s, EventArgs _e) {
                // e.Parameter is captured and read only on confirmation;
                // DeleteNoteEntry_CanExecute has already required it to be a NoteEntry with a
                // non-blank id.
                NoteEntry noteEntry = (NoteEntry)e.Parameter;
                this.NotesContext.DeleteNote(noteEntry.id);
            };            
        }
        #endregion

        /// <summary>
        /// Exports the notes for the condition chosen in the notes toolbar
        /// </summary>
        private void ExportNotes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ExportCondition condition = e.Parameter as ExportCondition;
            // Export is enabled only for the room owner, and only when an ExportCondition is
            // supplied, such as the one NotesToolbar.Download_Click builds.
            e.CanExecute = this.NotesContext.ProfileId == this.NotesContext.RoomOwnerId && condition != null;
        }
        private void ExportNotes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportCondition condition = e.Parameter as ExportCondition;
            // The room hash is read on the UI thread, because NotesContext comes from DataContext,
            // a dependency property that cannot be read from the worker thread.
            string roomHash = this.NotesContext.RoomHash;

            Thread t = new Thread(() => {
                try
                {
                    string content = GraphQL.CStringToString(GraphQL.GraphQLClient_ExportNoteMessages(roomHash, condition.FileType, condition.StartTime, true, condition.EndTime, true), true);
                    string fileExt = "";
                    string filter = "";

                    // Any other ExportType leaves both the file extension and the dialog filter
                    // empty.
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

                    // The save dialog and ShowExportNotesError must be used on the UI thread, so
                    // the result is marshalled back through the Dispatcher.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        // An empty export result raises the error flag instead of opening the save
                        // dialog.
                        if (content.Equals(String.Empty))
                        {
                            this.NotesContext.ShowExportNotesError = true;
                        }
                        else
                        {
                            SaveFileDialog saveFileDialog = new SaveFileDialog();
                            // Produces a name such as "CSV-noteDownload-<unix seconds>.csv", with
                            // the current time in seconds keeping each name distinct.
                            saveFileDialog.FileName = String.Format("{0}-noteDownload-{1}.{2}", condition.FileType.ToString(), DateTimeOffset.Now.ToUnixTimeSeconds(), fileExt);
                            saveFileDialog.Filter = filter;

                            // ShowDialog returns a bool?, and only an explicit true writes the
                            // file.
                            if (saveFileDialog.ShowDialog() == true)
                            {
                                System.IO.File.WriteAllText(saveFileDialog.FileName, content);
                            }
                        }
                    }));
                }
                catch (Exception)
                {
                }
                
            });
            // The thread is not joined, so the handler returns at once and the UI stays responsive
            // during the export.
            t.Start();
        }
    }
}
