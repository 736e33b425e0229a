/*
 * Asks for a two-factor code after a login attempt that required one, then retries the login with
 * it. It shares the LoginContext from the password screen and reuses Login.Login_Run on its own
 * BackgroundWorker, so the request carries the same email, password and room ids plus the code. On
 * success it joins a room or completes login. Cancelling returns to the password screen with the
 * password cleared.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Login
{
    public partial class TwoFactorCode : System.Windows.Controls.UserControl
    {
        private readonly BackgroundWorker loginBackgroundWorker;

        public TwoFactorCode(LoginContext loginInfo)
        {
            InitializeComponent();

            this.loginBackgroundWorker = new BackgroundWorker();
            this.loginBackgroundWorker.DoWork += Login.Login_Run;
            // Completion is handled here rather than by Login, because here a repeated 2fa demand
            // is treated as a wrong code.
            this.loginBackgroundWorker.RunWorkerCompleted += Login_Completed;

            LoginInfo = loginInfo;
            // Clearing the code and its error on the shared context keeps stale input from an
            // earlier attempt out of the form.
            LoginInfo.Code2fa = string.Empty;
            LoginInfo.Code2faError = string.Empty;
        }

        public LoginContext LoginInfo
        {
            set { this.DataContext = value; }
            get { return this.DataContext as LoginContext; }
        }

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            // IsBusy keeps repeated clicks from queuing a second request.
            if (this.LoginInfo.ValidateCode2fa() && !this.loginBackgroundWorker.IsBusy)
            {
                this.LoginInfo.Processing = true;
                this.loginBackgroundWorker.RunWorkerAsync(this.LoginInfo);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The new Login gets the same context, so the email and room ids stay filled in while
            // the password must be typed again.
            var login = new Login();
            LoginInfo.Password.Clear();
            login.LoginInfo = LoginInfo;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, login, null);
        }

        private void Login_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var response = eventArgs.Result as RESTApi.LoginResponse;
                if (response != null)
                {
                    if (response.Status == RESTApi.StatusCode.Success)
                    {
                        if (!string.IsNullOrEmpty(LoginInfo.RoomHash))
                        {
                            JoinRoom.JoinWithHash(LoginInfo.RoomHash);
                        }
                        else if (!string.IsNullOrEmpty(LoginInfo.SpecialInviteId) && !string.IsNullOrEmpty(LoginInfo.RoomId))
                        {
                            JoinRoom.JoinWithSpecialInvite(LoginInfo.SpecialInviteId, LoginInfo.RoomId);
                        }
                        else
                        {
                            CustomCommands.TryExecute(CustomCommands.LoginComplete, "", this);
                        }
                    }
                    else if (response.Needs2fa)
                    {
                        // Needs2fa here is treated as a rejected code, so the view stays put and
                        // shows an error instead of navigating.
                        ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true, 3);
                    }
                    else if (response.Status == RESTApi.StatusCode.AuthenticationError)
                    {
                        Controls.ToastPopup.Error(LoginResources.AuthenticationError, true, 3);
                    }
                    else if (response.Status == RESTApi.StatusCode.NetworkError)
                    {
                        Controls.ToastPopup.Error(LoginResources.NetworkError, true, 3);
                    }
                    else
                    {
                        Controls.ToastPopup.Error(LoginResources.UnknownLoginError, true, 3);
                    }
                }
                // Cleared for every outcome, including the null result left by a failed Login_Run.
                LoginInfo.Processing = false;
            }));
        }
    }
}
