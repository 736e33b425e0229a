using static Fennodex.UI.NativeMethods.GraphQL;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Notes
{
    /// <summary>
    /// Interaction logic for Note.xaml
    /// </summary>
    public partial class Note : UserControl
    {
        public Note()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Injects the selected note text into the textbox for editing
        /// </summary>
        private void Edit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The DataContext must be a NotesWrapper, or this cast throws.
            NotesWrapper noteWrapper = (NotesWrapper)this.DataContext;
            NoteEntry noteEntry = noteWrapper.Note;
            // Raised as a routed command so the enclosing pane's command bindings handle it.
            CustomCommands.TryExecute(CustomCommands.BeginEditNoteEntry, noteEntry, null);
            // Unchecking the toggle closes the menu popup through its two-way IsOpen binding.
            MenuToggle.IsChecked = false;
        }

        /// <summary>
        /// Executes note deletion
        /// </summary>
        private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NotesWrapper noteWrapper = (NotesWrapper)this.DataContext;
            NoteEntry noteEntry = noteWrapper.Note;
            CustomCommands.TryExecute(CustomCommands.DeleteNoteEntry, noteEntry, null);
            MenuToggle.IsChecked = false;
        }

        /// <summary>
        /// Determines how/when the edit popup should close when not closed by a button interaction
        /// </summary>
        private void EditPopup_Opened(object sender, EventArgs e)
        {
            // While the menu is open, releasing a left click anywhere on the main window closes
            // it.
            Application.Current.MainWindow.MouseLeftButtonUp += MainWindow_MouseLeftButtonUp;
        }
        private void MainWindow_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MenuToggle.IsChecked = false;
        }
        private void EditPopup_Closed(object sender, EventArgs e)
        {
            // Pairs with the subscription in Opened, so each open adds one handler and each close
            // removes it.
            Application.Current.MainWindow.MouseLeftButtonUp -= MainWindow_MouseLeftButtonUp;
        }
    }
}
