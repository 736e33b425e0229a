/*
 * UserControl that lets the user manage who can reach a room. ShowPopup places it inside a modal
 * PopupWindow, and when the control loads it looks up its named parts and spinner resources. The
 * load also covers the invite list with a spinner and starts background workers that fetch invites
 * and generate a special invite link. Add, remove and refresh each run on their own
 * BackgroundWorker, all sharing the RoomAccessContext set as DataContext. A click starts add or
 * remove only when none of those three is busy. Work methods log any exception and use
 * Dispatcher.Invoke to show a toast on the UI thread. Copying the special invite link activates it
 * and requests a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Login;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Dashboard.RoomAccessDialog
{
    public partial class RoomAccessDialog : UserControl
    {
        /// <summary>
        /// These element references are filled in RoomAccess_Loaded and stay null before it runs.
        /// </summary>
        private Button addButton;
        private Grid invitListContainer;
        private Grid spinnerAnimation;
        private Grid spinnerAnimationWithBackground;

        /// <summary>
        /// The add button's original content is kept so AddInvite_Completed can put it back after
        /// the spinner.
        /// </summary>
        private object addButtonPrevContent;
        /// <summary>
        /// Because these workers are started from the UI thread, their RunWorkerCompleted handlers
        /// run on that thread and may touch controls directly.
        /// </summary>
        private readonly BackgroundWorker addInviteBackgroundWorker;
        private readonly BackgroundWorker removeInviteBackgroundWorker;
        private readonly BackgroundWorker updateInvitesBackgroundWorker;
        private readonly BackgroundWorker generateSpecialInviteBackgroundWorker;
        private readonly BackgroundWorker activateSpecialInviteBackgroundWorker;

        public RoomAccessDialog(RoomAccessContext context)
        {
            InitializeComponent();
            addInviteBackgroundWorker = new BackgroundWorker();
            addInviteBackgroundWorker.DoWork += AddInvite_Run;
            addInviteBackgroundWorker.RunWorkerCompleted += AddInvite_Completed;
            updateInvitesBackgroundWorker = new BackgroundWorker();
            updateInvitesBackgroundWorker.DoWork += UpdateInvite_Run;
            updateInvitesBackgroundWorker.RunWorkerCompleted += UpdateInvites_Completed;
            removeInviteBackgroundWorker = new BackgroundWorker();
            removeInviteBackgroundWorker.DoWork += RemoveInvite_Run;
            // Removal shares the update completion handler because both finish by taking the
            // spinner overlay off the invite list.
            removeInviteBackgroundWorker.RunWorkerCompleted += UpdateInvites_Completed;

            // The special invite workers have no completion handler; their results reach the UI
            // only through the context's property notifications.
            generateSpecialInviteBackgroundWorker = new BackgroundWorker();    
            generateSpecialInviteBackgroundWorker.DoWork += GenerateSpecialInvite_Run;
            activateSpecialInviteBackgroundWorker = new BackgroundWorker();    
            activateSpecialInviteBackgroundWorker.DoWork += ActivateSpecialInvite_Run;

            this.DataContext = context;
        }

        /// <summary>
        /// Only the three workers that replace RoomInvites are counted; the special invite workers
        /// run independently of this check.
        /// </summary>
        bool InviteWorkerIsBusy()
        {
            return updateInvitesBackgroundWorker.IsBusy || addInviteBackgroundWorker.IsBusy || removeInviteBackgroundWorker.IsBusy;
        }

        public RoomAccessContext RoomAccessInfo
        {
            // The as-cast gives null if DataContext has been set to anything other than a
            // RoomAccessContext.
            get { return DataContext as RoomAccessContext; }
            set { DataContext = value; }
        }

        public void RoomAccess_Loaded(object sender, RoutedEventArgs e)
        {
            // Every click and completion handler depends on these lookups, so they must run before
            // any of those handlers.
            addButton = FindName("AddButton") as Button;
            invitListContainer = FindName("InviteListContainer") as Grid;
            addButtonPrevContent = addButton.Content;
            spinnerAnimation = FindResource("SpinnerAnimation") as Grid;
            spinnerAnimationWithBackground = FindResource("SpinnerAnimationWithBackground") as Grid;

            // This one overlay instance is added here and in RemoveButton_Click and removed in
            // UpdateInvites_Completed. An element can have only one parent, so each add has to be
            // matched by that removal before the next add.
            invitListContainer.Children.Add(spinnerAnimationWithBackground);
            updateInvitesBackgroundWorker.RunWorkerAsync(RoomAccessInfo);
            // Generation runs at the same time as the invite refresh, since the two use separate
            // workers.
            generateSpecialInviteBackgroundWorker.RunWorkerAsync(RoomAccessInfo);
        }

        public static bool Show(string hostname, Room room)
        {
            var context = new RoomAccessContext(hostname, room);
            return ShowPopup(context);
        }

        public static bool ShowPopup(RoomAccessContext context)
        {
            // 1. Create the PopupWindow
            var popupWindow = new Controls.PopupWindow(false);

            // 2. Add RoomAccessDialog in as the popup's content
            var content = new RoomAccessDialog(context);
            content.HorizontalAlignment = HorizontalAlignment.Stretch;
            content.VerticalAlignment = VerticalAlignment.Stretch;
            // Inserting at index 0 puts the dialog first among MainGrid's children, so elements
            // added after it draw on top.
            popupWindow.MainGrid.Children.Insert(0, content);

            // 3. Set the window properties
            popupWindow.Title = "Room access";
            popupWindow.Width = 600;
            // Private rooms get 650 pixels of height instead of 550.
            popupWindow.Height = context.RoomIsPrivate ? 650 : 550;
            // Setting an owner is what lets CenterOwner center the popup over the main window.
            popupWindow.Owner = Application.Current.MainWindow;
            popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // 4. Display the Popup
            bool? result = popupWindow.ShowDialog();

            // 5. Return the value if the OK button is clicked
            return (result.HasValue && result.Value);
        }

        private void CopyLinkButton_Click(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.Copy(RoomAccessInfo.RoomLink);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (!InviteWorkerIsBusy())
            {
                var button = sender as Button;
                // The clicked button shows the spinner until AddInvite_Completed restores the
                // saved content, whether the add succeeded or not.
                button.Content = spinnerAnimation;

                addInviteBackgroundWorker.RunWorkerAsync(RoomAccessInfo);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!InviteWorkerIsBusy())
            {
                invitListContainer.Children.Add(spinnerAnimationWithBackground);

                var button = sender as Button;
                // The invite id comes from the clicked button's Tag, and the cast fails if Tag
                // holds a non-string.
                var inviteId = (string)button.Tag;
                // RunWorkerAsync takes a single argument, so the context and id are packed by
                // position; RemoveInvite_Run reads index 0 and index 1.
                var args = new List<object> { RoomAccessInfo, inviteId };

                removeInviteBackgroundWorker.RunWorkerAsync(args);
            }

        }

        private void UpdateInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var roomAccessInfo = eventArgs.Argument as RoomAccessContext;
                roomAccessInfo.UpdateRoomInvites();
                eventArgs.Result = true;
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                eventArgs.Result = e;
                // DoWork runs off the UI thread, and toast controls belong to that thread. Invoke
                // runs the toast there and blocks the worker until it has been set up.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorPopupMessage(RoomAccessResources.InviteError, 3);
                }));
            }
        }

        private void AddInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var roomAccessInfo = eventArgs.Argument as RoomAccessContext;
                // For example, null or empty input yields EmptyEmail, and any other text that
                // fails validation yields InvalidEmail; in both cases no request is sent.
                if (!EmailValidationRule.IsValidEmail(roomAccessInfo.EmailToAdd))
                {
                    if(string.IsNullOrEmpty(roomAccessInfo.EmailToAdd)){
                        roomAccessInfo.EmailToAddError = RoomAccessResources.EmptyEmail;
                    }
                    else{
                        roomAccessInfo.EmailToAddError = RoomAccessResources.InvalidEmail;
                    }
                }
                else if (roomAccessInfo.EmailAlreadyInvited(roomAccessInfo.EmailToAdd))
                {
                    // The duplicate check uses the list already loaded, not a fresh server query.
                    roomAccessInfo.EmailToAddError = RoomAccessResources.InviteAlreadyExists;
                }
                else
                {
                    roomAccessInfo.AddRoomInvite(roomAccessInfo.EmailToAdd);
                    // Clearing the email through its setter also clears any error message.
                    roomAccessInfo.EmailToAdd = string.Empty;
                        this.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowSuccessPopupMessage(RoomAccessResources.InviteAddedSuccess, 3);
                    }));
                }
                // Result is true even when validation failed; only an exception stores something
                // else.
                eventArgs.Result = true;
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                eventArgs.Result = e;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorPopupMessage(RoomAccessResources.InviteError, 3);
                }));
            }
        }

        private void AddInvite_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
                // The button content is restored on every completion, whether the add succeeded,
                // failed validation or threw.
                addButton.Content = addButtonPrevContent;
        }

        private void RemoveInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var args = eventArgs.Argument as List<object>;
                var roomAccessInfo = args[0] as RoomAccessContext;
                var inviteId = (string)args[1];

                // On success, the invite list is replaced with the list the delete call returned.
                roomAccessInfo.RemoveRoomInvites(inviteId);
                eventArgs.Result = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowSuccessPopupMessage(RoomAccessResources.InviteDeletedSuccess, 3);
                }));
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                eventArgs.Result = e;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorPopupMessage(RoomAccessResources.InviteError, 3);
                }));
            }
        }

        private void UpdateInvites_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            // The update and remove workers both end here, so the overlay they added is removed
            // after either one finishes.
            invitListContainer.Children.Remove(spinnerAnimationWithBackground);
        }

        private void GenerateSpecialInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var roomContext = eventArgs.Argument as RoomAccessContext;
                // Any new link reaches the UI through the SpecialInviteLink notification raised
                // inside GenerateRoomInvite.
                roomContext.GenerateRoomInvite();
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorPopupMessage(RoomAccessResources.InviteError, 3);
                }));
            }
        }

        private void ActivateSpecialInvite_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var roomContext = eventArgs.Argument as RoomAccessContext;
                // Activation is started, and then a new special invite is requested, so the copied
                // code is followed by a fresh one.
                roomContext.ActivateRoomInvite();
                // If the generate worker is still busy, for example with the request started at
                // load, no extra request is queued.
                if(!generateSpecialInviteBackgroundWorker.IsBusy)
                {
                    generateSpecialInviteBackgroundWorker.RunWorkerAsync(roomContext);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowErrorPopupMessage(RoomAccessResources.InviteError, 3);
                }));
            }
        }

        private void CopyToClipboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var text = e.Parameter as string;
            // Empty text disables the copy command, for example for SpecialInviteLink before a
            // code has been stored.
            e.CanExecute = !string.IsNullOrEmpty(text);
        }

        private void CopyToClipboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var text = e.Parameter as string;
            if (ClipboardHelper.Copy(text))
            {
               
                var executedCanvas = e.OriginalSource as Canvas;
                // The null-conditional steps skip the "Copied!" popup when the source is not a
                // Canvas bound to an AdornedTextInput.
                var adornedTextInput = executedCanvas?.DataContext as AdornedTextInput;
                adornedTextInput?.ShowPopup("Copied!");

                // Only text containing the special invite path starts activation; copying the
                // plain room link never does.
                if (!string.IsNullOrEmpty(text) && text.Contains("accept_special_invite") && !activateSpecialInviteBackgroundWorker.IsBusy)
                {
                    activateSpecialInviteBackgroundWorker.RunWorkerAsync(RoomAccessInfo);
                }
            }
        }

        private void ShowSuccessPopupMessage(string message, double seconds)
        {
            ShowPopupMessage(false, message, seconds);
        }

        private void ShowErrorPopupMessage(string message, double seconds)
        {
            ShowPopupMessage(true, message, seconds);
        }

        private void ShowPopupMessage(bool isError, string message, double seconds)
        {
            // Only one toast is shown at a time; a message that arrives while one is open is
            // dropped.
            if (!ToastPopup.IsOpen && !string.IsNullOrEmpty(message))
            {
                if (isError)
                {
                    ToastPopupContent.Background = Application.Current.TryFindResource("FennodexError") as SolidColorBrush;
                    var bimage = new BitmapImage();
                    bimage.BeginInit();
                    bimage.UriSource = new Uri("../../Resources/info.png", UriKind.RelativeOrAbsolute);
                    bimage.EndInit();
                    ToastPopupImage.Source = bimage;
                }
                else
                {
                    ToastPopupContent.Background = Application.Current.TryFindResource("FennodexSuccess") as SolidColorBrush;
                    var bimage = new BitmapImage();
                    bimage.BeginInit();
                    bimage.UriSource = new Uri("../../Resources/check-mark.png", UriKind.RelativeOrAbsolute);
                    bimage.EndInit();
                    ToastPopupImage.Source = bimage;
                }

                ToastPopupMessage.Text = message;

                // Measuring and arranging before opening gives valid ActualWidth and ActualHeight
                // for the offsets below.
                ToastPopupContent.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                ToastPopupContent.Arrange(new Rect(0, 0, Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.ActualHeight));
                ToastPopup.PlacementTarget = Application.Current.MainWindow;
                ToastPopup.VerticalOffset = -ToastPopupContent.ActualHeight*2;
                // For example, with an 800-wide main window and a 300-wide toast, the offset is
                // 250, which centers the toast horizontally.
                ToastPopup.HorizontalOffset = (Application.Current.MainWindow.ActualWidth - ToastPopupContent.ActualWidth) / 2;
                ToastPopup.IsOpen = true;

                // Each toast gets its own timer, and its first tick closes the popup and stops
                // that timer.
                DispatcherTimer time = new DispatcherTimer();
                time.Interval = TimeSpan.FromSeconds(seconds);
                time.Start();
                time.Tick += delegate
                {
                    ToastPopup.IsOpen = false;
                    time.Stop();
                };
            }
        }
    }
}
