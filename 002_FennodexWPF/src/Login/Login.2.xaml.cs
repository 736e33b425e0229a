/*
 * Runs the password sign-in. SignIn_Click validates the password in the bound LoginContext and
 * hands that context to a BackgroundWorker, whose Login_Run calls the REST login off the UI
 * thread. Login_Completed then posts back to the dispatcher and routes by the response: it joins a
 * room, finishes login, moves to the two-factor or company SSO form, or shows an error toast.
 * Processing is set before the worker starts and cleared after every completion, so bound controls
 * can show progress.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl
    {
        private readonly BackgroundWorker loginBackgroundWorker;

        public Login()
        {
            this.InitializeComponent();
            loginBackgroundWorker = new BackgroundWorker();
            loginBackgroundWorker.DoWork += Login_Run;
            loginBackgroundWorker.RunWorkerCompleted += Login_Completed;
            connectionInfo = Fennodex.UI.NativeMethods.Configuration.GetConnectionInfo();
            this.DataContext = new LoginContext();
        }

        /// <summary>
        /// Read once when the control is built; Login_Run is static and fetches its own copy.
        /// </summary>
        public Configuration.ConnectionInfo connectionInfo { get; private set; }

        public LoginContext LoginInfo
        {
            get
            {
                return (LoginContext)this.DataContext;
            }

            set
            {
                this.DataContext = value;
            }
        }

        public void SignIn_Click(object sender, RoutedEventArgs e)
        {
            // Only the password is checked here. A second click while the worker is busy is
            // ignored rather than queued.
            if (this.LoginInfo.ValidatePassword())
            {
                if (!this.loginBackgroundWorker.IsBusy)
                {
                    this.LoginInfo.Processing = true;
                    this.loginBackgroundWorker.RunWorkerAsync(this.LoginInfo);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Going back carries the email and room fields into a fresh pre-login form, so the
            // user keeps their place.
            PreLogin preLogin = new PreLogin();
            preLogin.PreLoginInfo.Email = LoginInfo.Email;
            preLogin.PreLoginInfo.RoomHash = LoginInfo.RoomHash;
            preLogin.PreLoginInfo.SpecialInviteId = LoginInfo.SpecialInviteId;
            preLogin.PreLoginInfo.RoomId = LoginInfo.RoomId;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLogin, this);
        }

        public static void Login_Run(object _sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                RESTApi.LoginResponse result;
                Configuration.ConnectionInfo connectionInfo = Fennodex.UI.NativeMethods.Configuration.GetConnectionInfo();

                LoginContext info = eventArgs.Argument as LoginContext;
                // Blocks this worker thread on the task; a failed task surfaces as an exception
                // caught below.
                result = RESTApi.Login(info.Email, info.Password, info.Code2fa, connectionInfo.TrackingID).Result;
                if (result.Status == RESTApi.StatusCode.Success)
                {
                    // On success the GraphQL websocket is opened over wss at the /api/graphql path
                    // of the same host and port.
                    Fennodex.UI.NativeMethods.GraphQL.GraphQLClient_WebsocketInit("wss://" + connectionInfo.HostName + ":" + connectionInfo.HostPort + "/api/graphql");
                }

                eventArgs.Result = result;
            }
            catch (Exception e)
            {
                // Any failure is only logged and leaves Result null, so Login_Completed just
                // clears Processing without a toast.
                Fennodex.UI.NativeMethods.Logger.Error(e.ToString());
            }
        }

        private void Login_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                RESTApi.LoginResponse result = eventArgs.Result as RESTApi.LoginResponse;
                if (result != null)
                {
                    if (result.Status == RESTApi.StatusCode.Success)
                    {
                        // A room hash wins over a special invite. The invite path needs both its
                        // id and the room id; otherwise login simply completes.
                        if (!string.IsNullOrEmpty(this.LoginInfo.RoomHash))
                        {
                            JoinRoom.JoinWithHash(this.LoginInfo.RoomHash, false, false);
                        }
                        else if (!string.IsNullOrEmpty(this.LoginInfo.SpecialInviteId) && !string.IsNullOrEmpty(this.LoginInfo.RoomId))
                        {
                            JoinRoom.JoinWithSpecialInvite(LoginInfo.SpecialInviteId, LoginInfo.RoomId);
                        }
                        else
                        {
                            CustomCommands.TryExecute(CustomCommands.LoginComplete, "", this);
                        }
                    }
                    else if (result.Needs2fa)
                    {
                        // Reached only when Status is not Success. The two-factor check comes
                        // before the SSO and status checks, so a response flagged Needs2fa lands
                        // here whatever its status code.
                        TwoFactorCode newInfo = new TwoFactorCode(this.LoginInfo);
                        CustomCommands.TryExecute(CustomCommands.GoToLoginSection, newInfo, this);
                    }
                    else if (result.NeedsSSO)
                    {
                        ToastPopup.Error(LoginResources.SSORequired,true, 3);
                        // The SSO form is seeded with the same email and room fields that
                        // Cancel_Click passes to the pre-login form.
                        CompanySSO ssoForm = new CompanySSO();
                        ssoForm.CompanySSOInfo.Email = LoginInfo.Email;
                        ssoForm.CompanySSOInfo.RoomHash = LoginInfo.RoomHash;
                        ssoForm.CompanySSOInfo.SpecialInviteId = LoginInfo.SpecialInviteId;
                        ssoForm.CompanySSOInfo.RoomId = LoginInfo.RoomId;
                        CustomCommands.TryExecute(CustomCommands.GoToLoginSection, ssoForm, this);
                    }
                    else if (result.Status == RESTApi.StatusCode.AuthenticationError)
                    {
                        ToastPopup.Error(LoginResources.AuthenticationError, true, 3);
                    }
                    else if (result.Status == RESTApi.StatusCode.NetworkError)
                    {
                        ToastPopup.Error(LoginResources.NetworkError, true, 3);
                    }
                    else
                    {
                        ToastPopup.Error(LoginResources.UnknownLoginError, true, 3);
                    }
                }

                // Runs for every completion, including a null result.
                LoginInfo.Processing = false;
            }));
        }
    }
}
