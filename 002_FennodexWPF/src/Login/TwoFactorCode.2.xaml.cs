/*
 * Runs the second login step for accounts with two-step verification. It takes the code and reruns
 * the login on a BackgroundWorker through the shared Login.Login_Run routine. On success it joins
 * the pending room or completes the login. It works on the LoginContext passed in from the
 * password step, so email, password and room data carry over, and Cancel hands that context back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Jitsi.WPFCalls;
using static Fennodex.UI.NativeMethods.RESTApi;
using StatusCode = Fennodex.UI.NativeMethods.RESTApi.StatusCode;
using System.ComponentModel;
using System.Windows.Threading;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for TwoFactorCode.xaml
    /// </summary>
    public partial class TwoFactorCode : UserControl
    {
        private readonly BackgroundWorker loginBackgroundWorker;

        public TwoFactorCode(LoginContext loginInfo)
        {
            InitializeComponent();

            loginBackgroundWorker = new BackgroundWorker();
            loginBackgroundWorker.DoWork += new DoWorkEventHandler(Login.Login_Run);
            loginBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Login_Completed);

            LoginInfo = loginInfo;
            // Clears any code and error left on the shared context by an earlier attempt.
            LoginInfo.Code2fa = string.Empty;
            LoginInfo.Code2faError = string.Empty;
        }

        public LoginContext LoginInfo
        {
            get => DataContext as LoginContext;
            set => DataContext = value;
        }

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            if (LoginInfo.ValidateCode2fa())
            {
                // Skips the click while a login is still running, since RunWorkerAsync throws on a
                // busy worker.
                if (!loginBackgroundWorker.IsBusy)
                {
                    LoginInfo.Processing = true;
                    loginBackgroundWorker.RunWorkerAsync(LoginInfo);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            var loginControl = new Login();
            // The entered password is cleared before going back. The rest of the context,
            // including email and room data, is handed to a fresh password panel.
            LoginInfo.Password.Clear();
            loginControl.LoginInfo = LoginInfo;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, loginControl, this);
        }
        
        void Login_Completed(object _sender, RunWorkerCompletedEventArgs eventArgs)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RESTApi.LoginResponse response = eventArgs.Result as LoginResponse;

                if (response != null)
                {
                    // A room hash wins over a special invite, which needs both its id and a room
                    // id; with neither, the login completes without joining a room.
                    if (response.Status == StatusCode.Success)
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
                        ToastPopup.Error(LoginResources.TwoFactorCodeInvalid, true);
                    }
                    else if (response.Status == StatusCode.AuthenticationError)
                    {
                        ToastPopup.Error(LoginResources.AuthenticationError, true);
                    }
                    else if (response.Status == StatusCode.NetworkError)
                    {
                        ToastPopup.Error(LoginResources.NetworkError, true);
                    }
                    else
                    {
                        ToastPopup.Error(LoginResources.UnknownLoginError, true);
                    }
                }

                // Reset in every case, including a null result, so Verify can be used again.
                LoginInfo.Processing = false;
            }));
        }
    }
}
