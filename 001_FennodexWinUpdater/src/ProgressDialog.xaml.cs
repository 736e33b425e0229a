/*
 * Downloads the installer for App.UpdatedVersion to App.InstallerPath as soon as the dialog loads,
 * and mirrors the download progress in the progBar progress bar. On success it closes with
 * DialogResult true. On error it shows the message and closes without a result, so the caller's
 * ShowDialog returns false. Closing the window cancels the pending download.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WinUpdater
{
  /// <summary>
  /// Interaction logic for ProgressDialog.xaml
  /// </summary>
  public partial class ProgressDialog : Window
  {
    private ProgressBar progressBar = null;
    private WebClient webClient;

    public ProgressDialog()
    {
      InitializeComponent();     
    }
        
    #region Download progress monitoring
    void WC_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
      // ProgressPercentage runs from 0 to 100, the progress bar's default range.
      progressBar.Value = e.ProgressPercentage;
    }

    void WC_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // Cancellation comes from Window_Closing, when the window is already closing, so nothing
      // more is done.
      if (e.Cancelled)
      {
      }
      else if (e.Error != null)
      {
        MessageBox.Show($"An error occurred during download: {e.Error.Message}");
        Close();        
      }
      else
      {
        // Setting DialogResult to true is what makes the caller's ShowDialog return true.
        DialogResult = true;
        Close();
      }
    }
    #endregion Download progress monitoring

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      progressBar = this.FindName("progBar") as ProgressBar;      
      using (WebClient wc = webClient = new WebClient())
      {
        wc.DownloadProgressChanged += WC_DownloadProgressChanged;
        wc.DownloadFileCompleted += WC_DownloadFileCompleted;
        // The address is the update root joined with a version-specific installer file name.
        string installerUrl = $"{UpdateServiceProxy.UpdateRoot}/{UpdateServiceProxy.InstallerFilename(App.UpdatedVersion)}";
        wc.DownloadFileAsync(new Uri(installerUrl),
          App.InstallerPath);
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Closing the window for any reason cancels an in-progress download, which raises the
      // completed event with Cancelled set.
      webClient.CancelAsync();
    }
  }
}
