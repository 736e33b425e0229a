/*
 * A popup control that fetches, reveals and regenerates a room's stream key, driven by a small
 * state machine held in currentStreamKeyState. Native GraphQL calls run on background threads and
 * post their results back to the UI thread through the Dispatcher. There the key is stored in the
 * data context, the state is updated, and UpdateControlsContent redraws the button and the key
 * field. A button click moves the state on: Hidden turns into Shown locally, while NotYetCreated
 * or Shown go to Loading and request a new key.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// Lógica de interacción para EBSStreamKeyPopup.xaml
    /// </summary>
    public partial class EBSStreamKeyPopup : UserControl
    {
        /// <summary>
        /// The current display mode. Every change to it is followed by UpdateControlsContent so
        /// that the button text and the key field match it.
        /// </summary>
        private StreamKeyState currentStreamKeyState;
        /// <summary>
        /// The content shown inside the button while a request is pending, taken from the
        /// LoadingAnimation resource on load.
        /// </summary>
        Grid buttonPressedAnimation;

        public EBSStreamKeyPopup(Fennodex.WPF.Dashboard.Room room)
        {
            this.InitializeComponent();

            // Later code casts DataContext back to EBSKeyDisplayContext, so a context of any other
            // type would make those casts yield null.
            this.DataContext = new EBSKeyDisplayContext(room.Id);

            // Starting in Loading makes the first render on load show the animation until the
            // fetch finishes.
            currentStreamKeyState = StreamKeyState.Loading;
        }

        private void EBSStreamKeyPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // This must run before UpdateControlsContent, because the Loading case places this
            // field into the button.
            this.buttonPressedAnimation = this.FindResource("LoadingAnimation") as Grid;

            // FetchStreamKey returns at once, so the render below shows the Loading state and the
            // background result redraws the controls later.
            FetchStreamKey();

            this.UpdateControlsContent();

            var connectionInfo = Fennodex.UI.NativeMethods.Configuration.GetConnectionInfo();
            ServerNameInput.Input = $"wss://{connectionInfo.HostName}/websockets";
        }

        /// <summary>
        /// Hosts the control in a modal window owned by and centred on the main window. Inserting
        /// at index 0 puts the control first among the grid's children.
        /// </summary>
        public static void ShowPopup(Dashboard.Room room)
        {
            var popupWindow = new Fennodex.WPF.Controls.PopupWindow(false);
            var content = new EBSStreamKeyPopup(room);
            content.HorizontalAlignment = HorizontalAlignment.Stretch;
            content.VerticalAlignment = VerticalAlignment.Stretch;
            popupWindow.MainGrid.Children.Insert(0, content);
            popupWindow.Title = "EBS stream keys";
            popupWindow.Width = 600;
            popupWindow.Height = 700;
            popupWindow.Owner = System.Windows.Application.Current.MainWindow;
            popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks the caller until the window closes.
            popupWindow.ShowDialog();
        }

        private void CopyToClipboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string textToCopy = e.Parameter as string;
            // Copy is disabled when the parameter is null, is not a string, or is empty.
            e.CanExecute = !string.IsNullOrEmpty(textToCopy);
        }

        private void CopyToClipboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string textToCopy = e.Parameter as string;
            if (Fennodex.WPF.Controls.ClipboardHelper.Copy(textToCopy))
            {
                // The "Copied!" popup appears only if the copy succeeded and the command came from
                // a Canvas whose data context is an AdornedTextInput.
                Canvas controlThatRaisedEvent = e.OriginalSource as Canvas;
                Fennodex.WPF.Controls.AdornedTextInput controlCopied = controlThatRaisedEvent?.DataContext as Fennodex.WPF.Controls.AdornedTextInput;
                controlCopied?.ShowPopup("Copied!");
            }
        }

        private void ShowContent_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowContent_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reveals the key and switches the input's right button to the copy command, using the
            // same icon that StreamKeyButton_Click sets.
            this.currentStreamKeyState = StreamKeyState.Shown;
            StreamKeyInput.RightButtonCommand = StreamKeyCommands.CopyToClipboardCommand;
            StreamKeyInput.ButtonIconSource = "pack://application:,,,/Resources/linkicon.png";
            this.UpdateControlsContent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var uriToLaunch = e.Uri.AbsoluteUri;
            BrowserLauncher.LaunchUrl(uriToLaunch);
        }

        private void FetchStreamKey()
        {
            // The native call runs off the UI thread, and only the Dispatcher callback touches the
            // controls or the context.
            var thread = new Thread(() => {
                try
                {
                    var result = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_GetStreamKey();
                    var streamKey = Marshal.PtrToStringAnsi(result);
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        var context = this.DataContext as EBSKeyDisplayContext;
                        context.StreamKey = streamKey;
                        // A null or empty key means none exists yet, so the button offers to
                        // create one; otherwise the key stays masked until the user asks to see
                        // it.
                        this.currentStreamKeyState = string.IsNullOrEmpty(context.StreamKey) ? StreamKeyState.NotYetCreated : StreamKeyState.Hidden;
                        this.UpdateControlsContent();
                    }));
                }
                catch (System.Exception)
                {
                    this.HandleAsyncQueryErrors();
                }
            }
            );
            thread.Start();
        }

        private void RefreshStreamKey()
        {
            var thread = new Thread(() =>
            { 
                try
                { 
                    var result = Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_CreateStreamKey();
                    var streamKey = Marshal.PtrToStringAnsi(result);
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        var context = this.DataContext as EBSKeyDisplayContext;
                        var notCreatedYet = string.IsNullOrEmpty(context.StreamKey);
                        context.StreamKey = streamKey;
                        // A key created for the first time stays masked, while a replaced key is
                        // shown at once. Trace: from NotYetCreated the stored key is empty, so
                        // notCreatedYet is true and the state becomes Hidden.
                        this.currentStreamKeyState = notCreatedYet ? StreamKeyState.Hidden : StreamKeyState.Shown;
                        this.UpdateControlsContent();
                    }));
                }
                catch (System.Exception)
                {
                    // Reached when the native call or the string conversion throws.
                    this.HandleAsyncQueryErrors();
                }
                
            }
            );
            thread.Start();
        }

        private void HandleAsyncQueryErrors()
        {
            try
            {
                // The work is posted to the UI thread because this method is called from the
                // worker threads.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    var parentWindow = System.Windows.Window.GetWindow(this);
                    // Leaving Loading makes the button usable again, with the label "Show stream
                    // key".
                    this.currentStreamKeyState = StreamKeyState.Hidden;
                    this.UpdateControlsContent();
                    Fennodex.WPF.Controls.ToastPopup.Error("We couldn't get your stream key. Please, try again later.", true, 3.0);
                }));
            }
            catch (System.Exception)
            {
                // Reached only if posting to the dispatcher itself throws.
                Fennodex.UI.NativeMethods.Logger.Error("Couldn't display last error while retrieving the EBS Stream Key.");
            }
        }

        /// <summary>
        /// The first switch sets the button content and the second sets the key field. In Loading
        /// the second switch has no case, so the key field keeps its previous text.
        /// </summary>
        private void UpdateControlsContent()
        {
            switch (this.currentStreamKeyState)
            {
                case StreamKeyState.Hidden:
                    this.StreamKeyButton.Content = "Show stream key";
                    break;
                case StreamKeyState.NotYetCreated:
                    this.StreamKeyButton.Content = "Create stream key";
                    break;
                case StreamKeyState.Shown:
                    this.StreamKeyButton.Content = "Refresh stream key";
                    break;
                case StreamKeyState.Loading:
                    this.StreamKeyButton.Content = this.buttonPressedAnimation;
                    break;
            }

            var context = this.DataContext as EBSKeyDisplayContext;
            switch (this.currentStreamKeyState)
            {
                case StreamKeyState.Hidden:
                    this.StreamKeyInput.Input = "************************************";
                    break;
                case StreamKeyState.NotYetCreated:
                    this.StreamKeyInput.Input = "Stream key not created, click button below to create";
                    break;
                case StreamKeyState.Shown:
                    this.StreamKeyInput.Input = context.StreamKey;
                    break;
            }
        }

        private void StreamKeyButton_Click(object sender, RoutedEventArgs e)
        {
            // Loading has no case here, so a click during a request only redraws the controls.
            switch (this.currentStreamKeyState)
            {
                case StreamKeyState.Hidden:
                    this.StreamKeyInput.ButtonIconSource = "pack://application:,,,/Resources/linkicon.png";
                    this.currentStreamKeyState = StreamKeyState.Shown;
                    break;
                case StreamKeyState.NotYetCreated:
                case StreamKeyState.Shown:
                    this.currentStreamKeyState = StreamKeyState.Loading;
                    this.RefreshStreamKey();
                    break;
            }

            this.UpdateControlsContent();
        }
    }
}
