/*
 * First sign-in screen: it prefills the email from the last logged connection info and routes to
 * password login, social SSO, company SSO or link joining. Pending RoomHash, SpecialInviteId and
 * RoomId in the context are copied into the next screen so a room or invite join resumes after
 * sign-in.
 */
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for PreLogin.xaml
    /// </summary>
    public partial class PreLogin : UserControl
    {
        public PreLogin()
        {
            InitializeComponent();
            // connectionInfo is read once at construction and kept for the control's lifetime.
            connectionInfo = Configuration.GetConnectionInfo();
            DataContext = new PreLoginContext
            {
                Email = connectionInfo.LastLoggedEmail
            };
        }

        public Configuration.ConnectionInfo connectionInfo { get; private set; }

        public PreLoginContext PreLoginInfo
        {
            // The as cast yields null if DataContext was replaced with another type.
            get { return DataContext as PreLoginContext; }
            set { DataContext = value; }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Only a valid email moves on to the Login control, which receives the email and the
            // pending join ids.
            if (PreLoginInfo.ValidateEmail())
            {
                var loginControl = new Login();
                loginControl.LoginInfo.Email = PreLoginInfo.Email;
                loginControl.LoginInfo.RoomHash = PreLoginInfo.RoomHash;
                loginControl.LoginInfo.SpecialInviteId = PreLoginInfo.SpecialInviteId;
                loginControl.LoginInfo.RoomId = PreLoginInfo.RoomId;

                CustomCommands.TryExecute(CustomCommands.GoToLoginSection, loginControl, this);
            }
        }

        private void JoinWithLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, new JoinWithLink(), this);
        }

        private async void Social_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag names the identity provider; no email is sent for social
            // sign-in, unlike the company flow.
            string idp = (sender as Button).Tag as string;
            RESTApi.SSOAuthResponse response = await RESTApi.SSOAuthorizationRequest(idp, "");
            if (response.Status == RESTApi.StatusCode.Success)
            {
                BrowserLauncher.LaunchUrl(response.AuthURI);
            }
            else
            {
                ToastPopup.Error("Invalid SSO request.", true, 3);
            }
        }

        /// <summary>
        /// Carries the typed email and pending join ids to CompanySSO, whose Cancel copies the ids
        /// back.
        /// </summary>
        private void Company_Click(object sender, RoutedEventArgs e)
        {
            var companySSOControl = new CompanySSO();
            companySSOControl.CompanySSOInfo.Email = PreLoginInfo.Email;
            companySSOControl.CompanySSOInfo.RoomHash = PreLoginInfo.RoomHash;
            companySSOControl.CompanySSOInfo.SpecialInviteId = PreLoginInfo.SpecialInviteId;
            companySSOControl.CompanySSOInfo.RoomId = PreLoginInfo.RoomId;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, companySSOControl, this);
        }
    }
}
