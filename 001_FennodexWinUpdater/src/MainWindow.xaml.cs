/*
 * Shows the prompt for a new version, with the title, description and button text depending on
 * whether App.ForceUpdate marks the upgrade as required. When the window loads, it parses
 * App.ReleaseNotes as JSON into the Features and BugFixes lists. Update opens ProgressDialog
 * modally to download the installer. Only when that dialog reports success does it end running
 * Fennodex.WPF processes, start App.InstallerPath and close. Skip records App.UpdatedVersion
 * through App.StoreSkipVersion and closes, while Remind later only closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WinUpdater
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {

    public MainWindow()
    {
      InitializeComponent();            
    }
    public string Version => $"Fennodex {App.UpdatedVersion} updates for Windows";

    /// <summary>
    /// Elements bound to this are hidden when the upgrade is required and shown otherwise.
    /// </summary>
    public Visibility ForceUpdate => App.ForceUpdate ? Visibility.Collapsed : Visibility.Visible;

    public string UpdateTitle => App.ForceUpdate ? "Upgrade required" : "New version available";
    public string Description => App.ForceUpdate ?
      "We've added new features that require you to upgrade before continuing." :
      "We're always working to improve your experience on Fennodex. Here's the latest:";
    
    public string ButtonText => App.ForceUpdate ? "Upgrade" : "Update";
    

    private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
    {
      WindowState = WindowState.Minimized;
    }

    private void OnMaximizeRestoreButtonClick(object sender, RoutedEventArgs e)
    {
      if (WindowState == WindowState.Maximized)
      {
        WindowState = WindowState.Normal;
      }
      else
      {
        WindowState = WindowState.Maximized;
      }
    }

    private void OnCloseButtonClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Swaps the first child of the grid named MainGrid for newElement at the same index and
    /// returns the removed element so a caller can put it back; the grid must exist and have at
    /// least one child.
    /// </summary>
    private UIElement ReplaceMainChild(UIElement newElement)
    {
      Grid mainGrid = this.FindName("MainGrid") as Grid;
      UIElement oldElement = mainGrid.Children[0];
      mainGrid.Children.RemoveAt(0);
      mainGrid.Children.Insert(0, newElement);

      return oldElement;
    }

    /// <summary>
    /// Registered as a dependency property so that bound controls refresh when DeserializeNotes
    /// assigns a new list.
    /// </summary>
    public static readonly DependencyProperty BugFixesProperty =
      DependencyProperty.Register("BugFixes", typeof(List<String>), typeof(MainWindow));

    public List<String> BugFixes
    {
      get { return (List<String>)GetValue(BugFixesProperty); }
      set { SetValue(BugFixesProperty, value); }
    }

    public static readonly DependencyProperty FeaturesProperty =
      DependencyProperty.Register("Features", typeof(List<String>), typeof(MainWindow));

    public List<String> Features
    {
      get { return (List<String>)GetValue(FeaturesProperty); }
      set { SetValue(FeaturesProperty, value); }
    }
    /// <summary>
    /// Expects lowercase keys, e.g. {"features":["A","B"],"bugfixes":[]} yields two features and no
    /// bug fixes; a string that fails to parse is ignored without error.
    /// </summary>
    public void DeserializeNotes(string notes)
    {
      try
      {
        ReleaseNotes releaseNotes = System.Text.Json.JsonSerializer.Deserialize<ReleaseNotes>(notes);
        if (releaseNotes != null)
        {
          // New list instances are assigned so the property value actually changes and bindings
          // are notified.
          Features = new List<String>(releaseNotes.features);
          BugFixes = new List<String>(releaseNotes.bugfixes);
        }
      }
      catch { }
    }

    private void RemindLater_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void Skip_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // A failure while storing is ignored, and the window closes either way.
        App.StoreSkipVersion(App.UpdatedVersion);        
      }
      catch (Exception)
      { }
      this.Close();
    }

    private void Update_Click(object sender, RoutedEventArgs e)
    {      
      ProgressDialog progressDialog = new ProgressDialog();
      // ShowDialog blocks until the download dialog closes; it returns true only when that
      // dialog's download finished without error or cancellation.
      bool? result = progressDialog.ShowDialog();

      if (result != null && result.Value)
      {
        // kill Fennodex.WPF.exe if it's running
        Process[] processes = new Process[] { };
        try
        {
          // Running instances are terminated before the installer starts; any error here is
          // ignored so the installer still launches.
          processes = Process.GetProcessesByName("Fennodex.WPF");
          foreach (var process in processes)
          {
            process.Kill();
          }
        }
        catch (Exception) { }

        // start the installer
        Process.Start(App.InstallerPath);        
        this.Close();
      }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      DeserializeNotes(App.ReleaseNotes);
    }

    /// <summary>
    /// Property names are lowercase to match the JSON keys, since System.Text.Json matches names
    /// case-sensitively by default.
    /// </summary>
    public class ReleaseNotes
    {
      public IList<string> features { get; set; }
      public IList<string> bugfixes { get; set; }
    }
  }
}
