/*
 * The About dialog reads the local version from a text file beside the executable and asks the
 * update service for that version's release notes. It parses the notes as JSON into lists held by
 * a change-notifying context that the view binds to. ShowPopup hosts the control in a PopupWindow
 * and turns its Confirmed and Canceled events into the dialog result. Two visibility flags in the
 * context switch the view between the notes and an embedded WebView2 browser. After each
 * successful page load, a script hides the page's scrollbars.
 */
using Fennodex.WinUpdater;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using Fennodex.WPF.Controls;
using System.Windows.Documents;
using Microsoft.Web.WebView2.Core;

namespace Fennodex.WPF.Modals
{
    /// <summary>
    /// Each setter replaces the stored value and raises PropertyChanged with the property name.
    /// Only replacing a list notifies bindings; adding to an existing list does not.
    /// </summary>
    public class AboutBoxContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // Copying the event into a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The lists start empty rather than null, so bindings show nothing when no notes arrive.
        /// </summary>
        List<string> features = new List<string>();
        public List<string> Features
        {
            get { return features; }
            set
            {
                features = value;
                OnPropertyChanged("Features");
            }
        }
        
        List<string> bugFixes = new List<string>();
        public List<string> BugFixes
        {
            get { return bugFixes; }
            set
            {
                bugFixes = value;
                OnPropertyChanged("BugFixes");
            }
        }

        /// <summary>
        /// Both flags start Visible; the constructor then collapses the pages view so only the
        /// notes show at first.
        /// </summary>
        Visibility visibleNotes = System.Windows.Visibility.Visible;
        public Visibility VisibleNotes
        {
            get { return visibleNotes; }
            set
            {
                visibleNotes = value;
                OnPropertyChanged("VisibleNotes");
            }
        }

        Visibility visiblePages =  System.Windows.Visibility.Visible;
        public Visibility VisiblePages
        {
            get { return visiblePages; }
            set
            {
                visiblePages = value;
                OnPropertyChanged("VisiblePages");
            }
        }
    }

    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            DataContext = new AboutBoxContext();
            // The path is resolved against the application's base directory; a missing file throws
            // out of the constructor, and the text is shown as read, including any newline.
            var localVersion = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "desktop-current-version.txt"));
            VersionInfo.Text = "Version " + localVersion;
            // The notes are requested for the version string exactly as read from the file. A null
            // or empty reply leaves both lists empty.
            var notes = UpdateServiceProxy.FetchUpdateNotes(localVersion);
            if (!string.IsNullOrEmpty(notes))
            {
                DeserializeNotes(notes);
            }
            ((AboutBoxContext)DataContext).VisibleNotes = Visibility.Visible;
            ((AboutBoxContext)DataContext).VisiblePages = Visibility.Collapsed;
        }

        /// <summary>
        /// Occurs when confirmed.
        /// </summary>
        public event EventHandler Confirmed;
        /// <summary>
        /// Occurs when canceled.
        /// </summary>
        public event EventHandler Canceled;
        /// <summary>
        /// Shows the popup.
        /// </summary>
        /// <returns>True if the user OKs the modal, False otherwise</returns>
        public static bool ShowPopup()
        {
            PopupWindow popup = new PopupWindow(false);
            // Stretch alignment lets the modal fill the popup grid's cell.
            About modal = new About()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            modal.Confirmed += (sender, e) => { popup.DialogResult = true; popup.Close(); };
            modal.Canceled += (sender, e) => { popup.DialogResult = false; popup.Close(); };

            // Inserting at index 0 puts the modal first among the grid's children, so any children
            // added later draw above it.
            popup.MainGrid.Children.Insert(0, modal);
            popup.Title = "About Fennodex App";
            popup.Width = 800;
            // The width stays fixed at 800 while the height follows the content.
            popup.SizeToContent = System.Windows.SizeToContent.Height;
            popup.Owner = System.Windows.Application.Current.MainWindow;
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ShowDialog returns a nullable bool, so closing the window without either event
            // counts as false.
            return popup.ShowDialog() == true;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // The null check matters because raising an event with no subscribers would throw.
            if (Confirmed != null)
            {
                Confirmed(this, System.EventArgs.Empty);
            }
        }

        private void Link_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }


        /// <summary>
        /// The lowercase property names match the JSON keys, because the serializer is called with
        /// default options and so matches property names case-sensitively.
        /// </summary>
        public class ReleaseNotes
        {
            public List<string> features { get; set; }
            public List<string> bugfixes { get; set; }
        }

       
        public void DeserializeNotes(string notes)
        {
            try
            {
                // For example, {"features":["A"],"bugfixes":["B"]} gives Features ["A"] and
                // BugFixes ["B"]. If a key is missing, its property is null and the List
                // constructor throws. That exception is caught below, and any list already
                // assigned stays as it is.
                ReleaseNotes deserializedNotes = JsonSerializer.Deserialize<ReleaseNotes>(notes);
                if (deserializedNotes != null)
                {
                    ((AboutBoxContext)DataContext).Features = new List<string>(deserializedNotes.features);
                    ((AboutBoxContext)DataContext).BugFixes = new List<string>(deserializedNotes.bugfixes);
                }
            }
            catch (Exception e)
            {
                // Malformed JSON is only written to the console, so the dialog still opens with
                // empty lists.
                Console.WriteLine(e.Message);
            }

        }
        
        /// <summary>
        /// This handler returns to the notes view. It has no await, so it runs synchronously.
        /// </summary>
        private async void GetReleasesNotes(object sender, RequestNavigateEventArgs e)
        {
            
                ((AboutBoxContext)DataContext).VisibleNotes = Visibility.Visible;
                ((AboutBoxContext)DataContext).VisiblePages = Visibility.Collapsed;
        }

        private void Load_UrlContent(object sender, RequestNavigateEventArgs e)
        {

            ((AboutBoxContext)DataContext).VisibleNotes = Visibility.Collapsed;
            ((AboutBoxContext)DataContext).VisiblePages = Visibility.Visible;
            // Setting Source starts the navigation, and WebView2_NavigationCompleted runs once it
            // finishes.
            ctlBrowser.Source = e.Uri;
        }

        /// <summary>
        /// Handles the NavigationCompleted event of the WebView2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CoreWebView2NavigationCompletedEventArgs" /> instance containing the event data.</param>
        private void WebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // The script makes the body scrollable and injects a style that hides WebKit
                // scrollbars, so the page scrolls without visible bars. The returned task is not
                // awaited, so any script failure goes unobserved.
                var result = ctlBrowser.ExecuteScriptAsync("document.querySelector('body').style.overflow='scroll';" +
                    "var style=document.createElement('style');" +
                    "style.type='text/css';" +
                    "style.innerHTML='::-webkit-scrollbar{display:none}';" +
                    "document.getElementsByTagName('body')[0].appendChild(style)");
            }
        }
    }
    
}
