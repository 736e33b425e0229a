/*
 * Code-behind for the chat export toolbar. Clicking a file-type button records the format,
 * unchecks the toggle button and opens the export popup. Download then reads the optional start
 * and end dates, clears both pickers, and sends an ExportCondition through
 * CustomCommands.ExportChats. A separate handler closes the export error popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static Fennodex.UI.NativeMethods.GraphQL;

namespace Fennodex.WPF.Chat
{
    public partial class ChatToolbar : UserControl
    {
        ExportType exportType;

        public ChatToolbar()
        {
            InitializeComponent();
        }

        private void FileType_Click(object sender, RoutedEventArgs e)
        {
            var fileTypeButton = sender as Button;
            if(fileTypeButton != null)
            {
                // Tags other than "CSV" and "TextFile" leave exportType at its previous value, but
                // the popup still opens.
                if (fileTypeButton.Tag.Equals("CSV"))
                {
                    this.exportType = ExportType.CSV;
                }
                else if (fileTypeButton.Tag.Equals("TextFile"))
                {
                    this.exportType = ExportType.TextFile;
                }

                this.ToggleExportPopupButton.IsChecked = false;
                this.ExportPopup.IsOpen = true;
            } 
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            long? exportStartTime = null;
            var exportStartTimeDatePicker = this.FindName("ExportStartTime") as DatePicker;
            if(exportStartTimeDatePicker != null && exportStartTimeDatePicker.SelectedDate != null)
            {
                // The picked date is turned into a string and parsed back as a DateTimeOffset,
                // which yields Unix seconds at the start of that day.
                exportStartTime = DateTimeOffset.Parse(exportStartTimeDatePicker.SelectedDate.ToString()).ToUnixTimeSeconds();
            }
            exportStartTimeDatePicker.SelectedDate = null;

            long? exportEndTime = null;
            var exportEndTimeDatePicker = this.FindName("ExportEndTime") as DatePicker;
            if(exportEndTimeDatePicker != null && exportEndTimeDatePicker.SelectedDate != null)
            {
                DateTimeOffset exportEndTimeDateTimeOffset = DateTimeOffset.Parse(exportEndTimeDatePicker.SelectedDate.ToString());
                // Extends the end to 23:59 on the chosen day, so that day's messages fall inside
                // the range, for example 00:00 becomes 23:59:00.
                exportEndTimeDateTimeOffset = exportEndTimeDateTimeOffset.AddHours(23);
                exportEndTimeDateTimeOffset = exportEndTimeDateTimeOffset.AddMinutes(59);
                exportEndTime = exportEndTimeDateTimeOffset.ToUnixTimeSeconds();
            }
            exportEndTimeDatePicker.SelectedDate = null;
            
            // A missing start becomes 0, the Unix epoch. A missing end becomes the current UTC
            // time.
            ExportCondition exportCondition = new ExportCondition(
                exportType,
                exportStartTime != null ? (long)exportStartTime : 0,
                exportEndTime != null ? (long)exportEndTime : DateTimeOffset.UtcNow.ToUnixTimeSeconds());

            CustomCommands.TryExecute(CustomCommands.ExportChats, exportCondition);
        }

        private void CloseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            this.ExportErrorPopup.IsOpen = false;
        }
    }
}
