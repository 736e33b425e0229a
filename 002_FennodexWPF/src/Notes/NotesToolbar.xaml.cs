/*
 * Gathers export options for notes. A file-type button records the chosen ExportType and opens the
 * date-range popup. Download turns the picked dates into a Unix-seconds range, clears both
 * pickers, and raises the ExportNotes command with an ExportCondition, which NotesPane handles.
 */
using static Fennodex.UI.NativeMethods.GraphQL;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fennodex.WPF.Notes
{
    /// <summary>
    /// Interaction logic for NotesToolbar.xaml
    /// </summary>
    public partial class NotesToolbar : UserControl
    {
        /// <summary>
        /// Holds the file type chosen by FileType_Click until Download_Click reads it; before any
        /// type button is clicked it is default(ExportType).
        /// </summary>
        ExportType exportType;

        public NotesToolbar()
        {
            InitializeComponent();
        }

        private void FileType_Click(object sender, RoutedEventArgs e)
        {
            Button source = sender as Button;

            if (source != null)
            {
                // Tags other than "CSV" and "TextFile" keep the earlier type but still open the
                // popup.
                if (source.Tag.Equals("CSV"))
                {
                    exportType = ExportType.CSV;
                }
                else if (source.Tag.Equals("TextFile"))
                {
                    exportType = ExportType.TextFile;
                }

                ToggleExportPopupButton.IsChecked = false;
                ExportPopup.IsOpen = true;
            }
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            DateTimeOffset? startDate = null;
            DatePicker startPicker = this.FindName("ExportStartTime") as DatePicker;
            if (startPicker != null && startPicker.SelectedDate != null)
            {
                startDate = DateTimeOffset.Parse(startPicker.SelectedDate.ToString());
            }
            startPicker.SelectedDate = null;

            DateTimeOffset? endDate = null;
            DatePicker endPicker = this.FindName("ExportEndTime") as DatePicker;
            if (endPicker != null && endPicker.SelectedDate != null)
            {
                // Pushes the end date to 23:59 of the chosen day, so notes from that whole day
                // fall inside the range.
                endDate = DateTimeOffset.Parse(endPicker.SelectedDate.ToString()).AddHours(23).AddMinutes(59);
            }
            endPicker.SelectedDate = null;

            // A missing start date becomes 0, the Unix epoch, and a missing end date becomes the
            // current UTC time, so leaving both blank exports everything up to now.
            var condition = new ExportCondition(exportType, startDate != null ? startDate.Value.ToUnixTimeSeconds() : 0, endDate != null ? endDate.Value.ToUnixTimeSeconds() : DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            CustomCommands.TryExecute(CustomCommands.ExportNotes, condition, null);
        }

        private void CloseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            this.ExportErrorPopup.IsOpen = false;
        }
    }
}
