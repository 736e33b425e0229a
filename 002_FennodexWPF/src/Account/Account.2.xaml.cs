/*
 * Account settings control that loads the current account in the background while a spinner shows.
 * When the request finishes, work moves back to the UI thread. On success the result is copied
 * into the settings info and the panel is revealed. Otherwise an error toast appears and the app
 * navigates to the dashboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Account
{
    /// <summary>
    /// This is the "Account Settings Panel" that gets loaded when the user clicks upon the
    /// settings menu after logging into Fennodex.
    /// </summary>
    public partial class Account : UserControl
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public Account()
        {
            InitializeComponent();
            // The spinner stays up and the panel stays hidden until the account request answers;
            // only the success branch swaps them.
            SpinnerAnimation.Visibility = Visibility.Visible;
            AccountPanel.Visibility = Visibility.Collapsed;

            Fennodex.UI.NativeMethods.RESTApi.GetCurrentAccount().ContinueWith(task =>
            {
                // ContinueWith runs off the UI thread, so the control and property updates are
                // marshalled through the Dispatcher.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (task.Result.Status == Fennodex.UI.NativeMethods.RESTApi.StatusCode.Success)
                    {
                        SettingsPanel.SettingsInfo.DisplayName = task.Result.DisplayName;
                        SettingsPanel.SettingsInfo.TwoFactorAuthActivated = task.Result.IsUserAuthVerified;
                        // A password login means neither SSO nor guest; for example, SSO false and
                        // guest false gives true, and guest true gives false.
                        SettingsPanel.SettingsInfo.DidUserLogInWithPassword = !task.Result.DidUserLogInWithSSO && !task.Result.IsUserGuest;
                        SettingsPanel.SettingsInfo.IsUserGuest = task.Result.IsUserGuest;

                        SpinnerAnimation.Visibility = Visibility.Collapsed;
                        AccountPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ToastPopup.Error("Error connecting to the Fennodex servers", useAltPopup: true, timeout: 3);
                        // On this path the spinner is never hidden.
                        CustomCommands.GoToDashboard.Execute(null, this);
                    }

                }));
            });
        }
    }
}
