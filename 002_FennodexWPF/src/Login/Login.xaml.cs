/*
 * Signs a user in with email and password, then routes to the next step based on the server
 * response. Sign in validates the password and runs the static Login_Run on a BackgroundWorker,
 * passing the LoginContext held as DataContext. Login_Completed then, on the dispatcher, joins a
 * room or finishes login, or it moves on to the two-factor or company SSO view, or it shows a
 * toast. The two-factor view also reuses Login_Run, so its contract covers both screens.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Fennodex.WPF.Controls;
using System.Web.Management;

namespace Fennodex.WPF.Login
{
    public partial class Login : UserControl
    {
        public Configuration.ConnectionInfo connectionInfo { get; private set; }
        /// <summary>
        /// Its IsBusy flag keeps a second sign-in from starting while one is pending.
        /// </summary>
        private readonly BackgroundWorker loginBackgroundWorker;
        public Login()
        {
            InitializeComponent();

            this.loginBackgroundWorker = new BackgroundWorker();
            this.loginBackgroundWorker.DoWork += Login_Run;
            this.loginBackgroundWorker.RunWorkerCompleted += Login_Completed;

            this.connectionInfo = Configuration.GetConnectionInfo();

            this.DataContext = new LoginContext();
        }

        public LoginContext LoginInfo
        {
            set { this.DataContext = value; }
            get { return (LoginContext)this.DataContext; }
        }

        public void SignIn_Click(object sender, RoutedEventArgs e)
        {
            if (this.LoginInfo.ValidatePassword() && !this.loginBackgroundWorker.IsBusy)
            {
                this.LoginInfo.Processing = true;
                this.loginBackgroundWorker.RunWorkerAsync(this.LoginInfo);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel goes back to the pre-login step and carries the email and room identifiers
            // along, so the user does not lose them.
            var preLogin = new PreLogin();
            preLogin.PreLoginInfo.Email = LoginInfo.Email;
            preLogin.PreLoginInfo.RoomHash = LoginInfo.RoomHash;
            preLogin.PreLoginInfo.SpecialInviteId = LoginInfo.SpecialInviteId;
            preLogin.PreLoginInfo.RoomId = LoginInfo.RoomId;

            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLogin, null);
        }

        /// <summary>
        /// Runs on the worker thread. It blocks on the login task and, on success, opens the
        /// GraphQL websocket to the configured host and port. It stores the response as the worker
        /// result whatever the status.
        /// </summary>
        public static void Login_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                var connectionInfo = Configuration.GetConnectionInfo();

                LoginContext loginInfo = eventArgs.Argument as LoginContext;

                var task = RESTApi.Login(loginInfo.Email, loginInfo.Password, loginInfo.Code2fa, connectionInfo.TrackingID);
                
                // Reading task.Result blocks this worker thread until the REST call finishes.
                if (task.Result.Status == RESTApi.StatusCode.Success)
                {
                    GraphQL.GraphQLClient_WebsocketInit("wss://" + connectionInfo.HostName + ":" + connectionInfo.HostPort + "/api/graphql");
                }

                eventArgs.Result = task.Result;
            }
            catch (Exception ex)
            {
                // After an exception Result stays null, so the completion handler shows no toast
                // and only clears Processing.
                Logger.Error(ex.ToString());
            }
        }

        private void Login_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            // Handling is queued on the control's dispatcher because it reads LoginInfo and
            // navigates.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var response = eventArgs.Result as RESTApi.LoginResponse;
                if (response != null)
                {
                    if(response.Status == RESTApi.StatusCode.Success)
                    {
                        // A room hash takes priority over a special invite. The invite route needs
                        // both its id and a room id; otherwise login simply completes.
                        if (!string.IsNullOrEmpty(LoginInfo.RoomHash))
                        {
                            JoinRoom.JoinWithHash(LoginInfo.RoomHash);
                        }
                        else if(!string.IsNullOrEmpty(LoginInfo.SpecialInviteId) && !string.IsNullOrEmpty(LoginInfo.RoomId))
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
                        // The same LoginContext is passed to TwoFactorCode, so email, password and
                        // room ids carry over to the second attempt.
                        CustomCommands.TryExecute(CustomCommands.GoToLoginSection, new TwoFactorCode(LoginInfo), this);
                    }
                    else if (response.NeedsSSO)
                    {
                        // SSO is checked only after success and 2fa. It moves the email and room
                        // ids into a CompanySSO view.
                        ToastPopup.Error(LoginResources.SSORequired, true, 3);
                        var companySSO = new CompanySSO();
                        companySSO.CompanySSOInfo.Email = LoginInfo.Email;
                        companySSO.CompanySSOInfo.RoomHash = LoginInfo.RoomHash;
                        companySSO.CompanySSOInfo.SpecialInviteId = LoginInfo.SpecialInviteId;
                        companySSO.CompanySSOInfo.RoomId = LoginInfo.RoomId;
                        CustomCommands.TryExecute(CustomCommands.GoToLoginSection, companySSO, this);
                    }
                    else if (response.Status == RESTApi.StatusCode.AuthenticationError)
                    {
                        ToastPopup.Error(LoginResources.AuthenticationError, true, 3);
                    }
                    else if (response.Status == RESTApi.StatusCode.NetworkError)
                    {
                        ToastPopup.Error(LoginResources.NetworkError, true, 3);
                    }
                    else
                    {
                        ToastPopup.Error(LoginResources.UnknownLoginError, true, 3);
                    }
                }
                // Runs for every outcome, including a null response.
                LoginInfo.Processing = false;
            }));
        }
    }
}
